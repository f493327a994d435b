/*
 * Keeps three permission flags (move, attack, rotate) for this object and raises a change event
 * whenever a setter updates one. Init stores the input handler and subscribes to game-loop phase
 * events, the input handler's character-change event and the static cursor events; OnDestroy
 * removes the same subscriptions. Each handler simply writes flags, so the latest event wins: for
 * example, after the cursor is shown (all three false), a main-phase end sets move and attack back
 * to true while rotate stays false. Init must run before any of these events reach the object.
 */
using Game.Loop;
using Online.Player;
using System;
using UnityEngine;

namespace Game.Enemy
{
    public class StateHandler : MonoBehaviour, IStateHandler
    {
        public bool CanMove { get; private set; } = true;
        
        public bool CanAttack { get; private set; } = true;

        public bool CanRotate { get; private set; } = true;
        
        public event Action<bool> OnCanMoveChanged;
        public event Action<bool> OnCanAttackChanged;
        public event Action<bool> OnCanRotateChanged;
        
        private IInputHandler _inputHandler;

        private void OnDestroy() => Unsubscribe();

        /// <summary>
        /// Subscribes before checking the timer, so the cursor and character-change handlers are
        /// wired even when no game-loop timer exists. If the prepare phase is already running, its
        /// start event has already fired, so the start handler is called directly here.
        /// </summary>
        public void Init(IInputHandler inputHandler)
        {
            _inputHandler = inputHandler;
            Subscribe();
            
            if (GameLoop_Timer.Instance == null)
                return;

            if (GameLoop_Timer.Instance.IsPrepare.Value)
                OnPrepareStart();
        }

        private void Subscribe()
        {
            if (GameLoop_Timer.Instance != null)
            {
                GameLoop_Timer.Instance.OnPrepareStartEvent += OnPrepareStart;
                GameLoop_Timer.Instance.OnPrepareEndEvent += OnPrepareEnd;
                GameLoop_Timer.Instance.OnMainStartEvent += OnMainStart;
                GameLoop_Timer.Instance.OnMainEndEvent += OnMainEnd;
                GameLoop_Timer.Instance.OnVoteStartEvent += OnVoteStart;
                GameLoop_Timer.Instance.OnVoteEndEvent += OnVoteEnd;
            }

            if (_inputHandler != null)
            {
                _inputHandler.OnChangeCharacterEvent += OnChangeCharacter;
            }
            
            General.CursorHandler.OnCursorEnable += OnCursorEnable;
            General.CursorHandler.OnCursorDisable += OnCursorDisable;
        }
        
        /// <summary>
        /// Mirrors Subscribe. The static cursor events are always unsubscribed, because a static
        /// event keeps a reference to this object's handlers until they are removed.
        /// </summary>
        private void Unsubscribe()
        {
            if (GameLoop_Timer.Instance != null)
            {
                GameLoop_Timer.Instance.OnPrepareStartEvent -= OnPrepareStart;
                GameLoop_Timer.Instance.OnPrepareEndEvent -= OnPrepareEnd;
                GameLoop_Timer.Instance.OnMainStartEvent -= OnMainStart;
                GameLoop_Timer.Instance.OnMainEndEvent -= OnMainEnd;
                GameLoop_Timer.Instance.OnVoteStartEvent -= OnVoteStart;
                GameLoop_Timer.Instance.OnVoteEndEvent -= OnVoteEnd;
            }

            if (_inputHandler != null)
            {
                _inputHandler.OnChangeCharacterEvent -= OnChangeCharacter;
            }
            
            General.CursorHandler.OnCursorEnable -= OnCursorEnable;
            General.CursorHandler.OnCursorDisable -= OnCursorDisable;
        }

        private void OnVoteStart()
        {
            SetCanMove(false);
            SetCanAttack(false);
            SetCanRotate(false);
        }

        private void OnVoteEnd()
        {
            SetCanMove(true);
            SetCanAttack(true);
            SetCanRotate(true);
        }
        
        private void OnPrepareStart()
        {
            
        }
        
        private void OnPrepareEnd()
        {
            SetCanMove(true);
            SetCanAttack(true);
        }

        private void OnMainStart()
        {
            SetCanMove(true);
            SetCanAttack(true);
        }
        
        private void OnMainEnd()
        {
            SetCanMove(true);
            SetCanAttack(true);
        }
        
        /// <summary>
        /// Rotation is left unchanged here, unlike in the vote and cursor handlers.
        /// </summary>
        private void OnChangeCharacter(bool isEnable)
        {
            SetCanMove(isEnable);
            SetCanAttack(isEnable);
        }

        private void OnCursorEnable()
        {
            SetCanMove(false);
            SetCanAttack(false);
            SetCanRotate(false);
        }

        private void OnCursorDisable()
        {
            SetCanMove(true);
            SetCanAttack(true);
            SetCanRotate(true);
        }
        
        /// <summary>
        /// Unlike SetCanMove and SetCanAttack, this raises OnCanRotateChanged on every call, even
        /// when the value is unchanged.
        /// </summary>
        public void SetCanRotate(bool value)
        {
            CanRotate = value;
            OnCanRotateChanged?.Invoke(value);
        }


        /// <summary>
        /// Returns early when the value is unchanged, so listeners are notified only on real
        /// transitions.
        /// </summary>
        public void SetCanMove(bool value)
        {
            if (CanMove == value) return;

            CanMove = value;
            OnCanMoveChanged?.Invoke(value);
        }

        public void SetCanAttack(bool value)
        {
            if (CanAttack == value) return;

            CanAttack = value;
            OnCanAttackChanged?.Invoke(value);
        }
    }
}
