/*
 * Runs timed status effects on an enemy and shows their visuals on clients. Register, on the
 * server, either restarts an effect of a type already held or adds a new one, ties damaging
 * effects to the enemy and hooks their end event. A coroutine started by Init or Register ticks
 * every held effect each interval. When an effect ends, OnEffectEnd drops all effects of its type
 * and sends an observer call that starts or stops the matching particles on clients.
 */
using FishNet;
using FishNet.Object;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

namespace Game.Enemy.Effects 
{ 
    /// <summary>
    /// Pairs an effect with the network object it came from; Object may be null, and then Register
    /// skips its ownership check.
    /// </summary>
    [Serializable]
    public struct EffectInfo
    {
        public Effect Main;
        public NetworkObject Object;

        public EffectInfo(Effect main, NetworkObject netObject)
        {
            Main = main;
            Object = netObject;
        }
    }

    public class EffectHandler : NetworkBehaviour
    {
        public List<EffectInfo> EffectsList { get; private set; } = new();

        [SerializeField] private Transform _particleParent;
        [SerializeField] private ParticleSystem _particleFire;

        private Coroutine _tickCorutine;
        private IEnemy _enemy;

        /// <summary>
        /// Seconds between ticks, and also the step passed to each Tick, so effects count real
        /// elapsed time in 0.1 s steps.
        /// </summary>
        private float _tickTime = 0.1f;

        /// <summary>
        /// Loops for the life of the coroutine and waits before each tick, so the first tick comes
        /// one interval after start.
        /// </summary>
        IEnumerator TickCorutine()
        {
            while (true)
            {
                yield return new WaitForSeconds(_tickTime);
                if (EffectsList.Count > 0)
                    TickEffects();
            }
        }

        public void Init(IEnemy enemy)
        {
            _enemy = enemy;
            // The null check keeps a second coroutine from running alongside the first and
            // doubling tick speed.
            if (_tickCorutine == null)
             _tickCorutine = StartCoroutine(TickCorutine());
        }

        public void Register(EffectInfo effect)
        {
            if (effect.Object != null)
            {
                if (_enemy == null)
                _enemy = gameObject.transform.root.GetComponentInChildren<Enemy>();

                // An effect whose source object has the same owner as this enemy's network object
                // is ignored, so an owner's effects do not land on its own enemy.
                if (effect.Object.Owner == _enemy.GetNetworkObject().Owner)
                    { return; }
            }



            // Falls back to a lookup from the root when Init has not run yet.
            if (_enemy == null)
                _enemy = transform.root.GetComponentInChildren<Enemy>();


            // Only the server changes the effect list; on a client the call ends here after the
            // ownership check.
            if (IsServerInitialized)
            {
                if (_tickCorutine == null)
                _tickCorutine = StartCoroutine(TickCorutine());

                // Find on a struct list returns a default EffectInfo when nothing matches, so a
                // null Main below means no effect of this type is held yet.
                var effectIfExist = EffectsList.Find(x => x.Main.Type == effect.Main.Type);

                if(effectIfExist.Main != null)
                {
                    Debug.Log("Register effect with add duration");
                    // A repeat of a held type restarts that effect instead of adding a second
                    // entry.
                    effectIfExist.Main.Restart();
                }
                else
                {
                    Debug.Log("Register effect new");

                    if (effect.Main is EffectDamagable damagableEffect)
                    {
                        damagableEffect.Init(_enemy);
                        
                        if (_enemy is Enemy)
                        {
                            // The end handler and the enable call are set up only for damaging
                            // effects on an Enemy instance.
                            effect.Main.OnEndEvent += (effectParam) => OnEffectEnd(effect);
                            Observer_OnEffectStateChange(effect.Main.Type, true);
                        }
                    }

                    EffectsList.Add(effect);
                }
            }
        }

        private void ReleaseAllEffectsOfType(EffectInfo effect)
        {
            Debug.LogWarning("ReleaseOnce: " + effect.ToString());

            // Walks backwards so RemoveAt does not shift entries that are still to be checked.
            for (int i = EffectsList.Count - 1; i >= 0; i--)
            {
                var currentEffect = EffectsList[i];
                if (currentEffect.Main != null && currentEffect.Main.Type == effect.Main.Type)
                {
                    currentEffect.Main.OnEndEvent -= (effectParam) => OnEffectEnd(currentEffect);
                    EffectsList.RemoveAt(i);
                }
            }
        }

        private void TickEffects()
        {
            // Backward walk for the same reason; entries whose Main is null are pruned here
            // instead of ticked.
            for (int i = EffectsList.Count - 1; i >= 0; i--)
            {
                var ef = EffectsList[i];
                if(ef.Main == null)
                {
                    EffectsList.RemoveAt(i);
                    continue;
                }
                ef.Main.Tick(_tickTime);
            }

        }

        [Server]
        void OnEffectEnd(EffectInfo effect)
        {
            ReleaseAllEffectsOfType(effect);
            // Tells observers to stop the type's visual once its entries are gone.
            Observer_OnEffectStateChange(effect.Main.Type, false);
        }

        /// <summary>
        /// With ExcludeServer and RunLocally, the call runs on observing clients and on the caller
        /// itself, apart from a server-only peer.
        /// </summary>
        [ObserversRpc(ExcludeServer = true, RunLocally = true)]
        private void Observer_OnEffectStateChange(EffectType effectType, bool isEnable)
        {
            // The owning client skips visuals.
            if (IsOwner)
                return;

            switch (effectType)
            {
                // Burning toggles the fire particles if one is assigned; Poisoning has no visual.
                case EffectType.Burning:

                    if (_particleFire == null)
                        return;

                    if (isEnable)
                        _particleFire.Play();
                    else
                        _particleFire.Stop();

                    break;

                case EffectType.Poisoning:

                    break;
            }
        }
    }
}
