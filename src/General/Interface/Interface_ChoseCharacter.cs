/*
 * Character-selection screen: it starts with the team reset to None and the Go button hidden until
 * a hero is clicked. The nested HeroChoose builds the hero previews once from the shared configs,
 * fills the name, description, icon and weapon images on each click, and animates the top panel on
 * the first click. Go builds player data from the nickname, chosen hero index and saved level and
 * asks the spawner for a player on the chosen team, then switches to the main game screen. The
 * screen also hides itself when the enemy's death event reports false.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Game.Enemy;
using Game.Loop;
using General.Managers;
using MasterServerToolkit.Networking;
using Online.Boot;
using UnityEngine;
using UnityEngine.UI;

namespace General.Interface
{
    public class Interface_ChoseCharacter : Interface_Base
    {
        [SerializeField] private Button _buttonGo;
        [SerializeField] private GameObject _buttonBack;

        /// <summary>
        /// Set only through Init; Unsubscribe skips the death handler while it is null.
        /// </summary>
        private IEnemy _enemy;

        [field: SerializeField] public HeroChoose Hero { get; private set; }
        [field: SerializeField] public CharacterInfo Info { get; set; }


        /// <summary>
        /// Listeners are added on every enable and removed in OnDisable, keeping exactly one
        /// subscription while the component is active.
        /// </summary>
        private void OnEnable()
        {
            Hero.OnEnable();
            Subscribe();
            _buttonGo.gameObject.SetActive(false);
            Info.TeamType = TeamType.None;
            InterfaceManager.Instance.OnClientSceneLoadedEvent += OnClientSceneLoaded;
        }
        /// <summary>
        /// The Instance check guards against the manager no longer existing when this component is
        /// disabled.
        /// </summary>
        private void OnDisable()
        {
            Unsubscribe();
            InterfaceManager.Instance?.MobileInput?.Disable();
            if (InterfaceManager.Instance != null)
            {
                InterfaceManager.Instance.OnClientSceneLoadedEvent -= OnClientSceneLoaded;
            }
        }


        /// <summary>
        /// Builds the hero list, then lets the manager hide the lobby and show team selection,
        /// which leads back to this screen once a team is picked.
        /// </summary>
        public void InitBeforeChose()
        {
            Debug.Log("InitBeforeChose");
            Hero.Init();
            InterfaceManager.Instance.OnJoinRoom();
        }

        /// <summary>
        /// Subscribes once; OnDisable removes this handler and a later OnEnable does not add it
        /// back.
        /// </summary>
        public void Init(IEnemy enemy)
        {
            _enemy = enemy;
            _enemy.OnEnemyDeathEvent += OnEnemyDeath;
        }

        private void Subscribe()
        {
            Hero.OnClickToHeroEvent += OnClickToHero;
            _buttonGo.onClick.AddListener(StartGame);
        }
        /// <summary>
        /// Leaving for the "Client" scene clears the chosen team and hero state, so a return starts
        /// from an empty selection.
        /// </summary>
        private void OnClientSceneLoaded()
        {
            Info.TeamType = TeamType.None;
            Hero.OnDisable();
            _buttonGo.gameObject.SetActive(false);
        }
        private void Unsubscribe()
        {
            Hero.OnClickToHeroEvent -= OnClickToHero;
            _buttonGo.onClick.RemoveListener(StartGame);
            if(_enemy != null)
            {
                _enemy.OnEnemyDeathEvent -= OnEnemyDeath;
            }
        }

        public override void Enable()
        {
            base.Enable();
            CursorHandler.Enable();
        }

        /// <summary>
        /// Only a false argument hides the screen.
        /// </summary>
        private void OnEnemyDeath(bool isDead)
        {
            if (isDead)
            {
            }
            else
            {
                Disable();
            }
        }

        /// <summary>
        /// Mobile input is switched on before the spawner is checked; if the spawner is missing or
        /// the request throws, the error is logged and this screen stays open.
        /// </summary>
        private void StartGame()
        {
            InterfaceManager.Instance.MobileInput.Enable();
            if (PlayerSpawnerOnline.Instance != null)
            {
                try
                {
                    GamePlayerData _data = GeneratePlayerData();
                    // Запрос на спавн игрока на сервере
                    PlayerSpawnerOnline.Instance.RequestPlayerSpawn(Info.TeamType, _data, false, 0f, null);

                    // Reached only when the spawn request did not throw, so the main game screen
                    // never opens after a failed request.
                    Disable();
                    if (InterfaceManager.Instance != null)
                    {
                        InterfaceManager.Instance.MainGame.Enable();
                    }
                }
                catch (System.Exception e)
                {
                    Debug.LogError($"Ошибка при спавне игрока: {e.Message}");
                }
            }
            else
            {
                Debug.LogError("PlayerSpawnerOnline не найден!");
            }
        }

        private void OnClickToHero()
        {
            _buttonGo.gameObject.SetActive(true);
        }

        /// <summary>
        /// Uses CurrentHeroIndex, which is 0 until a hero is clicked; the Go button stays hidden
        /// until then.
        /// </summary>
        public GamePlayerData GeneratePlayerData()
        {
            return new GamePlayerData(InterfaceManager.Instance.Setting.GetNickname(), Hero.CurrentHeroIndex, YG.YG2.saves.PlayerLevel);
        }

        [Serializable]
        public class HeroChoose
        {
            /// <summary>
            /// Parent under which one preview is instantiated per hero config.
            /// </summary>
            [SerializeField] private Transform _parentSet;
            [SerializeField] private GameObject _prefab;
            [SerializeField] private HeroCollectorManager _heroCollectorManager;

            [SerializeField] private RectTransform _top;
            [SerializeField] private RectTransform _bottom;
            [SerializeField] private CanvasGroup _canvasGroup;

            [SerializeField] private Text _textName;
            [SerializeField] private Text _textDescription;
            [SerializeField] private Image _imageIconShort;
            [SerializeField] private ImageWeaponView _imageWeaponView;
            public HeroConfig CurrentHeroConfig { get; private set; }
            public int CurrentHeroIndex { get; private set; }

            public event Action OnClickToHeroEvent;

            private Vector2 _startPositionTop;
            private Vector2 _endPositionTop;

            private bool _isAnimate = false;

            /// <summary>
            /// Named like a Unity callback but invoked by the outer screen, since this serializable
            /// class is not a component.
            /// </summary>
            public void OnEnable()
            {
                Setup();
            }

            /// <summary>
            /// The float cast avoids integer division: with Screen.width 1280, 1280/1920 gives
            /// 0.667, so the panel rises by 270 × 0.667 = 180; integer division would give 0 and no
            /// movement.
            /// </summary>
            private void Setup()
            {
                _top.anchoredPosition = Vector2.zero;
                _startPositionTop = _top.anchoredPosition;

                float _ratioHeight = (float)Screen.width / 1920;
                _endPositionTop = _top.anchoredPosition + new Vector2(0, 270 * _ratioHeight);

                _canvasGroup.alpha = 0;
            }

            /// <summary>
            /// A non-empty _heroes list means the previews already exist, so repeated calls do not
            /// duplicate them.
            /// </summary>
            public void Init()
            {
                if (_heroes.Count != 0)
                {
                    return;
                }

                // Waits up to 4 for the config holder; on timeout no previews are created and a
                // later call can try again.
                MstTimer.WaitUntil(() => GeneralFunc.Instance != null, (bool isSuccessful) =>
                {
                    if (!isSuccessful) return;
                    List<HeroConfig> configs = GeneralFunc.Instance.Hero.Configs;
                
                    for (int i = 0; i < configs.Count; i++)
                    {
                        var _HeroPreview = UnityEngine.Object.Instantiate(_prefab, _parentSet);
                        _heroes.Add(_HeroPreview);
                        HeroCollectorPreview _heroCollectorPreview = _HeroPreview.GetComponent<HeroCollectorPreview>();
                        // The loop index is stored in the preview and comes back as heroIndex in
                        // OnClickHero, so the index sent in player data matches the config's
                        // position in the list.
                        _heroCollectorPreview.Init(configs[i], i);
                        _heroCollectorPreview.OnClickEvent += OnClickHero;
                        _heroCollectorManager.RegisterHeroPreview(_heroCollectorPreview);
                    }
                }, 4);
            }


            /// <summary>
            /// Only the language "ru" selects the Russian texts; any other value uses English. The
            /// description is shown as name, "-", then description.
            /// </summary>
            private void OnClickHero(HeroConfig heroConfig, int heroIndex)
            {
                CurrentHeroIndex = heroIndex;
                CurrentHeroConfig = heroConfig;
                OnClickToHeroEvent?.Invoke();
                string _lang = YG.YG2.lang;
                _textName.text = _lang == "ru" ? heroConfig.NameRu : heroConfig.NameEn;
                _textDescription.text = _lang == "ru" ? heroConfig.NameRu + "-" + heroConfig.DescriptionRu : heroConfig.NameEn + "-" + heroConfig.DescriptionEn;

                _imageIconShort.sprite = heroConfig.IconShort;
                // Expects at least three weapons in the hero's config, in the order main,
                // secondary, melee.
                _imageWeaponView.ImageMain.sprite = heroConfig.WeaponConfig.Weapons[0].Sprite;
                _imageWeaponView.ImageSecondary.sprite = heroConfig.WeaponConfig.Weapons[1].Sprite;
                _imageWeaponView.ImageMelee.sprite = heroConfig.WeaponConfig.Weapons[2].Sprite;
                // The slide-in plays on the first click only; later clicks just refresh the texts
                // and images.
                if (!_isAnimate)
                {
                    AnimateOnFirstView();
                    _isAnimate = true;
                }
            }
        

            /// <summary>
            /// Called by the outer screen only when the "Client" scene loads, not by its OnDisable.
            /// </summary>
            public void OnDisable()
            {
                _isAnimate = false;


                _top.anchoredPosition = _startPositionTop;
                _canvasGroup.alpha = 0;
                CurrentHeroConfig = null;
                CurrentHeroIndex = 0;
                _heroCollectorManager.OnSceneSwitch();
            }

            /// <summary>
            /// The top panel slides from its start position to the end position over 0.5 s with an
            /// overshooting ease, then the canvas group fades from 0 to 1 over 0.2 s.
            /// </summary>
            void AnimateOnFirstView()
            {
                float _time = 0.5f;
                float _timeFade = 0.2f;

                _top.DOAnchorPos(_endPositionTop, _time)
                    .SetEase(Ease.OutBack)
                    .OnComplete(() => { _canvasGroup.DOFade(1, _timeFade).From(0f); })
                    .From(_startPositionTop);
            }

            [Serializable]
            public class ImageWeaponView
            {
                [SerializeField] private Image _imageMain;
                [SerializeField] private Image _imageSecondary;
                [SerializeField] private Image _imageMelee;

                public Image ImageMain => _imageMain;
                public Image ImageSecondary => _imageSecondary;
                public Image ImageMelee => _imageMelee;
            }

            /// <summary>
            /// Holds the instantiated preview objects; its count is the guard that lets Init build
            /// the list only once.
            /// </summary>
            private List<GameObject> _heroes = new List<GameObject>();
        }

        [Serializable]
        public class CharacterInfo
        {
            [field: UnityEngine.SerializeField] public TeamType TeamType { get; set; }
        }
    }
}
