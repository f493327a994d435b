/*
 * Grows the object to the hover scale while the pointer is over it and back to scale one when it
 * leaves, raising the matching event after each change.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace General.Interface
{
    public class HoverScaleEffect : MonoBehaviour, IHoverScaleEffect, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private float _hoverScale = 1.1f;

        public event Action OnPointerEnterEvent;
        public event Action OnPointerExitEvent;

        public void OnPointerEnter(PointerEventData eventData)
        {
            transform.localScale = Vector3.one * _hoverScale;
            OnPointerEnterEvent?.Invoke();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            transform.localScale = Vector3.one;
            OnPointerExitEvent?.Invoke();
        }
    }
}
