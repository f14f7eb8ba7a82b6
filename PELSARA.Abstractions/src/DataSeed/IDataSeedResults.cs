/*
 * The result of IDataSeed.Run: counts of skipped, created, updated, deleted and failed items, plus
 * error and message strings.
 */
using System.Collections.Generic;

namespace PELSARA.Abstractions.DataSeed
{
    public interface IDataSeedResults
    {
        int Skipped { get; set; }

        int Created { get; set; }

        int Updated { get; set; }

        int Deleted { get; set; }

        int Failed { get; set; }

        IEnumerable<string> Errors { get; set; }

        IEnumerable<string> Messages { get; set; }
    }
}
