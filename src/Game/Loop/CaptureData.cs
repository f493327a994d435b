/*
 * Plain value struct holding one capture point's state: the controlling team, capture progress and
 * timing, which team is capturing, per-team player counts inside the trigger, and a blocked flag.
 * GameLoop_Timer relays it unchanged to clients through an observers RPC.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Loop
{
    public struct CaptureData
    {
        public General.TeamType ControllingTeam;
        public float CaptureProgress;
        public float MaxTimeToCapture;
        public float CaptureTime;
        public bool IsCapturing;
        public General.TeamType CapturingTeam;
        public int PlayersInTriggerBlue;
        public int PlayersInTriggerYellow;
        public bool IsBlocked;

        /// <summary>
        /// Assigns every field in parameter order; default(CaptureData) skips this constructor and
        /// leaves all numbers zero and flags false.
        /// </summary>
        public CaptureData(General.TeamType controllingTeam, float captureProgress, float maxTimeToCapture, float captureTime, bool isCapturing, General.TeamType capturingTeam, int playersInTriggerBlue, int playersInTriggerYellow, bool isBlocked)
        {
            ControllingTeam = controllingTeam;
            CaptureProgress = captureProgress;
            MaxTimeToCapture = maxTimeToCapture;
            CaptureTime = captureTime;
            IsCapturing = isCapturing;
            CapturingTeam = capturingTeam;
            PlayersInTriggerBlue = playersInTriggerBlue;
            PlayersInTriggerYellow = playersInTriggerYellow;
            IsBlocked = isBlocked;
        }
    }
}
