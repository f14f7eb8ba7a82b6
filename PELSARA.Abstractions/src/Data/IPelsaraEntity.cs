/*
 * Gives each entity a long Id; IAuditable builds on it.
 */
namespace PELSARA.Abstractions.Data
{
    public interface IPelsaraEntity
    {
        long Id { get; set; }
    }

}
