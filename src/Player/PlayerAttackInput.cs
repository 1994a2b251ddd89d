using UnityEngine;

namespace EvroDor.Player
{
    /// <summary>
    /// Plays the attack state on left click; PlayerAttackHitbox and BossAttackReceiver watch that
    /// state for their damage windows.
    /// </summary>
    public sealed class PlayerAttackInput : MonoBehaviour
    {
        [Header("References")]
        [Tooltip("If null, uses GetComponentInChildren.")]
        [SerializeField] private Animator _animator;

        [Header("Attack")]
        [Tooltip("Animator state name for the attack animation.")]
        [SerializeField] private string _attackState = "attack";
        [SerializeField] private float _cooldownSeconds = 0.5f;

        private float _lastAttackTime = -999f;

        /// <summary>
        /// 1 when ready, 0 right after an attack, rising linearly over the cooldown.
        /// </summary>
        public float CooldownFillAmount => _cooldownSeconds <= 0f ? 1f : Mathf.Clamp01((Time.time - _lastAttackTime) / _cooldownSeconds);

        private void Awake()
        {
            if (_animator == null)
            {
                _animator = GetComponentInChildren<Animator>();
            }
        }

        private void Update()
        {
            if (!Input.GetMouseButtonDown(0))
            {
                return;
            }

            // A click during the cooldown is dropped, not queued.
            if (Time.time - _lastAttackTime < _cooldownSeconds)
            {
                return;
            }

            _lastAttackTime = Time.time;
            if (_animator != null)
            {
                // Restarts from normalized time 0, as Boss1Controller plays its states.
                _animator.Play(_attackState, 0, 0f);
            }
        }
    }
}
