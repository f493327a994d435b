/*
 * Base class for pooled Rigidbody projectiles. A weapon calls Initialize with direction, catch-up
 * time, team, damage and hit effects, after which Update moves the object each frame along either
 * a straight line or a ballistic arc. OnCollisionEnter decides whether the thing hit is a hostile
 * IEnemy, routes the hit through virtual hooks that subclasses override, and calls Dispose
 * according to _disposeType. Dispose runs once per activation, guarded by _isContact, which
 * OnEnable resets; it spawns the client hit effect and returns the object to ObjectPool. Colliders
 * ignored during a flight are tracked so that OnDisable can restore them.
 */
#region Preamble

using Game.Enemy;
using FishNet;
using FishNet.Managing.Timing;
using FishNet.Object;
using General;
using UnityEngine;
using UnityEngine.Animations;

using System.Collections.Generic;
using UnityEngine.Serialization;

#endregion

namespace Game.Weapons.Projectile
{
    [SelectionBase]
    [RequireComponent(typeof(Rigidbody))]
    public abstract class Projectile : MonoBehaviour
    {
        /// <summary>
        /// Only the OnTargetCollision and OnAnyCollision values trigger Dispose from
        /// OnCollisionEnter.
        /// </summary>
        [SerializeField] private ProjectileDisposeType _disposeType;
        [SerializeField] private float _moveRate = 10f;
        [SerializeField] protected Rigidbody _rigidbody;

        [Header("Дуговая траектория")]
        [SerializeField] protected bool _useArcTrajectory;
        [SerializeField] protected float _gravity = 9.81f;
        [SerializeField] protected float _arcHeight = 2f;

        private Vector3 _direction;
        /// <summary>
        /// Seconds of network delay that MoveLinear still has to catch up; it drains to zero over
        /// the first frames.
        /// </summary>
        private float _passedTime = 0.0f;

        protected int _damage;
        protected TeamType _teamType;
        private bool _isContact;
        private ParticleSystem _particleOnDestroy;
        private EffectType _effectToApply;

        protected IEnemy _enemy;
        private Collider _ignoreCollider;
        private List<Collider> _ignoredColliders = new List<Collider>();

        private Vector3 _initialPosition;
        private Vector3 _initialVelocity;
        private float _flightTime = 0f;

        public void Initialize(Vector3 direction, float passedTime, TeamType teamType, int damage,
            ParticleSystem particle, EffectType effectToApply, IEnemy enemy, Collider ignoreCollider = null)
        {
            // Blue team projectiles go on layer 12 and all others on 13; ProjectileWeapon excludes
            // the same layer from its aim raycast.
            var enemyLayer = teamType == TeamType.Blue ? 12 : 13;
            _direction = direction;
            _passedTime = passedTime;
            _teamType = teamType;
            _damage = damage;
            _particleOnDestroy = particle;
            _effectToApply = effectToApply;
            _enemy = enemy;
            gameObject.layer = enemyLayer;
            _ignoreCollider = ignoreCollider;
            // Stops the projectile colliding with the shooter's collider; the pair is restored in
            // OnDisable.
            AddIgnoredCollider(_ignoreCollider);
            // Called before the arc check below, so a subclass can switch _useArcTrajectory on
            // here and still get its launch state recorded.
            OnInitialize();

            if (_useArcTrajectory)
            {
                _initialPosition = transform.position;
                // The arc starts at the spawn position with velocity direction * _moveRate;
                // passedTime is not applied on this path.
                _initialVelocity = _direction * _moveRate;
                _flightTime = 0f;
            }
        }
        
        protected virtual void OnInitialize(){}

        private void OnEnable()
        {
            // Resets the dispose guard each time the object is enabled again.
            _isContact = false;
        }

        private void OnDisable()
        {
            ClearAllIgnoredCollisions();
        }

        private void ClearAllIgnoredCollisions()
        {
            // The own collider is read from the Rigidbody's object, matching the one used in
            // AddIgnoredCollider.
            Collider ownCollider = _rigidbody.GetComponent<Collider>();
            if (ownCollider != null)
            {
                foreach (Collider collider in _ignoredColliders)
                {
                    if (collider != null)
                    {
                        Physics.IgnoreCollision(collider, ownCollider, false);
                    }
                }
            }

            // Emptied so ignores from one flight don't carry into the next pooled use.
            _ignoredColliders.Clear();
        }

        private void Update()
        {
            Move();
        }

        private void Move()
        {
            if (_useArcTrajectory)
            {
                MoveWithArc();
            }
            else
            {
                MoveLinear();
            }
        }

        private void MoveLinear()
        {
            var deltaTime = Time.deltaTime;
            float passedDeltaTime = 0.0f;

            // Catch-up adds 8% of the remaining delay per frame, and the whole remainder once it
            // drops to half a frame or less. For example, 0.15 s left at dt 0.016 adds 0.012 s
            // this frame and leaves 0.138 s.
            if (_passedTime > 0.0f)
            {
                float currejtPassedTime = _passedTime * 0.08f;
                _passedTime -= currejtPassedTime;

                if (_passedTime <= deltaTime / 2)
                {
                    currejtPassedTime += _passedTime;
                    _passedTime = 0.0f;
                }

                passedDeltaTime = currejtPassedTime;
            }
            
            // Distance per frame is _moveRate times the real frame time plus this frame's catch-up
            // share.
            transform.position += _direction *  (_moveRate * (deltaTime + passedDeltaTime));
        }

        /// <summary>
        /// Position is computed from total flight time rather than integrated step by step: x and z
        /// grow linearly with time, and y follows v.y*t - g*t²/2.
        /// </summary>
        private void MoveWithArc()
        {
            var deltaTime = Time.deltaTime;
            _flightTime += deltaTime;
    
            // Вычисляем горизонтальную позицию
            Vector3 horizontalOffset = _initialVelocity * _flightTime;
    
            // Вычисляем вертикальную позицию с учетом гравитации
            float verticalOffset = _initialVelocity.y * _flightTime - 0.5f * _gravity * _flightTime * _flightTime;
    
            // Комбинируем позиции
            Vector3 newPosition = _initialPosition + new Vector3(horizontalOffset.x, verticalOffset, horizontalOffset.z);
    
            // Обновляем направление и позицию
            _direction = (newPosition - transform.position).normalized;
    
            transform.position = newPosition;
        }

        private void OnCollisionEnter(Collision collision)
        {
            // Ignores further contacts once disposed, since one physics step can report several
            // collisions.
            if (_isContact)
                return;
            
            if (_ignoreCollider != null && collision.collider == _ignoreCollider)
            {
                return;
            }

            // Runs first so that an object on the same layer is added to the ignore list; the
            // current collision is still processed afterwards.
            OnBeforeCollision(collision);

            IEnemy iEnemy = collision.gameObject.GetComponent<IEnemy>();

            if (iEnemy != null && IsEnemy(iEnemy))
            {
                OnTargetCollision(collision, iEnemy);
                // After a dispose on a target hit, OnAnyCollision below still runs, and the second
                // Dispose call returns early on _isContact.
                if (_disposeType == ProjectileDisposeType.OnTargetCollision)
                    Dispose(collision);
            }
            else
            {
                OnOtherCollision(collision);
            }

            OnAnyCollision(collision);
            if (_disposeType == ProjectileDisposeType.OnAnyCollision)
                Dispose(collision);
        }

        protected void AddIgnoredCollider(Collider collider)
        {
            if (collider != null)
            {
                Collider ownCollider = _rigidbody.GetComponent<Collider>();

                Physics.IgnoreCollision(ownCollider, collider, true);
                _ignoredColliders.Add(collider);
            }
        }

        protected virtual bool IsEnemy(IEnemy enemy)
        {
            // Neutral targets always count as hostile; otherwise any team other than the
            // projectile's does.
            return enemy?.GetTeam() == TeamType.Neutral || enemy?.GetTeam() != _teamType;
        }

        protected virtual void Dispose(Collision collision = null)
        {   
            if(_isContact)
                return;

            _isContact = true;
            
            // Subclass work runs before _direction is cleared and before the object goes back to
            // the pool, while its position is still the impact point.
            OnDispose();

            _direction = Vector3.zero;

            if (InstanceFinder.IsClientStarted)
            {
                if (_particleOnDestroy != null)
                {
                    // Uses the first contact point and its normal; without a collision the effect
                    // spawns at the projectile with a zero normal.
                    var normal = collision != null ? collision.contacts[0].normal : Vector3.zero;
                    var point = collision != null ? collision.contacts[0].point : transform.position;

                    Quaternion rotation = Quaternion.LookRotation(normal);
                    ObjectPool.Instance.Get(_particleOnDestroy.gameObject, point, rotation);
                }
            }

            ObjectPool.Instance.Return(gameObject, this._rigidbody);
        }

        protected virtual void OnBeforeCollision(Collision collision)
        {
            // Objects on the projectile's own layer stop colliding with it for the rest of this
            // flight.
            if (collision.gameObject.layer == gameObject.layer)
            {
                if (InstanceFinder.IsServerStarted)
                {
                    Debug.Log("Add ignored collider | " + this.gameObject.name + "  " + collision.gameObject.name +
                              " | " + gameObject.layer.ToString() + " " + collision.gameObject.layer.ToString());
                }

                AddIgnoredCollider(collision.gameObject.GetComponent<Collider>());
            }
        }
        
        /// <summary>
        /// Builds a mask from the physics layer collision matrix, setting bit i when layerIndex
        /// collides with layer i. For example, if layer 12 ignores only layer 13, every bit except
        /// 13 is set.
        /// </summary>
        protected LayerMask GetCollidableLayersForLayer(int layerIndex)
        {
            LayerMask collidableLayers = 0;
    
            // Проходим по всем слоям (0-31 в Unity)
            for (int i = 0; i < 32; i++)
            {
                // Проверяем, может ли текущий слой (layerIndex) сталкиваться со слоем i
                if (!Physics.GetIgnoreLayerCollision(layerIndex, i))
                {
                    collidableLayers |= (1 << i);
                }
            }
    
            return collidableLayers;
        }

        /// <summary>
        /// These hooks are empty by default: OnTargetCollision gets only hostile IEnemy hits,
        /// OnOtherCollision gets everything else, and OnAnyCollision gets both.
        /// </summary>
        protected virtual void OnTargetCollision(Collision collision, IEnemy enemy)
        {
        }

        protected virtual void OnOtherCollision(Collision collision)
        {
        }

        protected virtual void OnAnyCollision(Collision collision)
        {
        }

        protected virtual void OnDispose()
        {
        }
    }
}
