/*
 * Fills the Point Capture panel's cells from the server's capture point infos: each cell shows the
 * controlling team as a background, the capture progress as a fill in the capturing team's colour,
 * and a blocked marker. A reset shows every cell with the default background, an empty fill and no
 * block marker.
 */
using System;
using System.Collections.Generic;
using Game.Loop;
using UnityEngine;
using UnityEngine.UI;

namespace General.Interface
{
    /// <summary>
    /// Point Capture panel: one cell per capture point, in chain order from the blue base.
    /// </summary>
    public class Interface_Mode_CaptureThePoint : Interface_Base
    {
        [SerializeField] private PointCell[] _cells;

        public static Interface_Mode_CaptureThePoint Instance { get; private set; }

        private void Awake()
        {
            Instance = this;
            Disable();
        }

        public void UpdateCapturePointsUIFromInfo(List<CapturePointInfo> infos)
        {
            // Info i goes to cell i, so the list must have no more entries than there are cells;
            // any extra cells keep what they last showed.
            for (int i = 0; i < infos.Count; i++)
            {
                _cells[i].Set(infos[i]);
            }
        }

        public void Observer_ResetCapturePoint()
        {
            foreach (PointCell cell in _cells)
            {
                // A max time of one keeps the fill's division away from zero, so the fill comes
                // out as zero.
                cell.Set(new CapturePointInfo { maxTimeToCapture = 1f });
            }
        }

        [Serializable]
        public class PointCell
        {
            [SerializeField] private Image _background;
            [SerializeField] private Image _progress;
            [SerializeField] private GameObject _blocked;

            public void Set(CapturePointInfo info)
            {
                GeneralFunc.Constants constants = GeneralFunc.Instance.Const;

                _background.sprite = info.controllingTeam == TeamType.Blue ? constants.Sprite.BluePointBackground
                    : info.controllingTeam == TeamType.Red ? constants.Sprite.YellowPointBackground
                    : constants.Sprite.DefaultPointBackground;
                // The fill is the fraction of the capture done: progress 3 of 6 seconds fills
                // half.
                _progress.fillAmount = info.captureProgress / info.maxTimeToCapture;
                _progress.color = info.capturingTeam == TeamType.Blue ? constants.ColorBlueTeam : constants.ColorRedTeam;
                _blocked.SetActive(info.isBlocked);
            }
        }
    }
}
