using System.Collections.Generic;
using System.Threading.Tasks;
using MimeKit;

namespace PELSARA.Abstractions.Email
{
    /// <summary>
    /// Defines an email sending service.
    /// </summary>
    public interface IEmailSender
    {
        /// <summary>
        /// Sends an email asynchronously.
        /// </summary>
        /// <returns>The async.</returns>
        /// <param name="to">To list.</param>
        /// <param name="from">From email address.</param>
        /// <param name="subject">Subject string.</param>
        /// <param name="message">Body string.</param>
        /// <param name="fromName">The display name of the sender. Assumed to be same as 'from'.</param>
        /// <param name="embeddedImages">A dictionary of embedded images where: KEY = the cid and VALUE is the image data. Use image data encoded as base64.</param>
        Task<bool> SendEmailAsync(string to, string from, string subject, string message, string fromName = "", IEnumerable<MimeKit.MimeEntity> embeddedImages = null);
    }
}
