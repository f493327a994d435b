/*
 * Abstract base for capture-point modes, holding an end timer and flags that OnEndGame sets to
 * stop further ticking.
 */
using UnityEngine;

namespace Game.Loop
{
    public abstract class GenericCapturePointMode : ModesManager_Base
    {
        [SerializeField] protected float _timeToEnd = 60f;
        
        protected bool _gameEnded;
        protected bool _canTick;
        
        protected override void OnEndGame()
        {
            base.OnEndGame();
            _gameEnded = true;
            _canTick = false;
        }
    }
}
