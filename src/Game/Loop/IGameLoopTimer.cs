namespace Game.Loop
{
    /// <summary>
    /// The room's game clock: starts the main timer and ends rounds and the game.
    /// </summary>
    public interface IGameLoopTimer
    {
    }
}
