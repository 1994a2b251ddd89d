/*
 * Damages and knocks back the player when the player's collider enters or stays inside this
 * trigger, as long as the component is enabled. Each touch is gated by a per-hitbox cooldown and
 * by the player's invincibility. A hit raises an event, pushes the player away horizontally with
 * an upward lift, and deducts health, and it can optionally deactivate the hitbox object
 * afterwards.
 */
using UnityEngine;
using EvroDor.Player;

namespace EvroDor.Boss
{
    /// <summary>
    /// Damages the player on trigger while active. Intended for attack hitboxes.
    /// </summary>
    [RequireComponent(typeof(Collider2D))]
    public sealed class BossDamageTrigger : MonoBehaviour
    {
        [SerializeField] private string _playerTag = "Player";
        /// <summary>
        /// Stay messages keep arriving while the player overlaps, so this cooldown sets the hit
        /// rate: 0.25 s allows up to four hits per second.
        /// </summary>
        [SerializeField] private float _hitCooldownSeconds = 0.25f;
        [Header("Knockback")]
        [SerializeField] private float _knockbackForce = 40f;
        [SerializeField] private float _knockbackUp = 15f;
        [Header("Damage")]
        [SerializeField] private float _damageAmount = 10f;
        /// <summary>
        /// Deactivates the whole GameObject, not just this component, after a hit.
        /// </summary>
        [SerializeField] private bool _disableOnHit;

        private float _lastHitTime = -999f;
        private Collider2D _collider;

        private void Reset()
        {
            _collider = GetComponent<Collider2D>();
            if (_collider != null)
            {
                _collider.isTrigger = true;
            }
        }

        private void Awake()
        {
            if (_collider == null)
            {
                _collider = GetComponent<Collider2D>();
            }
            if (_collider != null)
            {
                _collider.isTrigger = true;
            }
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            TryHit(other);
        }

        private void OnTriggerStay2D(Collider2D other)
        {
            TryHit(other);
        }

        private bool IsPlayer(Collider2D other)
        {
            if (!string.IsNullOrEmpty(_playerTag) && other.CompareTag(_playerTag))
            {
                return true;
            }
            return other.GetComponentInParent<PlayerController2D>() != null;
        }

        private void TryHit(Collider2D other)
        {
            // Unity sends trigger messages to disabled behaviours too; a disabled hitbox hurts
            // nobody.
            if (!enabled || other == null) return;
            if (!IsPlayer(other)) return;
            if (Time.time - _lastHitTime < _hitCooldownSeconds)
            {
                return;
            }
            var health = other.GetComponentInParent<PlayerHealth>();
            // Returns before the cooldown is stamped, so a player who stays inside is hit as soon
            // as invincibility ends.
            if (health != null && health.IsInvincible) return;

            _lastHitTime = Time.time;
            // Event, knockback, then damage, in that order.
            BossFightEvents.NotifyPlayerHit(other.bounds.center);
            ApplyKnockback(other);
            ApplyDamage(other);

            if (_disableOnHit)
            {
                gameObject.SetActive(false);
            }
        }

        private void ApplyKnockback(Collider2D other)
        {
            var player = other.GetComponentInParent<PlayerController2D>();
            if (player == null) return;

            // Only the horizontal offset from hitbox to player is kept; the lift comes from
            // _knockbackUp.
            Vector2 dir = other.transform.position - transform.position;
            dir.y = 0f;
            // When the two are nearly level (horizontal gap under about 0.03 units) the push
            // defaults to the right.
            if (dir.sqrMagnitude < 0.001f)
            {
                dir = Vector2.right;
            }
            dir = dir.normalized;

            // With the defaults and the player to the left, the force is (-40, 15).
            Vector2 force = dir * _knockbackForce + Vector2.up * _knockbackUp;
            player.ApplyKnockback(force);
        }

        private void ApplyDamage(Collider2D other)
        {
            var health = other.GetComponentInParent<PlayerHealth>();
            if (health == null) return;
            health.TakeDamage(_damageAmount);
        }
    }
}
