/*
 * Loading panel whose Enable starts an endlessly repeating radial fill on a spinner image via
 * DOTween and whose Disable or destruction kills it.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace General.Interface
{
    public class Interface_Load : Interface_Base
    {
        [SerializeField] private Image _loadingSpinner; // Loading spinner (заполняемая круговая)
        private Tween _spinnerTween;

        private void Awake()
        {
            if (_loadingSpinner == null)
            {
                Debug.LogError("Loading spinner не назначен в InterfaceLoad");
            }

            // The panel starts disabled, so the spinner runs only after Enable.
            Disable();
        }

        private void OnDestroy()
        {
            // Kills the tween so it does not keep driving the image after this object is gone.
            StopSpinnerAnimation();
        }

        public override void Enable()
        {
            base.Enable();
            // Запуск анимации спиннера
            StartSpinnerAnimation();
        }

        public override void Disable()
        {
            base.Disable();
            StopSpinnerAnimation();
        }

        // Анимация спиннера (равномерное заполнение)
        private void StartSpinnerAnimation()
        {
            if (_loadingSpinner == null) return;

            // Killing any running tween first keeps a single tween on the image when Enable is
            // called repeatedly.
            StopSpinnerAnimation(); // Остановить предыдущую анимацию

            // Fills from 0 to 1 over one second, then restarts at 0, since a loop count of -1
            // repeats without end.
            _spinnerTween = _loadingSpinner
                .DOFillAmount(1f, 1f)
                .From(0f)
                .SetLoops(-1)
                .Play();
        }

        // Остановка анимации спиннера
        private void StopSpinnerAnimation()
        {
            if (_spinnerTween != null)
            {
                _spinnerTween.Kill();
                _spinnerTween = null;
            }

            if (_loadingSpinner != null)
            {
                _loadingSpinner.transform.rotation = Quaternion.identity;
            }
        }
    }
}
