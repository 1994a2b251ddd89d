/*
 * Forwards an assigned PlayerHealth's health changes to a MoreMountains MMProgressBar. It can
 * update the bar once on enable and unsubscribes on disable.
 */
using MoreMountains.Tools;
using EvroDor.Player;
using UnityEngine;

namespace EvroDor.UI
{
    public sealed class PlayerHealthMMProgressBar : MonoBehaviour
    {
        [SerializeField] private PlayerHealth _playerHealth;
        [SerializeField] private MMProgressBar _progressBar;

        [SerializeField] private bool _syncOnEnable = true;

        /// <summary>
        /// Without an assigned PlayerHealth nothing is subscribed or synced, and the bar keeps
        /// whatever it showed.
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
            if (_progressBar == null)
            {
                return;
            }

            // Passes 0 as the minimum and max health as the maximum, so current 25 of max 100
            // fills a quarter of the bar.
            _progressBar.UpdateBar(current, 0f, max);
        }
    }
}
