namespace General
{
    /// <summary>
    /// A player's room data, kept by the server and sent to clients in RPCs; a class, so the
    /// server can change it in place and mark it dirty.
    /// </summary>
    public class GamePlayerData
    {
        public string Name;
        public int IndexCharacter;
        public int Score;
        public int Level;

        public GamePlayerData(string name, int indexCharacter, int level)
        {
            Name = name;
            IndexCharacter = indexCharacter;
            Level = level;
        }
    }
}
