/*
 * Team-selection screen: while it is shown, the blue and red player counts refresh every half
 * second. Clicking a team stores it in the character screen's Info and opens that screen. A server
 * team change is requested only when the player already had a team, and clicking the current team
 * just closes this screen. Hovering a team button brings it to the front of its siblings.
 */
using System;
using FishNet;
using Game.Loop;
using General.Managers;
using Online.Boot;
using Online.Game;
using UnityEngine;
using UnityEngine.UI;

namespace General.Interface
{
    public class Interface_ChoseTeam : Interface_Base
    {
        [SerializeField] private ButtonTeam _buttonTeam;
        [SerializeField] private Text _textCountPlayersLeft;
        [SerializeField] private Text _textCountPlayersLeftName;
        [SerializeField] private Text _textCountPlayersRight;
        [SerializeField] private Text _textCountPlayersRightName;

        /// <summary>
        /// Unity's component lifecycle, separate from the canvas-based Enable/Disable; button and
        /// hover listeners stay attached while the component is active, even if the canvas is
        /// hidden.
        /// </summary>
        private void OnEnable()
        {
            _buttonTeam.Blue.onClick.AddListener(OnBlueClick);
            _buttonTeam.Blue.GetComponent<IHoverScaleEffect>().OnPointerEnterEvent += OnBlueEnter;
            _buttonTeam.Blue.GetComponent<IHoverScaleEffect>().OnPointerExitEvent += OnBlueExit;
            _buttonTeam.Red.onClick.AddListener(OnRedClick);
            _buttonTeam.Red.GetComponent<IHoverScaleEffect>().OnPointerEnterEvent += OnRedEnter;
            _buttonTeam.Red.GetComponent<IHoverScaleEffect>().OnPointerExitEvent += OnRedExit;
        }

        private void OnDisable()
        {
            _buttonTeam.Blue.onClick.RemoveListener(OnBlueClick);
            _buttonTeam.Blue.GetComponent<IHoverScaleEffect>().OnPointerEnterEvent -= OnBlueEnter;
            _buttonTeam.Blue.GetComponent<IHoverScaleEffect>().OnPointerExitEvent -= OnBlueExit;
            _buttonTeam.Red.onClick.RemoveListener(OnRedClick);
            _buttonTeam.Red.GetComponent<IHoverScaleEffect>().OnPointerEnterEvent -= OnRedEnter;
            _buttonTeam.Red.GetComponent<IHoverScaleEffect>().OnPointerExitEvent -= OnRedExit;
        }

        /// <summary>
        /// The direct call fills the counts right away; InvokeRepeating then keeps them current
        /// every 0.5 s until Disable cancels it.
        /// </summary>
        public override void Enable()
        {
            base.Enable();
            UpdatePlayerCounts();
            InvokeRepeating(nameof(UpdatePlayerCounts), 0f, 0.5f);
            CursorHandler.Enable();
        }

        public override void Disable()
        {
            base.Disable();
            CancelInvoke(nameof(UpdatePlayerCounts));
        }

        /// <summary>
        /// Skips the update, leaving the old texts, while either manager is missing. The counts
        /// must contain both the Blue and Red keys; e.g. 3 blue players shows "3" and the text
        /// GetAddable returns for 3.
        /// </summary>
        private void UpdatePlayerCounts()
        {
            if (GameDataManager.Instance == null)
            {
                Debug.LogWarning("GameDataManager.Instance is null");
                return;
            }

            if (GeneralFunc.Instance == null)
            {
                Debug.LogWarning("GeneralFunc.Instance is null");
                return;
            }

            var counts = GameDataManager.Instance.GetAllTeamCounts();
            int bluePlayersCount = counts[TeamType.Blue];
            int redPlayersCount = counts[TeamType.Red];

            _textCountPlayersLeft.text = bluePlayersCount.ToString();
            _textCountPlayersRight.text = redPlayersCount.ToString();

            _textCountPlayersLeftName.text = GeneralFunc.Instance.GetAddable(bluePlayersCount);
            _textCountPlayersRightName.text = GeneralFunc.Instance.GetAddable(redPlayersCount);
        }

        /// <summary>
        /// Cases: team None becomes Blue and only opens the character screen, since the spawn
        /// request carries the team; Red becomes Blue, opens the screen and requests a server
        /// change; Blue already closes this screen and hides the cursor without opening anything.
        /// </summary>
        private void OnBlueClick()
        {
            TeamType _playerTeam = InterfaceManager.Instance.Character.Info.TeamType;
            if (_playerTeam == TeamType.Blue)
            {
                Disable();
                CursorHandler.Disable();
                return;
            }

            InterfaceManager.Instance.Character.Info.TeamType = TeamType.Blue;

            OnClickToButton();

            // Отправляем запрос на изменение команды на сервер
            if (GameDataManager.Instance != null && _playerTeam != TeamType.None)
            {
                GameDataManager.Instance.RequestTeamChange(InstanceFinder.ClientManager.Connection, TeamType.Blue);
            }
        }

        /// <summary>
        /// Mirror of OnBlueClick for the red team.
        /// </summary>
        private void OnRedClick()
        {
            TeamType _playerTeam = InterfaceManager.Instance.Character.Info.TeamType;
            if (_playerTeam == TeamType.Red)
            {
                Disable();
                CursorHandler.Disable();
                return;
            }

            InterfaceManager.Instance.Character.Info.TeamType = TeamType.Red;

            OnClickToButton();

            // Отправляем запрос на изменение команды на сервер
            if (GameDataManager.Instance != null && _playerTeam != TeamType.None)
            {
                GameDataManager.Instance.RequestTeamChange(InstanceFinder.ClientManager.Connection, TeamType.Red);
            }
        }

        /// <summary>
        /// Hides team selection and shows character selection.
        /// </summary>
        private void OnClickToButton()
        {
            Disable();
            InterfaceManager.Instance.Character.Enable();
        }

        /// <summary>
        /// Making the button the last sibling draws it above the other team button while hovered.
        /// </summary>
        private void OnBlueEnter()
        {
            _buttonTeam.Blue.transform.SetAsLastSibling();
        }

        private void OnRedEnter()
        {
            _buttonTeam.Red.transform.SetAsLastSibling();
        }

        /// <summary>
        /// On exit the button moves to index 0 and is drawn beneath its siblings.
        /// </summary>
        private void OnBlueExit()
        {
            _buttonTeam.Blue.transform.SetSiblingIndex(0);
        }

        private void OnRedExit()
        {
            _buttonTeam.Red.transform.SetSiblingIndex(0);
        }

        [Serializable]
        private class ButtonTeam
        {
            [SerializeField] private Button _blue;
            [SerializeField] private Button _red;
            public Button Blue => _blue;
            public Button Red => _red;
        }
    }
}
