/*
 * Vote button view: extends MatchViewInfo with a displayed vote count, an outline marking the
 * local player's pick, and a switch that enables or disables its button.
 */
using UnityEngine;
using UnityEngine.UI;

namespace General.Interface
{
    public class MatchViewVoteInfo : MatchViewInfo
    {
        [SerializeField] private Text _textCount;
        public int Count { get; private set; }
        
        public void SetCount(int count)
        {
            Count = count;
            _textCount.text = Count.ToString();
        }

        public void SetOutline(bool enabled)
        {
            ImageOutline.enabled = enabled;
        }
        
        public void SetInteractable(bool interactable)
        {
            _button.interactable = interactable;
        }
    }
}
