using System.Collections.Generic;

namespace PELSARA.Abstractions.DataSeed
{
    public interface IDataSeed
    {
        /// <summary>
        /// The unique identifier/code of this DataSeed
        /// </summary>
        string Code { get; }

        string Description { get; }

        /// <summary>
        /// Run the Data Seed
        /// </summary>
        IDataSeedResults Run(params object[] args);

        /// <summary>
        /// The collection DataSeedArguments supported by this DataSeed implementation
        /// </summary>
        IEnumerable<IDataSeedArgument> Arguments { get; }

        /// <summary>
        /// Whether or a not a DataSeed should run at the current time
        /// </summary>
        bool ShouldRun { get; }

        /// <summary>
        /// Is auditing enabled during the run of this DataSeed
        /// </summary>
        bool IsAuditingEnabled { get; set; }
    }
}
