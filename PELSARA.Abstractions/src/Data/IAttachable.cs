using System.Collections.Generic;

namespace PELSARA.Abstractions.Data
{
    /// <summary>
    ///  Interface for a data type that supports attachments of type 'TAttachment'
    /// </summary>
    public interface IAttachable<TAttachment> : IAuditable where TAttachment : IAttachment
    {
        /// <summary>
        /// Access to the collection of the implementor's attachments.
        /// </summary>
        IEnumerable<TAttachment> Attachments { get; set; }
    }
}
