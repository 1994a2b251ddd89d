/*
 * Lets the player damage the boss while standing inside this object's trigger volume. Trigger
 * enter and exit track whether the player is in range. Update then damages a BossHealth either on
 * a left click limited by a cooldown, or once per pass of the player's attack animation while its
 * normalized time is inside a set window.
 */
using UnityEngine;
using EvroDor.Player;

namespace EvroDor.Boss
{
    /// <summary>
    /// Applies boss damage when the player's attack animation is in an active window.
    /// Attach to the boss with a Collider2D used as a trigger volume.
    /// </summary>
    [RequireComponent(typeof(Collider2D))]
    public sealed class BossAttackReceiver : MonoBehaviour
    {
        /// <summary>
        /// Read only in animator mode; if it is null there, no damage is dealt.
        /// </summary>
        [SerializeField] private Animator _playerAnimator;
        [Tooltip("Animator state name for the player attack.")]
        [SerializeField] private string _playerAttackState = "attack";
        [Tooltip("Normalized time window when damage is valid (0-1).")]
        [SerializeField] private float _activeWindowStart = 0.1f;
        /// <summary>
        /// Both bounds are inclusive and compared with the fractional part of the normalized time.
        /// </summary>
        [SerializeField] private float _activeWindowEnd = 0.4f;
        [SerializeField] private float _damageAmount = 10f;
        [SerializeField] private BossHealth _bossHealth;
        [SerializeField] private string _playerTag = "Player";
        /// <summary>
        /// Minimum gap between click hits; 0.2 allows about five hits per second.
        /// </summary>
        [SerializeField] private float _inputDamageCooldown = 0.2f;
        [Header("Input Mode (optional)")]
        [Tooltip("If true, boss takes damage on left click while player is in range (no animator needed).")]
        [SerializeField] private bool _useInputClick;

        /// <summary>
        /// Gates all damage; set and cleared only by player trigger enter and exit.
        /// </summary>
        private bool _playerInRange;
        /// <summary>
        /// Keeps one pass of the attack animation from dealing damage more than once.
        /// </summary>
        private bool _hitThisAttack;
        /// <summary>
        /// Starts far in the past so the first click is never held back by the cooldown.
        /// </summary>
        private float _lastInputDamageTime = -999f;
        private Collider2D _collider;

        private void Reset()
        {
            // Reset and Awake both force the collider to be a trigger, so trigger callbacks fire
            // instead of collisions.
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
            if (_bossHealth == null)
            {
                // Searches this object and then its parents.
                _bossHealth = GetComponentInParent<BossHealth>();
            }
        }

        private void Update()
        {
            if (!_playerInRange || _bossHealth == null) return;

            if (_useInputClick)
            {
                // Click mode ignores the animator; the return below keeps the animator check from
                // adding a second hit in the same frame.
                if (WasAttackPressedThisFrame() && Time.time - _lastInputDamageTime >= _inputDamageCooldown)
                {
                    _lastInputDamageTime = Time.time;
                    _bossHealth.TakeDamage(_damageAmount);
                }
                return;
            }

            if (_playerAnimator == null) return;

            var state = _playerAnimator.GetCurrentAnimatorStateInfo(0);
            if (!state.IsName(_playerAttackState))
            {
                // Leaving the attack state re-arms the hit for the next attack.
                _hitThisAttack = false;
                return;
            }

            // Taking the fraction maps later loops back into 0 to 1: normalized time 1.25 gives
            // 0.25, inside the default 0.1 to 0.4 window.
            float normalized = state.normalizedTime % 1f;
            if (normalized >= _activeWindowStart && normalized <= _activeWindowEnd && !_hitThisAttack)
            {
                _bossHealth.TakeDamage(_damageAmount);
                _hitThisAttack = true;
            }
            else if (normalized < _activeWindowStart || normalized > _activeWindowEnd)
            {
                // Outside the window re-arms, so each loop of a looping clip hits once.
                _hitThisAttack = false;
            }
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (other == null) return;
            if (!IsPlayer(other)) return;
            _playerInRange = true;
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            if (other == null) return;
            if (!IsPlayer(other)) return;
            _playerInRange = false;
            // Also re-arms, so re-entering mid-attack can hit again.
            _hitThisAttack = false;
        }

        private bool IsPlayer(Collider2D other)
        {
            // The tag is tried first; otherwise any PlayerController2D on the collider or its
            // parents counts, so an empty tag relies on that alone.
            if (!string.IsNullOrEmpty(_playerTag) && other.CompareTag(_playerTag))
            {
                return true;
            }
            return other.GetComponentInParent<PlayerController2D>() != null;
        }

        private bool WasAttackPressedThisFrame()
        {
            return UnityEngine.Input.GetMouseButtonDown(0);
        }
    }
}
