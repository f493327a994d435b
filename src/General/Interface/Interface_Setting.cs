/*
 * Runs the settings panel. As the user edits the sliders and the text field, their values are
 * copied into MusicVolume, SoundVolume, MouseSensitivity and a nickname field, and they are
 * written to YG2.saves only when the back button is pressed. On Awake the panel hides itself and
 * loads the saved values, clamping each to its slider's range before pushing it back into the
 * controls. Listeners are attached in OnEnable and removed in OnDisable, so edits are tracked only
 * while the component is enabled. Other code reads the properties, and can listen to
 * OnMusicVolumeChangedEvent to apply music volume as it changes.
 */
using YG;
using DG.Tweening;
using UnityEngine;
using MasterServerToolkit.Bridges;
using MasterServerToolkit.Networking;
using UnityEngine.UI;
using FishNet;
using System;

namespace General.Interface
{

    public class Interface_Setting : Interface_Base
    {
        [SerializeField] private InputField _inputFieldNickname;
        [SerializeField] private Slider _sensitivitySlider, _musicVolumeSlider, _soundVolumeSlider;
        [SerializeField] private Button _buttonBack;
        public event Action OnMusicVolumeChangedEvent;
        public float MusicVolume {get; private set;} = 0.5f;
        public float SoundVolume {get; private set;} = 1f;
        public float MouseSensitivity {get; private set;} = 1f;
        private string _nickname;

        public override void Enable()
        {
            base.Enable();
            // The nickname field is shown only while there is no valid FishNet client connection,
            // so the name can be edited before joining but not during a session.
            _inputFieldNickname.gameObject.SetActive(!InstanceFinder.ClientManager.Connection.IsValid);
        }

        private void Awake() 
        {
            // The panel starts hidden, and loading runs after that, so the stored values are
            // already in the controls the first time the panel is shown.
            Disable();

            LoadPrefs();
        }

        private void OnEnable()
        {
            Subscribe();
        }
        private void OnDisable()
        {
            Unsubscribe();
        }

        private void Subscribe()
        {
            _inputFieldNickname.onValueChanged.AddListener(OnInputFieldNickname);
            _sensitivitySlider.onValueChanged.AddListener(OnSensitivityChanged);
            _musicVolumeSlider.onValueChanged.AddListener(OnMusicVolumeChanged);
            _soundVolumeSlider.onValueChanged.AddListener(OnSoundVolumeChanged);
            _buttonBack.onClick.AddListener(OnClickBack);
            Debug.Log("Subscribe");
        }
        private void Unsubscribe()
        {
            // RemoveAllListeners clears every listener on the field and the sliders, including any
            // added by other components, while the button loses only OnClickBack.
            _inputFieldNickname.onValueChanged.RemoveAllListeners();
            _sensitivitySlider.onValueChanged.RemoveAllListeners();
            _musicVolumeSlider.onValueChanged.RemoveAllListeners();
            _soundVolumeSlider.onValueChanged.RemoveAllListeners();
            _buttonBack.onClick.RemoveListener(OnClickBack);
        }

        private void OnInputFieldNickname(string nickname)
        {
            _nickname = nickname;
        }
        private void OnSensitivityChanged(float value)
        {
            MouseSensitivity = value;
        }

        private void OnMusicVolumeChanged(float value)
        {
            MusicVolume = value;
            // Music volume is the only setting that raises an event; sound volume and sensitivity
            // are just stored and read when needed.
            OnMusicVolumeChangedEvent?.Invoke();
        }

        private void OnSoundVolumeChanged(float value)
        {
            SoundVolume = value;
        }

        private void LoadPrefs()
        {
            LoadSettings();
        }

        

        private void LoadSettings()
        {
            // Each saved value is clamped to the range of its own slider: for example, a saved
            // music volume of 1.5 with a slider range of 0 to 1 gives a MusicVolume of 1.
            MusicVolume = Mathf.Clamp(YG2.saves.musicVolume, _musicVolumeSlider.minValue, _musicVolumeSlider.maxValue);
            SoundVolume = Mathf.Clamp(YG2.saves.soundVolume, _soundVolumeSlider.minValue, _soundVolumeSlider.maxValue);
            MouseSensitivity = Mathf.Clamp(YG2.saves.mouseSensitivity, _sensitivitySlider.minValue, _sensitivitySlider.maxValue);
            _nickname = YG2.saves.nickname;

            // An empty stored nickname leaves the field's text as it is; GetNickname makes up a
            // name for that case.
            if (!string.IsNullOrEmpty(_nickname))
            {
                _inputFieldNickname.text = _nickname;
            }
        

            if (_sensitivitySlider != null)
            {
                _sensitivitySlider.value = MouseSensitivity;
            }

            if (_musicVolumeSlider != null)
            {
                _musicVolumeSlider.value = MusicVolume;
            }

            if (_soundVolumeSlider != null)
            {
                _soundVolumeSlider.value = SoundVolume;
            }
        }

         private void SaveSettings()
        {
            YG2.saves.musicVolume = MusicVolume;
            YG2.saves.soundVolume = SoundVolume;
            YG2.saves.mouseSensitivity = MouseSensitivity;
            YG2.saves.nickname = _nickname;
            // The saves object is filled first, then the rank display gets the nickname, and
            // SaveProgress writes everything in one call.
            InterfaceManager.Instance.PlayerRank.SetPlayerData(_nickname);
            
            YG2.SaveProgress();
        }

        public string GetNickname()
        {
            // When no name is set or saved, the prefix is chosen by whether YG2.lang is "ru", and
            // a number from Random.Range(1000, 9999) is added; the int overload excludes the upper
            // bound, so the number runs from 1000 to 9998, giving for example "Player4821". The
            // result is kept in _nickname, so later calls return the same name, but it is saved
            // only if SaveSettings runs afterwards.
            if (string.IsNullOrEmpty(_nickname))
            {
                _nickname = YG2.lang == "ru" ? "Игрок" + UnityEngine.Random.Range(1000, 9999).ToString() : "Player" + UnityEngine.Random.Range(1000, 9999).ToString();
            }
            
            return _nickname;
        }

        private void OnClickBack()
        {
            SaveSettings();

            // Both branches hide the panel; when a valid connection exists, the cursor handler is
            // disabled as well.
            if(!InstanceFinder.ClientManager.Connection.IsValid)
            {
                Disable();
            }
            else
            {
                Disable();
                CursorHandler.Disable();
            }
        }
    }
}
