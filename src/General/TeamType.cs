/*
 * Team values; the capture panels draw only Blue and Red in team colours.
 */
namespace General
{
    public enum TeamType
    {
        None,
        Blue,
        Red,
        Neutral
    }
}
