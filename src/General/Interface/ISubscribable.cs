namespace General.Interface
{
    /// <summary>
    /// An object that subscribes to its events once and can unsubscribe again.
    /// </summary>
    public interface ISubscribable
    {
    }
}
