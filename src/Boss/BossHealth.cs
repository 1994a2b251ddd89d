/*
 * Keeps boss health within 0 and a max of at least 1. TakeDamage and Heal change the current
 * value, while SetHealth replaces both values, and each path raises OnHealthChanged.
 */
using System;
using UnityEngine;

namespace EvroDor.Boss
{
    public sealed class BossHealth : MonoBehaviour
    {
        [SerializeField] private float _maxHealth = 100f;
        [SerializeField] private float _currentHealth = 100f;

        public float MaxHealth => _maxHealth;
        public float CurrentHealth => _currentHealth;

        public event Action<float, float> OnHealthChanged; // current, max
        public event Action OnDefeated;
        public event Action OnDamaged;

        private void Awake()
        {
            // Inspector values are corrected once here: max becomes at least 1 and current is
            // clamped into 0 to max.
            _maxHealth = Mathf.Max(1f, _maxHealth);
            _currentHealth = Mathf.Clamp(_currentHealth, 0f, _maxHealth);
        }

        private void OnEnable()
        {
            // Pushes the current values to any listener already subscribed when the component
            // turns on.
            NotifyChanged();
        }

        public void TakeDamage(float amount)
        {
            if (amount <= 0f) return;
            // Damage is ignored once health is at zero, so OnDefeated fires only once until Heal
            // or SetHealth raises health above zero.
            if (_currentHealth <= 0f) return;

            _currentHealth = Mathf.Clamp(_currentHealth - amount, 0f, _maxHealth);
            NotifyChanged();
            // Listeners see the change first, then the damage, then the defeat.
            OnDamaged?.Invoke();

            if (_currentHealth <= 0f)
            {
                OnDefeated?.Invoke();
            }
        }

        public void Heal(float amount)
        {
            if (amount <= 0f) return;

            _currentHealth = Mathf.Clamp(_currentHealth + amount, 0f, _maxHealth);
            NotifyChanged();
        }

        public void SetHealth(float current, float max)
        {
            _maxHealth = Mathf.Max(1f, max);
            _currentHealth = Mathf.Clamp(current, 0f, _maxHealth);
            NotifyChanged();
        }

        private void NotifyChanged()
        {
            OnHealthChanged?.Invoke(_currentHealth, _maxHealth);
        }
    }
}
