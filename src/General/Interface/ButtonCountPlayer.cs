/*
 * Button that carries a maximum player count and reports its own click, letting a listener read
 * CountPlayerMax and toggle ImageOutline on the clicked instance.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace General.Interface
{
    public class ButtonCountPlayer : MonoBehaviour
    {
        public event Action<ButtonCountPlayer> OnClickEvent;

        [SerializeField] Image _imageOutline;

        public int CountPlayerMax { get; private set; }
        public Button Button => _button;
        public Image ImageOutline => _imageOutline;

        private Button _button;

        private void Awake()
        {
            _button = GetComponent<Button>();

            _imageOutline.enabled = false;

            // Removing before adding keeps OnClick registered once on this Button.
            _button.onClick.RemoveListener(OnClick);
            _button.onClick.AddListener(OnClick);
        }

        public void SetCountPlayerMax(int countPlayerMax)
        {
            CountPlayerMax = countPlayerMax;
        }

        public void OnClick()
        {
            OnClickEvent?.Invoke(this);
        }
    }
}
