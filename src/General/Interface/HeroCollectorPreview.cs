/*
 * Shows one hero as a button with its icon and name and an outline marking selection. Init must
 * run before a click, since the click reports the stored hero and index; the outline is off from
 * Awake until a click and turned off again by Deselect.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace General.Interface
{
    /// <summary>
    /// Button of one hero in the Character panel; a click selects it and raises OnClickEvent.
    /// </summary>
    public class HeroCollectorPreview : MonoBehaviour
    {
        [SerializeField] private Button _button;
        [SerializeField] private Image _imageIcon;
        [SerializeField] private Image _imageOutline;
        [SerializeField] private Text _textName;

        private HeroConfig _heroConfig;
        private int _heroIndex;

        public event Action<HeroConfig, int> OnClickEvent;

        private void Awake()
        {
            _imageOutline.enabled = false;
        }

        private void OnEnable()
        {
            // The listener is added on enable and removed on disable, so re-enabling never
            // registers it twice.
            _button.onClick.AddListener(OnClick);
        }

        private void OnDisable()
        {
            _button.onClick.RemoveListener(OnClick);
        }

        public void Init(HeroConfig heroConfig, int heroIndex)
        {
            _heroConfig = heroConfig;
            _heroIndex = heroIndex;
            _imageIcon.sprite = heroConfig.IconFullEnable;
            // Any language other than "ru" gets the English name.
            _textName.text = YG.YG2.lang == "ru" ? heroConfig.NameRu : heroConfig.NameEn;
        }

        public int GetHeroIndex()
        {
            return _heroIndex;
        }

        public void Deselect()
        {
            _imageOutline.enabled = false;
        }

        private void OnClick()
        {
            // Listeners deselect the previous hero first, so the outline is lit afterwards.
            OnClickEvent?.Invoke(_heroConfig, _heroIndex);
            _imageOutline.enabled = true;
        }
    }
}
