/*
 * Moves a gravity-free trigger body along X at a fixed speed and removes it after a set lifetime
 * or when it touches ground. The spawner sets the direction and the owner right after
 * instantiation, and Start turns the direction into a velocity once. When it touches the player it
 * raises the hit event, knocks the player back, deals damage and destroys itself. Colliders on the
 * owner are ignored.
 */
using EvroDor.Player;
using UnityEngine;

namespace EvroDor.Boss
{
    /// <summary>
    /// Horizontal projectile used by the NPC boss. It always moves straight in X
    /// and damages the player on contact, then destroys itself after a short lifetime.
    /// This is intentionally NON-FOLLOWING: once launched, it travels in a straight line.
    /// Uses Rigidbody2D velocity for movement (not rb.position) so it doesn't jitter when spawned.
    /// </summary>
    [RequireComponent(typeof(Collider2D))]
    [RequireComponent(typeof(Rigidbody2D))]
    public sealed class NPCProjectile : MonoBehaviour
    {
        [SerializeField] private float _horizontalSpeed = 10f;
        [SerializeField] private float _lifetimeSeconds = 3f;
        [SerializeField] private string _playerTag = "Player";

        [Header("Damage")]
        [SerializeField] private float _damageAmount = 8f;

        [Header("Knockback")]
        [SerializeField] private float _knockbackForce = 35f;
        [SerializeField] private float _knockbackUp = 10f;

        private float _timeAlive;
        private float _dirX = 1f;
        private Rigidbody2D _rb;
        private Transform _owner;

        public void SetDirection(Vector2 direction)
        {
            float dx = direction.x;
            // Only the sign of x is kept, so (-3.2, 1) gives -1; an x within 0.01 of zero, as with
            // a target straight above, falls back to moving right.
            _dirX = Mathf.Abs(dx) > 0.01f ? Mathf.Sign(dx) : 1f;
        }

        public void SetOwner(Transform owner)
        {
            _owner = owner;
        }

        private void Awake()
        {
            Collider2D c = GetComponent<Collider2D>();
            if (c != null) c.isTrigger = true;

            _rb = GetComponent<Rigidbody2D>();
            if (_rb != null)
            {
                _rb.bodyType = RigidbodyType2D.Dynamic;
                // Zero gravity and frozen rotation keep the body on a level, unturning path.
                _rb.gravityScale = 0f;
                _rb.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
                _rb.freezeRotation = true;
            }
        }

        private void Start()
        {
            if (_rb != null)
                _rb.linearVelocity = new Vector2(_dirX * _horizontalSpeed, 0f);
        }

        private void Update()
        {
            _timeAlive += Time.deltaTime;
            if (_timeAlive >= _lifetimeSeconds)
                Destroy(gameObject);
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (other == null) return;
            // Ignore collision with the NPC or its children (e.g. projectile spawned at fire point)
            if (_owner != null && (other.transform == _owner || other.transform.IsChildOf(_owner)))
                return;
            if (!IsPlayer(other))
            {
                // Anything that is neither the player nor ground, whether by tag or by the Ground
                // layer, is passed through, and the projectile keeps flying.
                bool isGround = other.CompareTag("Ground") || other.gameObject.layer == LayerMask.NameToLayer("Ground");
                if (isGround) Destroy(gameObject);
                return;
            }
            PlayerHealth playerHealth = other.GetComponentInParent<PlayerHealth>();
            // An invincible player takes nothing and the projectile is not destroyed, so it keeps
            // travelling.
            if (playerHealth != null && playerHealth.IsInvincible) return;
            BossFightEvents.NotifyPlayerHit(other.bounds.center);
            ApplyKnockback(other);
            if (playerHealth != null) playerHealth.TakeDamage(_damageAmount);
            Destroy(gameObject);
        }

        private bool IsPlayer(Collider2D other)
        {
            if (!string.IsNullOrEmpty(_playerTag) && other.CompareTag(_playerTag)) return true;
            return other.GetComponentInParent<PlayerController2D>() != null;
        }

        private void ApplyKnockback(Collider2D other)
        {
            PlayerController2D player = other.GetComponentInParent<PlayerController2D>();
            if (player == null) return;
            Vector2 direction = other.transform.position - transform.position;
            direction.y = 0f;
            if (direction.sqrMagnitude < 0.001f)
                direction = Vector2.right;
            direction = direction.normalized;
            // With the defaults this gives an impulse of (±35, 10), always away from the
            // projectile horizontally.
            Vector2 impulse = direction * _knockbackForce + Vector2.up * _knockbackUp;
            player.ApplyKnockback(impulse);
        }
    }
}
