/*
 * A selectable button with an outline: a click reports the stored flag to listeners without
 * changing it, and SetEnabled updates the flag and the outline together. Awake hides the outline
 * whatever the serialized flag is, so the two can disagree until SetEnabled runs.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace General.Interface
{
    public class SimpleButtonOutline : MonoBehaviour
    {
        [SerializeField] private Button _button;
        [SerializeField] private Image _outline;
        
        [SerializeField] private bool _isEnabled;
        public bool IsEnabled => _isEnabled;
        
        public event Action<SimpleButtonOutline, bool> OnClickEvent;
        
        private void Awake()
        {
            _outline.enabled = false;
        }
        
        /// <summary>
        /// Paired with the removal in OnDisable, so repeated enabling does not stack handlers.
        /// </summary>
        private void OnEnable()
        {
            _button.onClick.AddListener(OnClick);
        }
        
        private void OnDisable()
        {
            _button.onClick.RemoveListener(OnClick);
        }
        
        private void OnClick()
        {
            OnClickEvent?.Invoke(this, _isEnabled);
        }
        
        public void EnableOutline()
        {
            _outline.enabled = true;
        }
        
        public void DisableOutline()
        {
            _outline.enabled = false;
        }
        
        public void SetEnabled(bool enabled)
        {
            _isEnabled = enabled;
            
            if (enabled)
            {
                EnableOutline();
            }
            else
            {
                DisableOutline();
            }
        }
    }
}
