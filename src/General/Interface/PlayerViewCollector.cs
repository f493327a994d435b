/*
 * Shows a small player portrait. Set stores the connection, character index and team, then picks
 * the hero icon for a teammate or the shared enemy icon for an opponent, tints the background by
 * team, and resets the preview to the alive colour. SetIndexCharacter puts in a hero icon and
 * restores the alive colour, and ChangeColorPreview lets other code tint the preview.
 */
using FishNet.Connection;
using UnityEngine;
using UnityEngine.UI;

namespace General.Interface
{
    public class PlayerViewCollector : MonoBehaviour
    {
        [SerializeField] private Image _imagePreview, _imageBackground;

        public NetworkConnection Connection { get; private set; }
        public int IndexCharacter { get; private set; }
        public TeamType TeamType { get; private set; }


        public void Set(NetworkConnection connection, int indexCharacter, TeamType teamTypeEnemy)
        {
            Connection = connection;
            IndexCharacter = indexCharacter;
            TeamType = teamTypeEnemy;
            Sprite icon = null;

            if (teamTypeEnemy == InterfaceManager.Instance.Character.Info.TeamType)
            {
               // For a teammate, IndexCharacter must be a valid index into Configs.
               icon = GeneralFunc.Instance.Hero.Configs[IndexCharacter].IconFullEnable;
            }
            else
            {
                icon = GeneralFunc.Instance.Const.EnemyIcon;
            }

            // Every Set resets the preview colour, which undoes any earlier ChangeColorPreview.
            _imagePreview.color = GeneralFunc.Instance.Const.ColorAlive;
            // Any team other than Blue gets the red background.
            _imageBackground.color = teamTypeEnemy == TeamType.Blue
                                ? GeneralFunc.Instance.Const.ColorBlueTeam
                                : GeneralFunc.Instance.Const.ColorRedTeam;
            _imagePreview.sprite = icon;
        }

        public void SetIndexCharacter(int index)
        {
            IndexCharacter = index;
            // This shows the hero icon without the team check that Set does, so an opponent's
            // portrait shows the hero too.
            _imagePreview.sprite = GeneralFunc.Instance.Hero.Configs[index].IconFullEnable;
            _imagePreview.color = GeneralFunc.Instance.Const.ColorAlive;
        }

        public void ChangeColorPreview(Color color)
        {
            _imagePreview.color = color;
        }
    }
}
