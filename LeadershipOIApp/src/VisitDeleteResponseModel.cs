/*
 * Delete-visit response: a Deleted flag alongside PelsaraModel status and errors.
 */
namespace LeadershipOIApp
{
    public class VisitDeleteResponseModel : PelsaraModel
    {
        public bool Deleted { get; set; }
    }
}
