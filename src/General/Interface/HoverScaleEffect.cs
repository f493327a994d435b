using System;
using UnityEngine;

namespace General.Interface
{
    public class HoverScaleEffect : MonoBehaviour, IHoverScaleEffect
    {
        [SerializeField] private float _hoverScale = 1.1f;

        public event Action OnPointerEnterEvent;
        public event Action OnPointerExitEvent;

        public void OnPointerEnter()
        {
            transform.localScale = Vector3.one * _hoverScale;
            OnPointerEnterEvent?.Invoke();
        }

        public void OnPointerExit()
        {
            transform.localScale = Vector3.one;
            OnPointerExitEvent?.Invoke();
        }
    }
}
