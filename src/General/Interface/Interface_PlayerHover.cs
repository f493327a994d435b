/*
 * Shows a hover panel with a player's nickname and health, turned fully on or off through a
 * CanvasGroup. ShowPlayerInfo refreshes the text on every call but shows the panel only when it is
 * hidden. HidePlayerInfo acts only when the panel is shown, as tracked by _isVisible. Each
 * inspector reference is null-checked, so an unassigned field is skipped instead of throwing.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace General.Interface
{
    public class Interface_PlayerHover : MonoBehaviour
    {
        [SerializeField] private PlayerInfo _playerInfo;
        [SerializeField] private CanvasGroup _panel;
        [SerializeField] private float _showDelay = 0.5f;
        
        public PlayerInfo PlayerInfoComponent => _playerInfo;

        /// <summary>
        /// Mirrors the panel state so that repeated show or hide calls do nothing; it is updated
        /// even when _panel is unassigned.
        /// </summary>
        private bool _isVisible = false;

        private void Awake()
        {
            if (_panel != null)
            {
                _panel.alpha = 0f;
                // A hidden panel also stops blocking raycasts, so it does not catch clicks meant
                // for the UI beneath it.
                _panel.blocksRaycasts = false;
            }
        }

        public void ShowPlayerInfo(string nickname, int currentHealth, int maxHealth)
        {
            if (_playerInfo != null)
            {
                _playerInfo.SetNickname(nickname);
                _playerInfo.SetHealth(currentHealth, maxHealth);
            }

            if (!_isVisible)
            {
                ShowPanel();
            }
        }

        public void HidePlayerInfo()
        {
            if (_isVisible)
            {
                HidePanel();
            }
        }

        private void ShowPanel()
        {
            if (_panel != null)
            {
                _panel.alpha = 1f;
                _panel.blocksRaycasts = true;
            }
            _isVisible = true;
        }

        private void HidePanel()
        {
            if (_panel != null)
            {
                _panel.alpha = 0f;
                _panel.blocksRaycasts = false;
            }
            _isVisible = false;
        }
        
        [Serializable]
        public class PlayerInfo
        {
            [SerializeField] private Text _nicknameText;
            [SerializeField] private Text _healthText;
            [SerializeField] private Image _healthBar;
            [SerializeField] private GameObject _healthContainer;

            public Text NicknameText => _nicknameText;
            public Text HealthText => _healthText;
            public Image HealthBar => _healthBar;
            public GameObject HealthContainer => _healthContainer;
            
            public void SetNickname(string nickname)
            {
                if (_nicknameText != null)
                {
                    _nicknameText.text = nickname;
                }
            }

            public void SetHealth(int currentHealth, int maxHealth)
            {
                if (_healthText != null)
                {
                    // The text reads, for example, "40/100", and the bar takes the float ratio,
                    // 40/100 = 0.4.
                    _healthText.text = $"{currentHealth}/{maxHealth}";
                }

                if (_healthBar != null)
                {
                    _healthBar.fillAmount = (float)currentHealth / maxHealth;
                }
            }

            public void ShowHealth(bool show)
            {
                if (_healthContainer != null)
                {
                    _healthContainer.SetActive(show);
                }
            }
        }
    }
}
