/*
 * Turns a trigger collider on only during a time window of the attack animation. Fixed damage goes
 * to the BossHealth found on or above any boss collider the trigger touches. Update reads layer
 * 0's current state each frame to enable or disable the collider. The trigger callback, which only
 * fires while the collider is enabled, applies the damage.
 */
using EvroDor.Boss;
using UnityEngine;

namespace EvroDor.Player
{
    [RequireComponent(typeof(Collider2D))]
    public sealed class PlayerAttackHitbox : MonoBehaviour
    {
        [Tooltip("Animator state name for the attack animation.")]
        [SerializeField] private string _attackState = "attack";

        [Tooltip("Normalized time window when hitbox is active (0-1).")]
        [SerializeField] private float _activeWindowStart = 0.1f;
        [SerializeField] private float _activeWindowEnd = 0.4f;

        [SerializeField] private float _damageAmount = 10f;
        [SerializeField] private string _bossTag = "Boss";
        [SerializeField] private Animator _animator;

        private Collider2D _collider;

        /// <summary>
        /// Reset runs in the editor when the component is added or reset, so the collider becomes a
        /// trigger at authoring time. Awake repeats this at runtime because _collider is not
        /// serialized.
        /// </summary>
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

            if (_animator == null)
            {
                _animator = GetComponentInParent<Animator>();
            }
        }

        private void Update()
        {
            if (_animator == null || _collider == null)
            {
                return;
            }

            var stateInfo = _animator.GetCurrentAnimatorStateInfo(0);
            if (!stateInfo.IsName(_attackState))
            {
                if (_collider.enabled)
                {
                    _collider.enabled = false;
                }
                return;
            }

            // The modulo keeps only the fraction within a loop: normalizedTime 1.25 becomes 0.25,
            // which lies inside the default 0.1–0.4 window, so the hitbox is active again on the
            // second loop.
            var normalized = stateInfo.normalizedTime % 1f;
            var shouldBeActive = normalized >= _activeWindowStart && normalized <= _activeWindowEnd;

            if (_collider.enabled != shouldBeActive)
            {
                _collider.enabled = shouldBeActive;
            }
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (other == null)
            {
                return;
            }

            if (!IsBoss(other))
            {
                return;
            }

            var bossHealth = other.GetComponentInParent<BossHealth>();
            if (bossHealth == null)
            {
                return;
            }

            bossHealth.TakeDamage(_damageAmount);
        }

        /// <summary>
        /// A tag match alone passes this check, but damage still needs a BossHealth on the collider
        /// or a parent. An empty tag skips straight to the component lookup.
        /// </summary>
        private bool IsBoss(Collider2D other)
        {
            if (!string.IsNullOrEmpty(_bossTag) && other.CompareTag(_bossTag))
            {
                return true;
            }

            return other.GetComponentInParent<BossHealth>() != null;
        }
    }
}
