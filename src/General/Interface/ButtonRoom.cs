/*
 * Shows one room's name and occupancy as text and a fill bar, and raises OnClickEvent with itself
 * when its Button is pressed.
 */
using System;
using MasterServerToolkit.MasterServer;
using UnityEngine;
using UnityEngine.UI;

namespace General.Interface
{
    public class ButtonRoom : MonoBehaviour
{
    [SerializeField] private Text _textNameRoom;
    [SerializeField] private Text _textCountPlayer;
    [SerializeField] private Image _imageBar;
    [SerializeField] private Button _button;

    public string NameRoom { get; private set; }
    /// <summary>
    /// Used as the divisor until Init replaces it.
    /// </summary>
    private int _maxCountPlayer = 16;

    public event Action<ButtonRoom> OnClickEvent;
    public void Init(string nameRoom, int currentCountPlayer, int maxCountPlayer)
    {
        NameRoom = nameRoom;
        // Set before UpdatePlayerCount so the first text and bar use this room's maximum.
        _maxCountPlayer = maxCountPlayer;

        UpdatePlayerCount(currentCountPlayer);

        _textNameRoom.text = NameRoom;

        _button.onClick.AddListener(() => OnClickEvent?.Invoke(this));
    }

    public void UpdatePlayerCount(int currentCountPlayer)
    {
        Debug.Log($"UpdatePlayerCount: {currentCountPlayer}/{_maxCountPlayer}");

        _textCountPlayer.text = $"{currentCountPlayer}/{_maxCountPlayer}";
        // Fill is the occupied fraction, e.g. 4 of 16 gives 0.25.
        _imageBar.fillAmount = (float)currentCountPlayer / _maxCountPlayer;
    }
}
}
