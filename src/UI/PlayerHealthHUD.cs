/*
 * Shows an assigned PlayerHealth on a Slider by handling its OnHealthChanged event. When syncing
 * is on, it also pushes current and max health once on enable.
 */
using EvroDor.Player;
using UnityEngine;
using UnityEngine.UI;

namespace EvroDor.UI
{
    public sealed class PlayerHealthHUD : MonoBehaviour
    {
        [SerializeField] private PlayerHealth _playerHealth;
        [SerializeField] private Slider _healthSlider;

        [SerializeField] private bool _syncOnEnable = true;

        /// <summary>
        /// Subscription happens before the initial push. Both are skipped without an assigned
        /// PlayerHealth, since no lookup is done.
        /// </summary>
        private void OnEnable()
        {
            if (_playerHealth != null)
            {
                _playerHealth.OnHealthChanged += HandleHealthChanged;
            }

            if (_syncOnEnable && _playerHealth != null)
            {
                HandleHealthChanged(_playerHealth.CurrentHealth, _playerHealth.MaxHealth);
            }
        }

        private void OnDisable()
        {
            if (_playerHealth != null)
            {
                _playerHealth.OnHealthChanged -= HandleHealthChanged;
            }
        }

        private void HandleHealthChanged(float current, float max)
        {
            if (_healthSlider == null)
            {
                return;
            }

            // The range is rewritten on every event, so a changed max health also rescales the
            // bar.
            _healthSlider.minValue = 0f;
            _healthSlider.maxValue = max;
            _healthSlider.value = current;
        }
    }
}
