using System;

namespace PELSARA.Abstractions.Data
{
    public interface IAttachment : IAuditable
    {
        /// <summary>
        /// Name of the attachment file as originally provided during upload
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// The timestamp of last modification on the original file 
        /// </summary>
        DateTimeOffset LastModified { get; set; } // Modified Date of File

        /// <summary>
        /// The total bytes of the original file 
        /// </summary>
        long Size { get; set; }

        /// <summary>
        /// The MIME-TYPE of the attachment
        /// </summary>
        string Type { get; set; } // MIME-TYPE

        /// <summary>
        /// Assign the owner Id 
        /// </summary>
        void SetOwnerId(long? id);
    }
}
