using System;
using UnityEngine;
using UnityEngine.UI;

namespace General.Interface
{
    /// <summary>
    /// Button of one match mode or map: shows its MatchInfo and lights its outline when the
    /// click listener accepts the choice.
    /// </summary>
    public class MatchViewInfo : MonoBehaviour
    {
        [SerializeField] protected Button _button;
        [SerializeField] private Image _imageOutline;
        [SerializeField] private Image _image;
        [SerializeField] private Text _textName;

        public MatchInfo MatchInfo { get; private set; }
        public Image ImageOutline => _imageOutline;

        public event Func<MatchInfo, bool> OnClickEvent;

        private void Awake()
        {
            _imageOutline.enabled = false;
        }

        private void OnEnable()
        {
            _button.onClick.AddListener(OnClick);
        }

        private void OnDisable()
        {
            _button.onClick.RemoveListener(OnClick);
        }

        public void Init(MatchInfo matchInfo)
        {
            MatchInfo = matchInfo;
            _image.sprite = matchInfo.Sprite;
            _textName.text = YG.YG2.lang == "ru" ? matchInfo.NameRu : matchInfo.NameEn;
        }

        private void OnClick()
        {
            // The listener clears the other outlines first; true means this choice was taken.
            if (OnClickEvent != null && OnClickEvent(MatchInfo))
            {
                _imageOutline.enabled = true;
            }
        }
    }
}
