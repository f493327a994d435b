/*
 * Keeps a networked character's health, death state, team and physics layer in step between server
 * and clients through FishNet. Owners call server RPCs for health setup, team, layer and respawn.
 * The server writes the SyncVars, then fires observer RPCs that raise OnEnemyDamageEvent or
 * OnEnemyDeathEvent on each machine. Damage enters only on the server through ApplyDamage, which
 * clamps health, scores kills and, on death, makes the owning client request a respawn. Init must
 * run before OnChangeCharacter can match a team.
 */
using System;
using FishNet;
using FishNet.Connection;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using Game.Loop;
using General;
using General.Interface;
using Online.Boot;
using Online.Player;
using UnityEngine;

namespace Game.Enemy
{
    public class Enemy : NetworkBehaviour, IEnemy, IDamageable
    {
        // SYNCS

        /// <summary>
        /// Max health of enemy [SERVER]
        /// </summary>
        [AllowMutableSyncType]
        [SerializeField]
        public SyncVar<int> _maxHealth = new SyncVar<int>();

        /// <summary>
        /// Current health of enemy [SERVER]
        /// </summary>
        [AllowMutableSyncType]
        [SerializeField]
        public SyncVar<int> CurrentHealth = new SyncVar<int>();

        /// <summary>
        /// Is dead enemy [SERVER]
        /// </summary>
        [AllowMutableSyncType]
        [SerializeField]
        public SyncVar<bool> IsDead = new SyncVar<bool>();

        // SERVER

        /// <summary>
        /// Team type of enemy [SERVER]
        /// </summary>
        [AllowMutableSyncType]
        [SerializeField]
        public SyncVar<TeamType> CharacterInfo = new SyncVar<TeamType>();

        /// <summary>
        /// Local copy set only in Init; while it stays None, OnChangeCharacter skips the overlap
        /// test entirely.
        /// </summary>
        private TeamType _teamType = TeamType.None;

        // CLIENT

        /// <summary>
        /// Layer of enemy
        /// </summary>
        [AllowMutableSyncType]
        [SerializeField]
        public SyncVar<int> _layer = new SyncVar<int>();

        /// <summary>
        /// Reused buffer for OverlapSphereNonAlloc; it holds at most 15 hits, so further colliders
        /// in range are not seen.
        /// </summary>
        private Collider[] _colliders = new Collider[15];

        /// <summary>
        /// The owner gets the first layer when its team is Blue and the second for any other team.
        /// </summary>
        private int _layerFirstTeam = 12;
        private int _layerSecondTeam = 13;

        /// <summary>
        /// When true, OnStartClient returns at once, so this object never takes part in the layer
        /// sync.
        /// </summary>
        [SerializeField]
        private bool _isTerpila = false;

        #region FISHNET

        /// <summary>
        /// Set by Init and unsubscribed in OnDestroy, so the handler stops calling back into a
        /// destroyed object.
        /// </summary>
        private IInputHandler _inputHandler;

        /// <summary>
        /// Carries a health value to listeners; Observer_OnHealthChange clamps it to 0..max first,
        /// while Observer_InitHealth passes the server's value as sent.
        /// </summary>
        public event Action<int> OnEnemyDamageEvent;
        public event Action<bool> OnEnemyDeathEvent;

        public event Action OnEnemyHealEvent;

        public override void OnStartServer()
        {
            MakeFullHealth();
        }

        public override void OnStartClient()
        {
            if (_isTerpila) return;

            // Non-owners apply the layer already synced; the owner picks one from its team and
            // routes it through the server so every peer gets it.
            if (!IsOwner)
            {
                ChangeLayer(_layer.Value);
            }
            else
            {
                // If InterfaceManager.Instance is null the comparison is false, so the owner falls
                // to _layerSecondTeam.
                bool isFirstTeam = InterfaceManager.Instance?.Character.Info.TeamType == General.TeamType.Blue;
                int layer = isFirstTeam ? _layerFirstTeam : _layerSecondTeam;

                Server_ChangeLayer(layer);
            }
        }
        
                [ServerRpc]
        private void Server_ChangeLayer(int layer)
        {
            // Storing the value in the SyncVar lets clients that join later read it in
            // OnStartClient; the RPC below updates clients already present.
            _layer.Value = layer;
            Observers_ChangeLayer(layer);
        }

        [ObserversRpc(ExcludeServer = false, RunLocally = true)]
        private void Observers_ChangeLayer(int layer)
        {
            ChangeLayer(layer);

            // On the owner, all child objects end on layer 3 while only the root is put back on
            // the team layer.
            if (base.IsOwner)
            {
                ChangeLayer(3);
                gameObject.layer = layer;
            }
        }

        private void ChangeLayer(int layer)
        {
            // GetComponentsInChildren includes this object's own Transform, so the loop also
            // covers the root.
            Transform[] trans = GetComponentsInChildren<Transform>();
            gameObject.layer = layer;

            foreach (Transform t in trans)
            {
                t.gameObject.layer = layer;
            }
        }

        #endregion

        /// <summary>
        /// Sends team and max health to the server, reading max health from the current hero
        /// config, then subscribes to the input handler's character-change query.
        /// </summary>
        public void Init(Interface_ChoseCharacter.CharacterInfo characterInfo, IInputHandler inputHandler)
        {
            _teamType = characterInfo.TeamType;
            int maxHealth = InterfaceManager.Instance.Character.Hero.CurrentHeroConfig.MaxHealth;

            ChangeTeam(_teamType);

            Server_InitHealth(maxHealth);


            _inputHandler = inputHandler;
            _inputHandler.OnChangeCharacterFunc += OnChangeCharacter;
        }

        private void OnDestroy()
        {
            if (_inputHandler != null)
            {
                _inputHandler.OnChangeCharacterFunc -= OnChangeCharacter;
            }
        }

        /// <summary>
        /// With no team it returns the inverse of isMoveOrShoot; otherwise it returns true only
        /// when a TriggerPlaceBase of the same team lies within 1 unit, checking every layer and
        /// including triggers.
        /// </summary>
        private bool OnChangeCharacter(bool isMoveOrShoot)
        {

            Debug.Log("OnChangeCharacter: " + _teamType.ToString());
            if (_teamType == TeamType.None)
            {
                return !isMoveOrShoot;
            }

            var position = gameObject.transform.position;
            float radius = 1f;

            int count = Physics.OverlapSphereNonAlloc(position, radius, _colliders, -1, QueryTriggerInteraction.Collide);

            for (int i = 0; i < count; i++)
            {
                if (_colliders[i] != null)
                {
                    if (_colliders[i].TryGetComponent(out TriggerPlaceBase triggerPlaceBase))
                    {
                        if (triggerPlaceBase.TeamType == _teamType)
                        {
                            // The buffer is cleared before each return so no collider references
                            // from this query linger.
                            Array.Clear(_colliders, 0, _colliders.Length);

                            InterfaceManager.Instance.ScopeOverlay.DisableScopeOverlay();

                            return true;
                        }
                    }
                }
            }

            Array.Clear(_colliders, 0, _colliders.Length);

            return false;
        }

        [ServerRpc]
        private void Server_InitHealth(int maxHealth)
        {
            _maxHealth.Value = maxHealth;
            // Adds rather than sets: current 0 with maxHealth 100 gives 100, and current 40 also
            // gives 100 because the sum is clamped.
            CurrentHealth.Value = Mathf.Clamp(CurrentHealth.Value + maxHealth, 0, maxHealth);
            Debug.Log("[Server]Server_InitHealth: " + CurrentHealth.Value.ToString());
            Observer_InitHealth(CurrentHealth.Value, maxHealth);
        }


        [ObserversRpc(ExcludeServer = true, RunLocally = true)]
        private void Observer_InitHealth(int health, int maxHealth)
        {
            OnEnemyDamageEvent?.Invoke(health);
            Debug.Log("[Observer]CurrentHealth: " + CurrentHealth.Value.ToString());
        }

        public void MakeFullHealth()
        {
            Server_ChangeHealth(_maxHealth.Value, _maxHealth.Value);
        }

        /// <summary>
        /// Writes the SyncVar directly; observers get the unclamped sum, so 90 + 30 with max 100
        /// sends 120, which Observer_OnHealthChange clamps back to 100.
        /// </summary>
        public void AddHealth(int health)
        {
            Debug.Log("[Server]AddHealth: " + health.ToString() + " MaxHealth: " + _maxHealth.Value.ToString());
            int newHealth = CurrentHealth.Value + health;
            CurrentHealth.Value = Mathf.Clamp(newHealth, 0, _maxHealth.Value);

            Observer_OnHealthChange(newHealth);
        }

        [ServerRpc]
        private void Server_ChangeHealth(int health, int maxHealth)
        {
            // MakeFullHealth passes max for both arguments, so from 30 of 100 the sum 130 clamps
            // to a full 100.
            CurrentHealth.Value = Mathf.Clamp(CurrentHealth.Value + health, 0, maxHealth);
            Observer_OnHealthChange(CurrentHealth.Value);
        }


        [ObserversRpc(ExcludeServer = true, RunLocally = true)]
        private void Observer_OnHealthChange(int health)
        {
            // Clamped against the locally synced max because callers can send raw sums or negative
            // values.
            int clampedHealth = Mathf.Clamp(health, 0, _maxHealth.Value);
            OnEnemyDamageEvent?.Invoke(clampedHealth);
        }

        [Client]
        [ServerRpc]
        private void TEST_APPLAYDAMAGE(DamageData damageData)
        {
            ApplyDamage(damageData);

        }

        [Server]
        public void ApplyDamage(DamageData damageData)
        {
            var hasShooter = damageData.EnemyObject != null;
            var victimNetworkObject = gameObject.transform.root.GetComponent<NetworkObject>();

            if (hasShooter)
            {
                // Self-damage is dropped unless NeedApplayShooter is set; the check compares
                // owning connections, not objects.
                if (damageData.NeedApplayShooter == false)
                {
                    if (damageData.EnemyObject.Owner == victimNetworkObject.Owner)
                    {
                        Debug.Log("Can't apply damage to self");
                        return;
                    }
                }
            }

            // newHealth stays unclamped so overkill still counts: 20 health minus 50 damage gives
            // -30, a death, while the SyncVar stores 0.
            int newHealth = CurrentHealth.Value - damageData.Damage;

            CurrentHealth.Value = Mathf.Clamp(newHealth, 0, _maxHealth.Value);

            // The IsDead check stops a second kill, and a second score, from hits on an already
            // dead target.
            if (newHealth <= 0 && !IsDead.Value)
            {
                // Score goes to the shooter's connection only when it differs from the victim's
                // owner.
                if (hasShooter && victimNetworkObject.Owner != damageData.EnemyObject.Owner)
                {
                    GameDataManager.Instance.AddScore(damageData.EnemyObject.Owner);
                }

                IsDead.Value = true;
                OnEnemyDeathEvent?.Invoke(true);
                // The shooter object is passed on so the victim's owner can hand it to the respawn
                // request.
                Observer_OnDeathChange(true, damageData.EnemyObject);
            }
            else
            {
                Observer_OnHealthChange(newHealth);
            }
        }

        [ObserversRpc(ExcludeServer = true, RunLocally = true)]
        private void Observer_OnDeathChange(bool isDead, NetworkObject enemyObject)
        {
            IsDead.Value = isDead;
            OnEnemyDeathEvent?.Invoke(isDead);

            // Only the owning client asks for a respawn, after the delay from GeneralFunc's
            // constants.
            if (IsOwner && isDead)
            {
                InterfaceManager interfaceManager = InterfaceManager.Instance;
                if (interfaceManager != null)
                {
                    GamePlayerData playerData = interfaceManager.Character.GeneratePlayerData();
                    PlayerSpawnerOnline.Instance.RequestPlayerSpawn(GetTeam(), playerData, true, GeneralFunc.Instance.Const.TimeDelaySpawnPlayer, enemyObject);
                }
                else
                {
                    Debug.LogError("InterfaceManager.Instance is null");
                }
            }
        }

        public void Respawn()
        {
            Server_Respawn();
        }

        [ServerRpc]
        private void Server_Respawn()
        {
            // Reviving works only from the dead state; calls while alive change nothing.
            if (!IsDead.Value) return;

            IsDead.Value = false;
            CurrentHealth.Value = _maxHealth.Value;
            Observer_OnHealthChange(CurrentHealth.Value);
            OnEnemyDeathEvent?.Invoke(false);
            Observer_OnDeathChange(false, null);
        }

        public int GetCurrentHealth()
        {
            return CurrentHealth.Value;
        }



        public int GetMaxHealth()
        {
            return _maxHealth.Value;
        }

        public TeamType GetTeam()
        {
            // The team is held in the CharacterInfo SyncVar, which Server_ChangeTeam writes.
            return CharacterInfo.Value;
        }

        private void ChangeTeam(TeamType teamType)
        {
            Server_ChangeTeam(teamType);
        }

        [ServerRpc]
        private void Server_ChangeTeam(TeamType teamType)
        {
            CharacterInfo.Value = teamType;
            Observers_ChangeTeam(teamType);
        }

        [ObserversRpc(ExcludeServer = true, RunLocally = true)]
        private void Observers_ChangeTeam(TeamType newTeam)
        {
        }

        public int GetInstance()
        {
            return GetInstanceID();
        }

        public NetworkObject GetNetworkObject()
        {
            // Looks up NetworkObject on this GameObject, whereas ApplyDamage reads it from the
            // root transform.
            return gameObject.GetComponent<NetworkObject>();
        }
    }
}
