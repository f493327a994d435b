/*
 * Draws the King of the Hill panel from the capture data; a reset shows the default point, an
 * empty bar and zero players for each team.
 */
using Game.Loop;
using UnityEngine;
using UnityEngine.UI;

namespace General.Interface
{
    /// <summary>
    /// King of the Hill panel: the point's owner, the capture progress and the players in the
    /// point.
    /// </summary>
    public class Interface_Mode_KingOfTheHill : Interface_Base
    {
        [SerializeField] private Image _imagePoint;
        [SerializeField] private Image _imageProgress;
        [SerializeField] private Text _textPlayersBlue;
        [SerializeField] private Text _textPlayersRed;

        public static Interface_Mode_KingOfTheHill Instance { get; private set; }

        private void Awake()
        {
            Instance = this;
            Disable();
        }

        public void UpdateInterface(CaptureData data)
        {
            GeneralFunc.Constants constants = GeneralFunc.Instance.Const;

            // Red control shows the sprite named for yellow; None and Neutral show the default
            // one.
            _imagePoint.sprite = data.ControllingTeam == TeamType.Blue ? constants.Sprite.BluePointBackground
                : data.ControllingTeam == TeamType.Red ? constants.Sprite.YellowPointBackground
                : constants.Sprite.DefaultPointBackground;
            // The fill is the capture fraction, so 2 of 8 seconds gives 0.25; MaxTimeToCapture
            // must not be zero.
            _imageProgress.fillAmount = data.CaptureProgress / data.MaxTimeToCapture;
            // Any capturing team other than Blue, None included, draws the bar in the red team's
            // colour.
            _imageProgress.color = data.CapturingTeam == TeamType.Blue ? constants.ColorBlueTeam : constants.ColorRedTeam;
            _textPlayersBlue.text = data.PlayersInTriggerBlue.ToString();
            _textPlayersRed.text = data.PlayersInTriggerYellow.ToString();
        }

        public void Observer_ResetCapturePoint()
        {
            // The reset leaves the bar's colour as it was and clears only its fill.
            _imagePoint.sprite = GeneralFunc.Instance.Const.Sprite.DefaultPointBackground;
            _imageProgress.fillAmount = 0;
            _textPlayersBlue.text = "0";
            _textPlayersRed.text = "0";
        }
    }
}
