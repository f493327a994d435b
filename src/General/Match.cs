namespace General
{
    /// <summary>
    /// The options of the room being created in the CreateMatch panel.
    /// </summary>
    public class Match
    {
        public string Name { get; set; }
        public MatchTypeInfo Type { get; set; }
        public MatchMapInfo Map { get; set; }
        public int MaxPlayers { get; set; }
        public string Password { get; set; }
    }
}
