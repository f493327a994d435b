/*
 * Plays a pooled particle effect, with optional sound, each time it is enabled and, with auto
 * return on, deactivates itself through the pool when the particle system stops.
 */
using FishNet;
using UnityEngine;

namespace General
{
public class ObjectPoolReturnParticle : MonoBehaviour
{
    [SerializeField] bool _autoReturnToPool = true;
    ParticleSystem _particleSystem;
    AudioSource    _audioSource;
    float _volumeDefault;

    private void Awake()
    {
        _particleSystem = GetComponent<ParticleSystem>();
        _audioSource = GetComponent<AudioSource>();

        var main = _particleSystem.main;

        if (_autoReturnToPool)
        {
            // With stopAction set to Callback, Unity calls OnParticleSystemStopped on this object
            // when the system stops.
            main.stopAction = ParticleSystemStopAction.Callback;
        }

        if (_audioSource != null)
        {
            _volumeDefault = _audioSource.volume;
        }
    }

    private void OnEnable()
    {
        if (_particleSystem != null)
        {
            _particleSystem.Play();
        }

        if (InstanceFinder.IsClientStarted)
        {
            // Sound plays only on a client, only when an AudioSource existed before OnEnable, and
            // only when the sound setting is above 0.
            bool hadNoAudioSource = _audioSource == null;

            if (hadNoAudioSource)
            {
                _audioSource = GetComponent<AudioSource>();
            }

            if (General.Interface.InterfaceManager.Instance?.Setting.SoundVolume > 0)
            {
                if (!hadNoAudioSource)
                {
                    // The stored volume is scaled by the setting, e.g. a default of 0.8 and a
                    // setting of 0.5 give 0.4.
                    _audioSource.volume = _volumeDefault * General.Interface.InterfaceManager.Instance.Setting.SoundVolume;

                    _audioSource.Play();
                }
            }
        }
    }

    private void OnParticleSystemStopped()
    {
        if (_autoReturnToPool)
        {
            _particleSystem.Stop();
            ObjectPool.Instance.Return(gameObject);
        }
    }
}
}
