/*
 * The map kinds that a room's map option can name.
 */
namespace General
{
    public enum MatchMapType
    {
        None,
        Terminal,
        Building,
        Trampolines
    }
}
