/*
 * Shows a round's result: the rounds each team has won and a winner line in Russian or English,
 * chosen by the current language. Hide fades the panel out, and only then disables it and runs the
 * callback.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace General.Interface
{
    /// <summary>
    /// Round result panel: rounds won by each team and the round's winner.
    /// </summary>
    public class Interface_RoundView : Interface_Base
    {
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private Text _textBlueRounds;
        [SerializeField] private Text _textRedRounds;
        [SerializeField] private Text _textWinner;
        [SerializeField] private float _timeHide = 0.5f;

        public static Interface_RoundView Instance { get; private set; }

        private void Awake()
        {
            Instance = this;
            Disable();
        }

        public void Show(int blueRounds, int redRounds, TeamType winner)
        {
            _textBlueRounds.text = blueRounds.ToString();
            _textRedRounds.text = redRounds.ToString();
            _textWinner.text = GetWinnerText(winner);
            // Hide leaves the group at zero alpha, so every show must restore full opacity.
            _canvasGroup.alpha = 1;
            Enable();
        }

        /// <summary>
        /// Fades the panel out, then calls onHidden.
        /// </summary>
        public void Hide(Action onHidden)
        {
            // The fade runs over _timeHide seconds and the callback waits for it to end, so
            // anything after Hide that needs the panel gone belongs in onHidden.
            _canvasGroup.DOFade(0f, _timeHide).OnComplete(() =>
            {
                Disable();
                onHidden?.Invoke();
            });
        }

        private string GetWinnerText(TeamType winner)
        {
            bool ru = YG.YG2.lang == "ru";

            switch (winner)
            {
                case TeamType.Blue:
                    return ru ? "Победа синих" : "Blue team wins";
                case TeamType.Red:
                    return ru ? "Победа красных" : "Red team wins";
                // None, Neutral and any other value count as a draw.
                default:
                    return ru ? "Ничья" : "Draw";
            }
        }
    }
}
