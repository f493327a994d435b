using System;
using General;

namespace Game.Loop
{
    /// <summary>
    /// One capture point's state as the server sends it to the Point Capture interface.
    /// </summary>
    [Serializable]
    public struct CapturePointInfo
    {
        public TeamType controllingTeam;
        public TeamType capturingTeam;
        public float captureProgress;
        public float maxTimeToCapture;
        public bool isCapturing;
        public int bluePlayersInPoint;
        public int yellowPlayersInPoint;
        public bool isBlocked;
    }
}
