/*
 * Runs the in-game HUD for the local character: health, ammo, the death screen, the hero icon and
 * the crosshair. Init must be given the character's IEnemy and weapon handler before any events
 * arrive. It subscribes to damage and death, resets health to full and applies the team sprites.
 * Damage events refresh the health text and bar and animate any gain. A death event shows the
 * death panel and the cursor, and the respawn button hides the panel and respawns the character
 * and its weapon. Each nested serializable class owns one group of UI references set in the
 * inspector.
 */
using System;
using DG.Tweening;
using Game.Enemy;
using Game.Enemy.Data;
using Online.Boot;
using UnityEngine;
using UnityEngine.UI;

namespace General.Interface
{
    public class Interface_MainGame : Interface_Base
    {
        [SerializeField] private Interface_Health _health;
        [SerializeField] private Interface_Ammo _ammo;
        [SerializeField] private Interface_Die _die;
        [SerializeField] private Image _iconCharacter;
        [SerializeField] private Interface_Crosshair _crosshair;
        
        
        private IEnemy _enemy;
        private IWeaponHandler _weaponHandler;
        
        public Interface_Health Health => _health;
        public Interface_Ammo Ammo => _ammo;
        public Interface_Crosshair Crosshair => _crosshair;
        
        public void Awake()
        {
            // OnAwake runs before Disable, so the add-health text is made transparent and its
            // start position is cached even though the panel starts hidden.
            _health.OnAwake();
            Disable();
        }

        public void Init(IEnemy enemy, WeaponHandler weaponHandler)
        {
            _enemy = enemy;
            _weaponHandler = weaponHandler;
            
            Subscribe();
            // Health starts full: both arguments are the maximum, so the bar fill is 1.
            _health.SetHealth(_enemy.GetMaxHealth(), _enemy.GetMaxHealth());
            _health.SetTeam(InterfaceManager.Instance.Character.Info.TeamType);
            _ammo.SetTeam(InterfaceManager.Instance.Character.Info.TeamType);
            InterfaceManager.Instance.PlayerView.SetTeam(InterfaceManager.Instance.Character.Info.TeamType);
            _die.Init();
            SetIconCharacter(InterfaceManager.Instance.Character.Hero.CurrentHeroConfig.IconFullEnable);
        }
        
        private void OnDisable()
        {
            Unsubscribe();
        }

        private void Subscribe()
        {
            _die.ButtonRespawn.onClick.AddListener(OnClickRespawn);
            
            _enemy.OnEnemyDamageEvent += OnEnemyGetDamage;
            _enemy.OnEnemyDeathEvent += OnEnemyDeath;
        }
        
        private void Unsubscribe()
        {
            // OnDisable can fire before Init has assigned _enemy, hence the null check; the button
            // listeners are removed in either case.
            if (_enemy != null)
            {
                _enemy.OnEnemyDamageEvent -= OnEnemyGetDamage;
                _enemy.OnEnemyDeathEvent -= OnEnemyDeath;
            }
            _die.ButtonRespawn.onClick.RemoveAllListeners();
        }

        public void SetIconCharacter(Sprite icon)
        {
            _iconCharacter.sprite = icon;
        }
        
        private void OnEnemyGetDamage(int newHealth)
        {
            // The gain is worked out before SetHealth, by comparing the event value with what the
            // enemy reports as its current health.
            _health.EffectAddHealth(newHealth, _enemy.GetCurrentHealth());
            _health.SetHealth(newHealth, _enemy.GetMaxHealth());
        }

        private void OnClickRespawn()
        {
            _die.OnClickRespawn();
            // The order is: hide the death panel, respawn the character, then respawn the weapon
            // handler.
            _enemy.Respawn();
            _weaponHandler.Respawn();
        }
        
        public void OnEnemyDeath(bool isDead)
        {
            _die.OnDeath(isDead);
            // The cursor is released and the spawner's camera is enabled, so the death panel is
            // seen and its respawn button can be clicked.
            CursorHandler.Enable();
            PlayerSpawnerOnline.Instance.EnableCamera();
            Enable();
        }
        
        [Serializable]
        public class Interface_Health
        {
            [SerializeField] private Text _text;
            [SerializeField] private Image _image;
            [SerializeField] private Text _textAddableHealth;
            
            [SerializeField] private Color _colorAddableHealth;
            [SerializeField] private Image _healthPanel;
            
            [SerializeField] private Sprite _spriteBlue;
            [SerializeField] private Sprite _spriteRed;

            private Vector2 _startPositionAddableHealth;
            
            public Text Text => _text;
            public Image Image => _image;
            
            public void OnAwake()
            {
                _textAddableHealth.color = new Color(0,0,0,0);
                // Forces the inspector colour to full opacity, so the fade has full alpha to work
                // with.
                _colorAddableHealth.a = 1;
                _startPositionAddableHealth = _textAddableHealth.GetComponent<RectTransform>().anchoredPosition;
            }
            
            public void SetHealth(int health, int maxHealth)
            {
                Text.text = health.ToString();
                // Health is cast to float before dividing: 75 of 100 gives a fill of 0.75, where
                // integer division would give 0.
                Image.fillAmount = (float)health / maxHealth;
            }
            
            public void SetTeam(TeamType team)
            {
                // Any team other than Blue or Red leaves the current sprite unchanged; the ammo
                // panel does the same.
                if (team == TeamType.Blue)
                {
                    _healthPanel.sprite = _spriteBlue;
                }
                else if (team == TeamType.Red)
                {
                    _healthPanel.sprite = _spriteRed;
                }
            }

            public void EffectAddHealth(int newHealth, int currentHealth)
            {
                // Example: a new value of 65 against a current 40 gives +25. Damage or no change
                // gives zero or less, so nothing is shown.
                int addableHealth = newHealth - currentHealth;

                if (addableHealth <= 0) return;

                    _textAddableHealth.text = "+" + addableHealth;
                    _textAddableHealth.color = _colorAddableHealth;
                    
                    float timeShow = 0.75f;
                    float timeHide = 0.5f;

                    // From(0) starts each fade-in at alpha 0 and rises to 1 over 0.75 s; when it
                    // completes, a second tween fades the text back out over 0.5 s.
                    _textAddableHealth.DOFade(1f, timeShow).From(0)
                        .OnComplete(() => {
                            _textAddableHealth.DOFade(0f, timeHide).From(1);
                        });
            }
        }
        
        [Serializable]
        public class Interface_Ammo
        {
            [SerializeField] private Text _text;
            [SerializeField] private GameObject _objectAmmo;
            [SerializeField] private Image _imageAmmoPanel;
            [SerializeField] private Sprite _spriteBlue;
            [SerializeField] private Sprite _spriteRed;
            
            public Text Text => _text;
            
            /// <summary>
            /// Of the three Set overloads, this one shows "ammo / max", e.g. "12 / 30". The
            /// parameterless overload hides the counter, and the single-argument one shows only the
            /// number it is given.
            /// </summary>
            public void Set(int ammo, int maxAmmo)
            {
                _objectAmmo.SetActive(true);
                Text.text = ammo + " / " + maxAmmo;
            }
            
            public void SetTeam(TeamType team)
            {
                if (team == TeamType.Blue)
                {
                    _imageAmmoPanel.sprite = _spriteBlue;
                }
                else if (team == TeamType.Red)
                {
                    _imageAmmoPanel.sprite = _spriteRed;
                }
            }
            
            public void Set()
            {
                _objectAmmo.SetActive(false);
            }
            
            public void Set(int maxAmmo)
            {
                _objectAmmo.SetActive(true);
                Text.text = maxAmmo.ToString();
            }
        }
        
        [Serializable]
        public class Interface_Die
        {
            [SerializeField] private CanvasGroup _panel;
            [SerializeField] private Button _buttonRespawn;
            
            public CanvasGroup Panel => _panel;
            public Button ButtonRespawn => _buttonRespawn;

            public void Init()
            {
                _panel.alpha = 0;
            }
            
            public void OnDeath(bool isDead)
            {
                // Only the CanvasGroup alpha changes; passing false hides the panel as well.
                _panel.alpha = isDead ? 1 : 0;
            }
            
            public void OnClickRespawn()
            {
                _panel.alpha = 0;
            }
        }
        
        [Serializable]
        public class Interface_Crosshair
        {
            [SerializeField] private Image _crosshair;
            
            public void SetCrosshair(Sprite crosshair)
            {
                _crosshair.sprite = crosshair;
            }
        }
    }
}
