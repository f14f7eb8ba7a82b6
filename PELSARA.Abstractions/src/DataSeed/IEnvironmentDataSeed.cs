/*
 * A data seed that also exposes a list of environment strings.
 */
using System;
using System.Collections.Generic;

namespace PELSARA.Abstractions.DataSeed
{
    public interface IEnvironmentDataSeed : IDataSeed
    {
        IEnumerable<String> Environments { get; }
    }
}
