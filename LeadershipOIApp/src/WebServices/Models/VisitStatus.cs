/*
 * Visit states: Draft, Published, Archived, or PendingPictureUpload. Draft is 0, the enum's
 * default value.
 */
namespace LeadershipOIApp.WebServices.Models
{
    public enum VisitStatus
    {
        Draft,
        Published,
        Archived,
        PendingPictureUpload
    }
}
