/*
 * A role identified by a long Id, with a name and description.
 */
namespace PELSARA.Abstractions.Security
{
    public interface IPelsaraRole
    {
        long Id { get; set; }

        string Name { get; set; }

        string Description { get; set; }
    }
}
