/*
 * Sniper-scope overlay whose image fades in and out over 0.1 s with DOTween, plus a reload
 * progress bar and percentage label. Each new fade kills the previous fade tween, and each new
 * progress value kills the previous fill tween, so only one of each runs at a time.
 * _currentProgress keeps the last clamped value so GetCurrentProgress can return it without
 * reading the UI.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace General.Interface
{
    public class Interface_ScopeOverlay : Interface_Base
    {
        [SerializeField] private Image _scopeOverlay;
        [SerializeField] private Image _scopeProgressBar;
        [SerializeField] private Text _scopeProgressText;
        
        private Tween _tween;
        private Tween _progressTween;
        private float _currentProgress = 0f;
        private void Awake()
        {
            Disable();
            // Starting fully transparent lets the first EnableScopeOverlay fade in instead of
            // appearing instantly.
            var color = _scopeOverlay.color;
            color.a = 0f;
            _scopeOverlay.color = color;
            
            if (_scopeProgressBar != null)
            {
                _scopeProgressBar.fillAmount = 0f;
            }
            
            if (_scopeProgressText != null)
            {
                _scopeProgressText.text = "0%";
            }
        }
        public void EnableScopeOverlay()
        {
            Enable();
            var color = _scopeOverlay.color;
            color.a = 1f;
            if (_tween != null)
            {
                // Killing a tween does not fire its OnComplete, so enabling right after disabling
                // stops the earlier fade's pending Disable from hiding the overlay.
                _tween.Kill();
            }
            _tween = _scopeOverlay.DOColor(color , 0.1f);
        }
        public void DisableScopeOverlay()
        {
            // Disable is called here at once and again when the fade-out finishes.
            Disable();
            var color = _scopeOverlay.color;
            color.a = 0f;
            if (_tween != null)
            {
                _tween.Kill();
            }
            _tween = _scopeOverlay.DOColor(color, 0.1f).OnComplete(() =>
            {
                Disable();
            });
            
            // Сбрасываем прогресс при отключении прицела
            ResetScopeProgress();
        }
        
        /// <summary>
        /// Обновляет прогрессбар и текст перезарядки на прицеле
        /// </summary>
        /// <param name="progress">Прогресс от 0 до 1</param>
        public void UpdateScopeProgress(float progress)
        {
            // For example, 1.3 becomes 1 and −0.2 becomes 0.
            _currentProgress = Mathf.Clamp01(progress);
            
            // Обновляем прогрессбар с анимацией
            if (_scopeProgressBar != null)
            {
                if (_progressTween != null)
                {
                    _progressTween.Kill();
                }
                _progressTween = _scopeProgressBar.DOFillAmount(_currentProgress, 0.1f);
            }
            
            // Обновляем текст прогресса
            if (_scopeProgressText != null)
            {
                // For example, 0.456 shows "46%". Mathf.RoundToInt rounds halves to the even
                // number, so 0.125 shows "12%".
                int percentage = Mathf.RoundToInt(_currentProgress * 100f);
                _scopeProgressText.text = $"{percentage}%";
            }
        }
        
        /// <summary>
        /// Сбрасывает прогресс на 0%
        /// </summary>
        public void ResetScopeProgress()
        {
            _currentProgress = 0f;
            
            if (_scopeProgressBar != null)
            {
                if (_progressTween != null)
                {
                    // The running fill tween must be killed first; otherwise it would keep writing
                    // over the zero set on the next line.
                    _progressTween.Kill();
                }
                _scopeProgressBar.fillAmount = 0f;
            }
            
            if (_scopeProgressText != null)
            {
                _scopeProgressText.text = "0%";
            }
        }
        
        /// <summary>
        /// Получает текущий прогресс перезарядки
        /// </summary>
        /// <returns>Текущий прогресс от 0 до 1</returns>
        public float GetCurrentProgress()
        {
            return _currentProgress;
        }
    }
}
