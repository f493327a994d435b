/*
 * A scoped rifle whose damage grows with the time spent aiming. Holding the right mouse button
 * narrows the field of view on both cameras, shows the scope overlay and starts a coroutine that
 * raises ScopeProgress from 0 to 1 over _scopeProgressTime. Damage is interpolated between
 * _minDamage and _maxDamage by that progress. Each shot resets progress and can drop the scope
 * until _nextFireTime, then restore it if the button is still held. Init must run before scoping
 * because it supplies the cameras and the default field of view.
 */
using System.Collections;
using UnityEngine;
using General.Interface;
using KinematicCharacterControllerNetworked.Examples;

namespace Game.Weapons.Shooting.Raycast
{
    public class RaycastGun_Scope : RaycastGun
    {
        [Header("Scope Settings")]
        [SerializeField] private float _scopeFOV;
        [Header("Scope Progress Settings")]
        [SerializeField] private float _scopeProgressTime = 2f;
        [SerializeField] private int _minDamage = 50;
        [SerializeField] private int _maxDamage = 250;
        
        [SerializeField] private bool _showProgressUI = true;
        [SerializeField] private bool _resetProgressOnRelease = true;
        /// <summary>
        /// When set, a shot taken while scoped leaves scope until the fire delay has passed.
        /// </summary>
        [SerializeField] private bool _temporarilyDisableScopeOnShot = true;
        
        /// <summary>
        /// Captured from the main camera in Init and restored to both cameras when leaving scope.
        /// </summary>
        private float _defaultFOV;
        private UnityEngine.Camera _mainCamera;
        private UnityEngine.Camera _renderWeaponCamera;
        
        private Coroutine _scopeProgressCoroutine;
        private Coroutine _scopeReenableCoroutine;

        private bool _wasInScopeBeforeShot = false;
        
        public bool InScope { get; private set; }
        public float ScopeProgress { get; private set; }
        public int CurrentCalculatedDamage => CalculateScopeDamage();
        
        /// <summary>
        /// Both cameras must be given here; EnableScope and DisableScope use them without null
        /// checks.
        /// </summary>
        public void Init(UnityEngine.Camera mainCamera, UnityEngine.Camera renderWeaponCamera)
        {
            _mainCamera = mainCamera;
            _defaultFOV = _mainCamera.fieldOfView;
            _renderWeaponCamera = renderWeaponCamera;
        }

        public override void RightMouseDown()
        {
            // InScope is set before the progress coroutine starts, because its loop stops as soon
            // as InScope is false.
            InScope = true;
            EnableScope();
            
            // Any running progress loop is stopped so that only one loop updates ScopeProgress.
            if (_scopeProgressCoroutine != null)
            {
                StopCoroutine(_scopeProgressCoroutine);
            }

            ExamplePlayerNetworked player = gameObject.transform.root.GetComponentInChildren<ExamplePlayerNetworked>();
            if (player != null)
            {
                player.SetInScope(true);
            }
            
            _scopeProgressCoroutine = StartCoroutine(ScopeProgressCoroutine());
        }

        public override void RightMouseUp()
        {
            ResetRightMouse();
        }

        /// <summary>
        /// Also stops a pending re-enable, so releasing the button during the post-shot delay does
        /// not bring the scope back.
        /// </summary>
        public override void ResetRightMouse()
        {
            InScope = false;
            DisableScope();
            
            if (_scopeProgressCoroutine != null)
            {
                StopCoroutine(_scopeProgressCoroutine);
                _scopeProgressCoroutine = null;
            }
            
            if (_scopeReenableCoroutine != null)
            {
                StopCoroutine(_scopeReenableCoroutine);
                _scopeReenableCoroutine = null;
            }
            
            // If _resetProgressOnRelease is false, progress is kept after release, but the next
            // RightMouseDown restarts it from 0 anyway.
            if (_resetProgressOnRelease)
            {
                ScopeProgress = 0f;
            }

            gameObject.transform.root.GetComponentInChildren<ExamplePlayerNetworked>()?.SetInScope(false);
        }
        
        private void EnableScope()
        {
            InterfaceManager.Instance.ScopeOverlay.EnableScopeOverlay();
            InterfaceManager.Instance.MainGame.Disable();
            
            _mainCamera.fieldOfView = _scopeFOV;
            _renderWeaponCamera.fieldOfView = _scopeFOV;
        }
        
        private void DisableScope()
        {
            InterfaceManager.Instance.ScopeOverlay.DisableScopeOverlay();
            InterfaceManager.Instance.MainGame.Enable();
			
            _mainCamera.fieldOfView = _defaultFOV;
            _renderWeaponCamera.fieldOfView = _defaultFOV;
        }
        
        /// <summary>
        /// Raises progress every frame; for example, with _scopeProgressTime of 2, one second of
        /// aiming gives 0.5, which is 150 damage with the default range.
        /// </summary>
        private IEnumerator ScopeProgressCoroutine()
        {
            float elapsedTime = 0f;
            ScopeProgress = 0f;
            
            while (elapsedTime < _scopeProgressTime && InScope)
            {
                elapsedTime += Time.deltaTime;
                ScopeProgress = Mathf.Clamp01(elapsedTime / _scopeProgressTime);
                
                if (_showProgressUI)
                {
                    General.Interface.InterfaceManager.Instance.ScopeOverlay.UpdateScopeProgress(ScopeProgress);
                }
                
                yield return null;
            }
            
            // Forces exactly 1 at the end, since the last frame's ratio was clamped and not set
            // directly.
            if (InScope)
            {
                ScopeProgress = 1f;
                if (_showProgressUI)
                {
                    General.Interface.InterfaceManager.Instance.ScopeOverlay.UpdateScopeProgress(ScopeProgress);
                }
            }
        }
        
        /// <summary>
        /// Waits for _nextFireTime, which PerfomeAttack sets before this coroutine starts, so the
        /// scope stays off for the whole fire delay.
        /// </summary>
        private IEnumerator ReenableScopeAfterReload()
        {
            while (Time.time < _nextFireTime)
            {
                yield return null;
            }

            // The scope returns only if the button is still held, and charging starts again from
            // zero.
            if (InScope)
            {
                EnableScope();
                
                if (_scopeProgressCoroutine != null)
                {
                    StopCoroutine(_scopeProgressCoroutine);
                }
                _scopeProgressCoroutine = StartCoroutine(ScopeProgressCoroutine());
            }
            _scopeReenableCoroutine = null;
        }
        
        protected int CalculateScopeDamage()
        {
            // Linear between the limits; for example, 50 to 250 at progress 0.25 gives 100.
            float calculatedDamage = Mathf.Lerp(_minDamage, _maxDamage, ScopeProgress);
            return Mathf.RoundToInt(calculatedDamage);
        }
        
        public override void PerfomeAttack()
        {
            if (IsOwner)
            {
                if (!CanAttack())
                {
                    return;
                }

                // Recorded before anything else changes, so ResetScopeProgressAfterShot knows
                // whether the shot was taken while scoped.
                _wasInScopeBeforeShot = InScope;
                
                int calculatedDamage = CalculateScopeDamage();
                
                OnSpawnMuzzleParticle();
                // Integer division drops the remainder; for example, 150 damage over 4 pellets
                // gives 37 each, 148 in total.
                int damagePerShot = calculatedDamage / _shotCount;
                
                for (int i = 0; i < _shotCount; i++)
                {
                    Attack(damagePerShot);
                }

                UseAmmo();
                PlayFireAudio();
                
                // Must be set before the reset below, because the re-enable coroutine waits on
                // this time.
                _nextFireTime = Time.time + _fireRate;
                
                ResetScopeProgressAfterShot();
            }
        }
        
        /// <summary>
        /// Progress returns to zero after every shot, whether or not the shot was scoped.
        /// </summary>
        private void ResetScopeProgressAfterShot()
        {
            ScopeProgress = 0f;
            
            if (_scopeProgressCoroutine != null)
            {
                StopCoroutine(_scopeProgressCoroutine);
                _scopeProgressCoroutine = null;
            }
            
            if (_showProgressUI)
            {
                General.Interface.InterfaceManager.Instance.ScopeOverlay.ResetScopeProgress();
            }

            if (_temporarilyDisableScopeOnShot && _wasInScopeBeforeShot)
            {
                DisableScope();

                if (_scopeReenableCoroutine != null)
                {
                    StopCoroutine(_scopeReenableCoroutine);
                }

                _scopeReenableCoroutine = StartCoroutine(ReenableScopeAfterReload());
            }
            else if (InScope)
            {
                _scopeProgressCoroutine = StartCoroutine(ScopeProgressCoroutine());
            }
        }

        public int GetScopeProgressPercentage()
        {
            // For example, progress 0.456 gives 46.
            return Mathf.RoundToInt(ScopeProgress * 100f);
        }
        
        public void SetScopeProgress(float progress)
        {
            // Outside values are clamped, so 1.4 becomes 1 and -0.2 becomes 0.
            ScopeProgress = Mathf.Clamp01(progress);
            if (_showProgressUI)
            {
                General.Interface.InterfaceManager.Instance.ScopeOverlay.UpdateScopeProgress(ScopeProgress);
            }
        }
    }
}
