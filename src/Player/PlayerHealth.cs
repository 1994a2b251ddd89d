using System;
using UnityEngine;

namespace EvroDor.Player
{
    public sealed class PlayerHealth : MonoBehaviour
    {
        [SerializeField] private float _maxHealth = 100f;
        [SerializeField] private float _currentHealth = 100f;

        [Tooltip("Seconds of invincibility after a hit that leaves the player alive.")]
        [SerializeField] private float _invincibleSeconds = 1f;

        private float _invincibleUntil = -999f;

        public float MaxHealth => _maxHealth;
        public float CurrentHealth => _currentHealth;

        /// <summary>
        /// Damage sources check this before they hit, so knockback and feedbacks are skipped too.
        /// </summary>
        public bool IsInvincible => Time.time < _invincibleUntil;

        public event Action<float, float> OnHealthChanged; // current, max
        public event Action OnDied;

        /// <summary>
        /// Same clamping as BossHealth: max health is at least 1.
        /// </summary>
        private void Awake()
        {
            _maxHealth = Mathf.Max(1f, _maxHealth);
            _currentHealth = Mathf.Clamp(_currentHealth, 0f, _maxHealth);
        }

        public void TakeDamage(float amount)
        {
            if (amount <= 0f) return;
            // A dead player ignores further damage, so OnDied fires once.
            if (_currentHealth <= 0f) return;

            _currentHealth = Mathf.Clamp(_currentHealth - amount, 0f, _maxHealth);
            // Listeners get the new value before OnDied fires.
            OnHealthChanged?.Invoke(_currentHealth, _maxHealth);

            if (_currentHealth <= 0f)
            {
                OnDied?.Invoke();
                return;
            }

            _invincibleUntil = Time.time + _invincibleSeconds;
        }
    }
}
