/*
 * Falling hazard that moves straight down in world space until it hits the player or its lifetime
 * runs out. On touching the player it raises the player-hit event, pushes the player sideways and
 * upward, deals damage and then destroys itself.
 */
using EvroDor.Player;
using UnityEngine;

namespace EvroDor.Boss
{
    [RequireComponent(typeof(Collider2D))]
    public sealed class BossProjectile : MonoBehaviour
    {
        [SerializeField] private float _fallSpeed = 8f;
        [SerializeField] private float _lifetimeSeconds = 6f;
        [SerializeField] private string _playerTag = "Player";

        [Header("Knockback")]
        [SerializeField] private float _knockbackForce = 35f;
        [SerializeField] private float _knockbackUp = 10f;

        [Header("Damage")]
        [SerializeField] private float _damageAmount = 8f;

        private float _timeAlive;
        private Collider2D _collider;

        private void Awake()
        {
            _collider = GetComponent<Collider2D>();
            if (_collider != null)
            {
                // Forced into a trigger so that contact arrives through OnTriggerEnter2D rather
                // than as a physical collision.
                _collider.isTrigger = true;
            }
        }

        private void Update()
        {
            transform.position += Vector3.down * (_fallSpeed * Time.deltaTime);
            _timeAlive += Time.deltaTime;
            // With the default values it falls 8 units per second for 6 seconds, about 48 units,
            // before it is removed.
            if (_timeAlive >= _lifetimeSeconds)
            {
                Destroy(gameObject);
            }
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (other == null) return;
            if (!IsPlayer(other)) return;

            var playerHealth = other.GetComponentInParent<PlayerHealth>();
            // An invincible player gets no event, no knockback and no damage. The projectile is
            // not destroyed in that case and keeps falling.
            if (playerHealth != null && playerHealth.IsInvincible) return;

            BossFightEvents.NotifyPlayerHit(other.bounds.center);

            ApplyKnockback(other);
            ApplyDamage(other);
            Destroy(gameObject);
        }

        private bool IsPlayer(Collider2D other)
        {
            // The tag is checked first. An empty tag skips straight to looking for a
            // PlayerController2D on the collider or its parents.
            if (!string.IsNullOrEmpty(_playerTag) && other.CompareTag(_playerTag)) return true;
            return other.GetComponentInParent<PlayerController2D>() != null;
        }

        private void ApplyKnockback(Collider2D other)
        {
            var controller = other.GetComponentInParent<PlayerController2D>();
            if (controller == null) return;

            Vector2 toPlayer = other.transform.position - transform.position;
            toPlayer.y = 0f;
            // Only the horizontal offset is kept. When the player is almost exactly above or
            // below, the push defaults to the right.
            if (toPlayer.sqrMagnitude < 0.001f)
                toPlayer = Vector2.right;
            toPlayer.Normalize();

            // Example: with the defaults, a player to the right of the projectile gets an impulse
            // of (35, 10).
            Vector2 impulse = toPlayer * _knockbackForce + Vector2.up * _knockbackUp;
            controller.ApplyKnockback(impulse);
        }

        private void ApplyDamage(Collider2D other)
        {
            var playerHealth = other.GetComponentInParent<PlayerHealth>();
            if (playerHealth == null) return;
            playerHealth.TakeDamage(_damageAmount);
        }
    }
}
