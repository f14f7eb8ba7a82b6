/*
 * A data seed that also lists other seed types as Type objects.
 */
using System;
using System.Collections.Generic;

namespace PELSARA.Abstractions.DataSeed
{
    public interface IDataSeedGroup : IDataSeed
    {
        IEnumerable<Type> DataSeeds { get; }
    }
}
