/*
 * Shows the local player's name, level, rank icon and XP progress on several copies of the same
 * UI, each held as an array whose null entries are skipped. _currentXP is a running total across
 * all levels, and the cost of each level comes from a tiered table. Progress within a level is
 * that total minus the cost of every earlier level. Opening the in-game panel asks GameDataManager
 * for the score; OnPlayerScoreReceived turns that score into XP, adds it and animates the bars.
 * The name, level and total XP are loaded from YG2 saves at Start and written back after every
 * change.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using YG;
using General.Data;
using Game.Loop;

namespace General.Interface
{
    public class Interface_PlayerRank : MonoBehaviour
    {
        /// <summary>
        /// The arrays are updated independently, so they can have different lengths.
        /// </summary>
        [Header("UI")]
        [SerializeField] private Image[] _rankIcon; // массив иконок для каждого элемента
        [SerializeField] private Text[] _rankLevelText; // массив текстов уровня для каждого элемента
        [SerializeField] private Text[] _playerNameText; // массив текстов имени для каждого элемента
        [SerializeField] private Image[] _progressBar; // массив полос прогресса для каждого элемента
        [SerializeField] private Text[] _currentXPText; // массив текстов текущего опыта для каждого элемента
        [SerializeField] private Text[] _nextXPText; // массив текстов опыта до следующего уровня для каждого элемента

        [SerializeField] private Canvas _PanelInGame;

        [SerializeField] private Text _addXPText;

        [Header("Rank Data")]
        [SerializeField] private Sprite[] _rankIcons;
        /// <summary>
        /// On a level-up this duration is split into two halves: filling the bar to full, then
        /// filling it from empty to the new level's fraction.
        /// </summary>
        [SerializeField] private float _progressAnimationDuration = 0.5f; // время анимации заполнения progress bar

        private string _playerName;
        /// <summary>
        /// Holds the last received score multiplied by 20, which is the amount of XP granted for
        /// it.
        /// </summary>
        private int _currentPlayerScore = 0;

        // Уровни и опыт
        private int _currentLevel = 1;
        /// <summary>
        /// Total XP earned over all levels; it is never reset when the level rises.
        /// </summary>
        private int _currentXP = 0;
        /// <summary>
        /// One value shared by every bar's tween; each tween reads its start from here and writes
        /// its progress back here.
        /// </summary>
        private float _currentProgress = 0f;

        // Получить опыт для конкретного уровня
        private int GetXPForLevel(int level)
        {
            // Each level in a tier costs the same. For example, reaching level 27 from level 1
            // takes 25 × 750 + 1 × 1250 = 20000 XP in total.
            if (level <= 25)
                return 750;
            else if (level <= 50)
                return 1250;
            else if (level <= 75)
                return 2000;
            else if (level <= 100)
                return 3000;
            else if (level <= 125)
                return 4500;
            else
                return 7000;
        }
        /// <summary>
        /// Enables the canvas, asks for the current score and turns the cursor on.
        /// </summary>
        public void OpenPanelInGame()
        {
            _PanelInGame.enabled = true;
            
            // Запрашиваем актуальные данные о счете игрока с сервера
            RequestPlayerScoreFromServer();
            
            // Включаем отображение курсора
            CursorHandler.Enable();
        }
        public void ClosePanelInGame()
        {
            _PanelInGame.enabled = false;
            
            // Выключаем отображение курсора
            CursorHandler.Disable();
        }
        
        /// <summary>
        /// Запрашивает с сервера актуальное значение счета игрока
        /// </summary>
        private void RequestPlayerScoreFromServer()
        {
            if (GameDataManager.Instance != null)
            {
                // Nothing is returned here; the score is applied only when OnPlayerScoreReceived
                // is called.
                GameDataManager.Instance.RequestCurrentPlayerScore();
            }
            else
            {
                Debug.LogWarning("GameDataManager.Instance is null, cannot request player score");
            }
        }
        
        /// <summary>
        /// Коллбек вызывается когда приходят данные о счете с сервера
        /// </summary>
        /// <param name="score">Актуальный счет игрока</param>
        public void OnPlayerScoreReceived(int score)
        {
            // A score of 7 grants 140 XP. Every call adds its full amount, so receiving the same
            // score twice grants the XP twice.
            _currentPlayerScore = score * 20;
            AddExperience(_currentPlayerScore);
            // DOText changes the label to "+140" (in that example) over one second.
            _addXPText.DOText("+" + _currentPlayerScore.ToString(), 1f).SetEase(Ease.OutQuad);
        }

        private void Start()
        {
            // Until this runs, the level is 1 and the XP is 0.
            LoadPlayerData();
        }

        // Установить никнейм игрока
        public void SetPlayerData(string nickname)
        {
            // Refreshes the UI without passing a level, so the bars use the plain tween, and then
            // saves.
            _playerName = nickname;
            UpdateRankInfo();
            SavePlayerData();
        }

        // Добавить опыт
        public void AddExperience(int xp)
        {
            // Fills one level at a time. For example, at level 1 with 700 total XP, adding 100
            // takes 50 to finish level 1 and leaves 50, which goes into level 2; the result is
            // level 2 with 800 total XP. A zero or negative amount skips the loop but still
            // refreshes the UI.
            int remainingXP = xp;
            int originalLevel = _currentLevel;

            while (remainingXP > 0)
            {
                int requiredXP = GetXPForLevel(_currentLevel);
                int currentLevelProgress = GetCurrentLevelXP();
                int xpNeededForNextLevel = requiredXP - currentLevelProgress;

                // Exactly enough XP also raises the level, leaving the new level at zero progress.
                if (remainingXP >= xpNeededForNextLevel)
                {
                    // повышаем уровень, прогресс не сбрасываем — он будет анимирован к 0 после повышения
                    remainingXP -= xpNeededForNextLevel;
                    _currentLevel++;
                    _currentXP += xpNeededForNextLevel;
                }
                else
                {
                    _currentXP += remainingXP;
                    remainingXP = 0;
                }
            }

            // Passing the starting level makes UpdateRankInfo choose the two-stage animation when
            // the level has changed.
            UpdateRankInfo(originalLevel);
            SavePlayerData();
        }

        // Сохранить данные игрока
        public void SavePlayerData()
        {
            // When saves are unavailable, the new values exist only in memory.
            if (YG2.saves != null)
            {
                YG2.saves.nickname = _playerName;
                YG2.saves.PlayerLevel = _currentLevel;
                YG2.saves.PlayerXP = _currentXP;
                YG2.SaveProgress();
            }
        }

        // Загрузить данные игрока
        public void LoadPlayerData()
        {
            // When saves are unavailable, the defaults remain and the UI is not refreshed here.
            if (YG2.saves != null)
            {
                _playerName = YG2.saves.nickname;
                _currentXP = YG2.saves.PlayerXP;
                _currentLevel = YG2.saves.PlayerLevel;
                UpdateRankInfo();
            }
        }

        // Получить опыт текущего уровня (без прошлых уровней)
        private int GetCurrentLevelXP()
        {
            // For example, at level 2 with 800 total XP, 800 − 750 gives 50 XP into the current
            // level.
            int totalXPForPreviousLevels = 0;
            for (int i = 1; i < _currentLevel; i++)
            {
                totalXPForPreviousLevels += GetXPForLevel(i);
            }
            return _currentXP - totalXPForPreviousLevels;
        }

        // Обновить информацию о рангах и барах в UI
        private void UpdateRankInfo(int oldLevel = 0)
        {
            // The default oldLevel of 0 means "no level-up", which selects the single plain tween.
            int requiredXP = GetXPForLevel(_currentLevel);
            int currentLevelProgress = GetCurrentLevelXP();

            // Обновляем имя игрока для всех элементов
            for (int i = 0; i < _playerNameText.Length; i++)
            {
                if (_playerNameText[i] != null)
                    _playerNameText[i].text = _playerName;
            }

            // Обновляем текст уровня для всех элементов
            string levelText = YG2.lang == "ru" ? "Уровень" : "Level";
            // The text is "Уровень" when the YG2 language is "ru" and "Level" for any other
            // language.
            for (int i = 0; i < _rankLevelText.Length; i++)
            {
                if (_rankLevelText[i] != null)
                    _rankLevelText[i].text = levelText + " " + _currentLevel.ToString();
            }

            // Обновляем иконку ранга для всех элементов
            for (int i = 0; i < _rankIcon.Length; i++)
            {
                // The current level is the sprite index, so element 0 is never shown for levels of
                // 1 or more. Once the level reaches the array length, the icon keeps its last
                // sprite.
                if (_rankIcon[i] != null && _currentLevel < _rankIcons.Length)
                    _rankIcon[i].sprite = _rankIcons[_currentLevel];
            }

            // Обновляем прогрессбар с анимацией для всех элементов
            float targetProgress = requiredXP > 0 ? (float)currentLevelProgress / requiredXP : 0f;
            // For example, 50 XP into a 750-XP level gives a target fill of about 0.067.
            for (int i = 0; i < _progressBar.Length; i++)
            {
                if (_progressBar[i] != null)
                {
                    // Each closure needs its own copy of i; otherwise every callback would see the
                    // loop's final value.
                    int currentIndex = i; // локальная копия для замыкания
                    // However many levels were gained at once, the bar fills to full only once,
                    // resets to 0, then fills to the new target.
                    if (oldLevel != 0 && oldLevel != _currentLevel)
                    {
                        DOTween.To(
                            () => _currentProgress,
                            x => { _currentProgress = x; if (_progressBar[currentIndex] != null) _progressBar[currentIndex].fillAmount = x; },
                            1f,
                            _progressAnimationDuration * 0.5f
                        ).SetEase(Ease.OutQuad).OnComplete(() =>
                        {
                            _currentProgress = 0f;
                            if (_progressBar[currentIndex] != null) _progressBar[currentIndex].fillAmount = 0f;
                            DOTween.To(
                                () => _currentProgress,
                                x => { _currentProgress = x; if (_progressBar[currentIndex] != null) _progressBar[currentIndex].fillAmount = x; },
                                targetProgress,
                                _progressAnimationDuration * 0.5f
                            ).SetEase(Ease.OutQuad);
                        });
                    }
                    else
                    {
                        DOTween.To(
                            () => _currentProgress,
                            x => { _currentProgress = x; if (_progressBar[currentIndex] != null) _progressBar[currentIndex].fillAmount = x; },
                            targetProgress,
                            _progressAnimationDuration
                        ).SetEase(Ease.OutQuad);
                    }
                }
            }

            // Обновляем тексты опыта для всех элементов
            for (int i = 0; i < _currentXPText.Length; i++)
            {
                // Shows the total XP, not the XP within the current level.
                if (_currentXPText[i] != null)
                    _currentXPText[i].text = _currentXP.ToString();
            }

            for (int i = 0; i < _nextXPText.Length; i++)
            {
                // Shows the cumulative total needed for the next level. For example, at level 2
                // this is 750 + 750 = 1500.
                if (_nextXPText[i] != null)
                    _nextXPText[i].text = GetTotalXPForLevel(_currentLevel + 1).ToString();
            }
        }

        // Получить общий опыт для достижения определенного уровня
        private int GetTotalXPForLevel(int targetLevel)
        {
            int totalXP = 0;
            for (int i = 1; i < targetLevel; i++)
            {
                totalXP += GetXPForLevel(i);
            }
            return totalXP;
        }
        /// <summary>
        /// Passes the given amount straight to AddExperience, so levelling, the UI refresh and
        /// saving all happen.
        /// </summary>
        private void Add100XP(int xp)
        {
            AddExperience(xp);
        }
        
        /// <summary>
        /// Тестовый метод для проверки получения счета игрока
        /// </summary>
        private void TestGetPlayerScore()
        {
            // Logs _currentPlayerScore as it stands at this moment, because the request itself
            // does not change it.
            RequestPlayerScoreFromServer();
            Debug.Log($"Current player score: {_currentPlayerScore}");
        }
    }
}
