/*
 * Turns a trigger collider into a melee damage zone that is live only during part of the attack
 * animation. Update reads the Animator's first layer each frame and enables the collider only
 * while the attack state's normalized time falls inside the window. Trigger enter and stay both go
 * through TryHit, which checks that the other collider is the player, that the cooldown has passed
 * and that the player is not invincible. It then raises the hit event, pushes the player back and
 * applies damage.
 */
using EvroDor.Player;
using UnityEngine;

namespace EvroDor.Boss
{
    /// <summary>
    /// Damage zone for the NPC. Put on a child with a BoxCollider2D (trigger, same size as NPC or slightly larger).
    /// The zone turns on only during the attack animation, in the frames where the NPC reaches the player = real player loses X health.
    /// </summary>
    [RequireComponent(typeof(Collider2D))]
    public sealed class NPCMeleeHitbox : MonoBehaviour
    {
        [Tooltip("Animator state name for the attack animation.")]
        [SerializeField] private string _attackState = "attack";
        [Tooltip("Normalized time window when hitbox is active (0-1).")]
        [SerializeField] private float _activeWindowStart = 0.1f;
        [SerializeField] private float _activeWindowEnd = 0.4f;
        [SerializeField] private string _playerTag = "Player";
        [Header("Damage")]
        [SerializeField] private float _damageAmount = 10f;
        [Header("Knockback")]
        [SerializeField] private float _knockbackForce = 40f;
        [SerializeField] private float _knockbackUp = 15f;
        /// <summary>
        /// Enter and stay share this cooldown, so a player standing inside the zone is hit at most
        /// once per this many seconds.
        /// </summary>
        [SerializeField] private float _hitCooldownSeconds = 0.5f;

        [SerializeField] private Animator _animator;
        private Collider2D _collider;
        /// <summary>
        /// Starts far in the past so the first contact always passes the cooldown check.
        /// </summary>
        private float _lastHitTime = -999f;

        private void Reset()
        {
            Collider2D c = GetComponent<Collider2D>();
            if (c != null) c.isTrigger = true;
        }

        private void Awake()
        {
            _collider = GetComponent<Collider2D>();
            if (_collider != null) _collider.isTrigger = true;
            // GetComponentInParent also searches this object, so an Animator on the hitbox itself
            // or on any ancestor is found.
            if (_animator == null) _animator = GetComponentInParent<Animator>();
        }

        private void Update()
        {
            if (_animator == null || _collider == null) return;
            AnimatorStateInfo info = _animator.GetCurrentAnimatorStateInfo(0);
            if (!info.IsName(_attackState))
            {
                // Outside the attack state the zone is switched off, so touching the player deals
                // nothing.
                if (_collider.enabled) _collider.enabled = false;
                return;
            }
            // Looping clips keep counting past 1, and the remainder maps each loop back into 0-1;
            // for example 2.25 becomes 0.25, which is inside the default 0.1-0.4 window.
            float normalizedTime = info.normalizedTime % 1f;
            bool inWindow = normalizedTime >= _activeWindowStart && normalizedTime <= _activeWindowEnd;
            if (_collider.enabled != inWindow) _collider.enabled = inWindow;
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            TryHit(other);
        }

        private void OnTriggerStay2D(Collider2D other)
        {
            // Stay fires every physics step while the colliders overlap, and the cooldown in
            // TryHit limits this to one hit every half second by default.
            TryHit(other);
        }

        private bool IsPlayer(Collider2D other)
        {
            if (other == null) return false;
            if (!string.IsNullOrEmpty(_playerTag) && other.CompareTag(_playerTag)) return true;
            return other.GetComponentInParent<PlayerController2D>() != null;
        }

        private void TryHit(Collider2D other)
        {
            if (other == null) return;
            if (!IsPlayer(other)) return;
            if (Time.time - _lastHitTime < _hitCooldownSeconds) return;
            PlayerHealth playerHealth = other.GetComponentInParent<PlayerHealth>();
            // Returning before the timestamp is written means an invincible player does not start
            // the cooldown.
            if (playerHealth != null && playerHealth.IsInvincible) return;
            _lastHitTime = Time.time;
            BossFightEvents.NotifyPlayerHit(other.bounds.center);
            ApplyKnockback(other);
            if (playerHealth != null) playerHealth.TakeDamage(_damageAmount);
        }

        private void ApplyKnockback(Collider2D other)
        {
            PlayerController2D player = other.GetComponentInParent<PlayerController2D>();
            if (player == null) return;
            Vector2 direction = other.transform.position - transform.position;
            direction.y = 0f;
            // If the two positions share almost the same x (squared length below 0.001, about 0.03
            // units), the push defaults to the right instead of normalizing a zero vector.
            if (direction.sqrMagnitude < 0.001f) direction = Vector2.right;
            direction = direction.normalized;
            // With the defaults and the player to the left, this gives an impulse of (-40, 15).
            Vector2 impulse = direction * _knockbackForce + Vector2.up * _knockbackUp;
            player.ApplyKnockback(impulse);
        }
    }
}
