namespace PELSARA.Abstractions.DataSeed
{
    public interface IDataSeedArgument
    {
        /// <summary>
        /// Title of this method argument
        /// </summary>
        string Title { get; }

        /// <summary>
        /// Description of this method argument
        /// </summary>
        string Description { get; }

        /// <summary>
        /// The .NET type implemented by this argument (i.e. System.Int32. System.String, etc)
        /// </summary>
        string Type { get; } // Typeof string value

        /// <summary>
        /// The default values for this argument
        /// </summary>
        object DefaultValue { get; }
    }
}
