/*
 * Sets the shown text of one chat message entry.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Online.Game.Chat
{
    public class MessegeChatCollector : MonoBehaviour
    {
        [SerializeField] Text _text;

        public void Init(string text)
        {
            _text.text = text;
        }
    }
}
