namespace PELSARA.Abstractions.Data
{
    /// <summary>
    /// Implemented by all models sent to and from the API
    /// </summary>
    public interface IPelsaraModel
    {
        /// <summary>
        /// The unique identifier number of the respective Entity object
        /// </summary>
        long Id { get; set; }
    }
}
