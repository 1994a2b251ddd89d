/*
 * Keeps a Slider in step with an assigned BossHealth through its OnHealthChanged event, and can
 * push the current values once on enable.
 */
using EvroDor.Boss;
using UnityEngine;
using UnityEngine.UI;

namespace EvroDor.UI
{
    public sealed class BossHealthHUD : MonoBehaviour
    {
        /// <summary>
        /// There is no lookup fallback, so the boss must be assigned before enable, or the HUD
        /// stays idle.
        /// </summary>
        [SerializeField] private BossHealth _bossHealth;
        [SerializeField] private Slider _healthSlider;

        [SerializeField] private bool _syncOnEnable = true;

        private void OnEnable()
        {
            if (_bossHealth != null)
            {
                _bossHealth.OnHealthChanged += HandleHealthChanged;
            }

            if (_syncOnEnable && _bossHealth != null)
            {
                HandleHealthChanged(_bossHealth.CurrentHealth, _bossHealth.MaxHealth);
            }
        }

        private void OnDisable()
        {
            if (_bossHealth != null)
            {
                _bossHealth.OnHealthChanged -= HandleHealthChanged;
            }
        }

        private void HandleHealthChanged(float current, float max)
        {
            if (_healthSlider == null)
            {
                return;
            }

            _healthSlider.minValue = 0f;
            // Max is set before value because Slider clamps value to its range. Raising max from
            // 100 to 200 with current 150 would otherwise clamp the value to 100.
            _healthSlider.maxValue = max;
            _healthSlider.value = current;
        }
    }
}
