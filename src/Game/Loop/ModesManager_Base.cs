/*
 * Base lifecycle for game modes. OnBeforeStart prepares the capture points, StartGame opens the
 * door and then runs OnStartGame, and EndGame runs OnEndGame. EndRound runs the subclass round
 * reset and then clears the client's round widget. Subclasses override the protected virtual hooks
 * to add their own behaviour.
 */
using System;
using FishNet.Object;
using General.Interface;
using UnityEngine;

namespace Game.Loop
{
    public abstract class ModesManager_Base : NetworkBehaviour
    {
        [SerializeField] private float _timePrepare;

        public float TimePrepare
        {
            get => _timePrepare;
        }

        public virtual event Action<General.TeamType> OnRoundEndEvent;

        protected virtual void InitializePoints()
        {
        }

        protected virtual void Setup()
        {
        }

        public virtual void OnBeforeStart()
        {
            InitializePoints();
        }

        public void StartGame()
        {
            // The door is opened before the subclass start logic runs.
            GameLoopManager.Instance.OpenDoor(); // Как только игра началась - открываем ворота
            OnStartGame();
        }

        public void EndGame()
        {
            OnEndGame();
        }

        protected virtual void OnStartGame()
        {
        }

        protected virtual void OnEndGame()
        {
        }

        /// <summary>
        /// The subclass hook runs first; the round UI is reset only where a client is running.
        /// </summary>
        public virtual void EndRound()
        {
            OnRoundEnd();

            if (IsClientInitialized)
            {
                InterfaceManager.Instance.PlayerView.Round.Reset();
            }
        }

        protected virtual void OnRoundEnd()
        {
        }
    }
}
