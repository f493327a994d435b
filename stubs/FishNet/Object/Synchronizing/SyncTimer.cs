// Stand-in for FishNet's SyncTimer, for the game's code only.
namespace FishNet.Object.Synchronizing
{
    /// <summary>A shared countdown: Start/Stop are server writes; Update counts down anywhere and, reaching zero,
    /// raises Finished then End. Each operation raises OnChange for the server, then for the client.</summary>
    public class SyncTimer
    {
        public delegate void SyncTimerChanged(SyncTimerOperation op, float prev, float next, bool asServer);

        public event SyncTimerChanged OnChange;

        public float Remaining { get; private set; }

        public void StartTimer(float remaining, bool sendRemainingOnStop = true)
        {
            if (!SyncTypes.CanWrite("SyncTimer"))
                return;
            if (Remaining > 0f)
                StopTimer(sendRemainingOnStop);
            Remaining = remaining;
            Raise(SyncTimerOperation.Start, -1f, remaining);
        }

        public void StopTimer(bool sendRemaining = false)
        {
            if (!SyncTypes.CanWrite("SyncTimer"))
                return;
            float prev = Remaining;
            Remaining = 0f;
            Raise(SyncTimerOperation.Stop, prev, 0f);
        }

        public void Update()
        {
            if (Remaining <= 0f)
                return;
            float prev = Remaining;
            Remaining -= UnityEngine.Time.deltaTime;
            if (Remaining > 0f)
                return;
            Remaining = 0f;
            Raise(SyncTimerOperation.Finished, prev, 0f);
            Raise(SyncTimerOperation.End, prev, 0f);
        }

        private void Raise(SyncTimerOperation op, float prev, float next)
        {
            OnChange?.Invoke(op, prev, next, true);
            OnChange?.Invoke(op, prev, next, false);
        }
    }
}
