/*
 * Fills one row of a player list. Set takes one player's data and shows the level, name, score, a
 * team-coloured background and the hero icon; it also keeps the connection, character index and
 * score so other code can find and update the row. Teammates show their hero's icon from the hero
 * configs and opponents show a shared enemy icon, decided by comparing with the local character's
 * team. SetScore, SetIndexCharacter and SetTeam each change one part of a row that is already
 * filled.
 */
using FishNet.Connection;
using UnityEngine;
using UnityEngine.UI;

namespace General.Interface
{
    public class PlayerInfoTabCollector : MonoBehaviour
    {
        [SerializeField] private Text _textLevel;
        [SerializeField] private Text _textName;
        [SerializeField] private Text _textScore;
        [SerializeField] private Image _imageHeroBackground;
        [SerializeField] private Image _imageHero;
        private NetworkConnection _connection;

        public NetworkConnection Connection => _connection;
        public int IndexCharacter { get; private set; }
        public int Score { get; private set; }

        public void Set(NetworkConnection connection, int level, string name, TeamType teamType, int indexCharacter, int score)
        {
            SetScore(score);
            _connection = connection;
            _textLevel.text = level.ToString();
            _textName.text = name;
            IndexCharacter = indexCharacter;
            // Any team other than Blue gets the red colour.
            _imageHeroBackground.color = teamType == TeamType.Blue
                    ? GeneralFunc.Instance.Const.ColorBlueTeam
                    : GeneralFunc.Instance.Const.ColorRedTeam;
            // When the teams match, indexCharacter must be a valid index into Configs; for
            // opponents, Configs is not read.
            _imageHero.sprite = teamType == InterfaceManager.Instance.Character.Info.TeamType
                            ? GeneralFunc.Instance.Hero.Configs[indexCharacter].IconFullEnable
                            : GeneralFunc.Instance.Const.EnemyIcon;
        }

        public void SetScore(int score)
        {
            Score = score;
            _textScore.text = score.ToString();
        }

        public void SetIndexCharacter(int index)
        {
            IndexCharacter = index;
            // Unlike Set and SetTeam, this shows the hero icon without checking the team.
            _imageHero.sprite = GeneralFunc.Instance.Hero.Configs[index].IconFullEnable;
        }

        public void SetTeam(TeamType teamType)
        {
            // This uses the stored IndexCharacter, so Set or SetIndexCharacter must run first for
            // a teammate's icon to be correct.
            _imageHero.sprite = teamType == InterfaceManager.Instance.Character.Info.TeamType
                            ? GeneralFunc.Instance.Hero.Configs[IndexCharacter].IconFullEnable
                            : GeneralFunc.Instance.Const.EnemyIcon;
            _imageHeroBackground.color = teamType == TeamType.Blue
                    ? GeneralFunc.Instance.Const.ColorBlueTeam
                    : GeneralFunc.Instance.Const.ColorRedTeam;
        }
    }
}
