/*
 * The match modes that a room's mode option can name.
 */
namespace General
{
    public enum MatchType
    {
        None,
        Free,
        FlagCapture,
        KingOfTheHill,
        PointCapture
    }
}
