/*
 * Send-only statistics contract: SendStatistic returns nothing, and senders are disposable.
 */
using System;

namespace DeepL.Models.Statistics
{
    public interface IStatisticSender : IDisposable
    {
        void SendStatistic(Statistic statistic);
    }
}
