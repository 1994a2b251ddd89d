/*
 * Shows GameManager's reality, fatigue and progress on three optional widgets. Each widget is
 * updated by its own static GameManager event and, if syncing is on, once on enable from the
 * instance's current values. An unassigned widget makes its handler return without effect.
 */
using EvroDor.Core;
using UnityEngine;
using UnityEngine.UI;

namespace EvroDor.UI
{
    public sealed class RealityHUD : MonoBehaviour
    {
        [Header("Reality Icon (optional)")]
        [SerializeField] private Image _realityIcon;
        [SerializeField] private Sprite _realSprite;
        [SerializeField] private Sprite _fantasySprite;

        [Header("Fatigue (optional)")]
        [SerializeField] private Slider _fatigueSlider;

        [Header("Progress (optional)")]
        [SerializeField] private Text _progressText;

        [Header("Behavior")]
        [SerializeField] private bool _syncOnEnable = true;

        private void OnEnable()
        {
            // These subscriptions are static, so they work even before a GameManager instance
            // exists. The matching removals in OnDisable stop callbacks into a disabled HUD.
            GameManager.OnRealityChange += HandleRealityChanged;
            GameManager.OnFatigueChanged += HandleFatigueChanged;
            GameManager.OnProgressLevelChanged += HandleProgressChanged;

            if (_syncOnEnable && GameManager.Instance != null)
            {
                HandleRealityChanged(GameManager.Instance.CurrentState);
                HandleFatigueChanged(GameManager.Instance.RealityFatigue);
                HandleProgressChanged(GameManager.Instance.ProgressLevel);
            }
        }

        private void OnDisable()
        {
            GameManager.OnRealityChange -= HandleRealityChanged;
            GameManager.OnFatigueChanged -= HandleFatigueChanged;
            GameManager.OnProgressLevelChanged -= HandleProgressChanged;
        }

        private void HandleRealityChanged(RealityState state)
        {
            if (_realityIcon == null)
            {
                return;
            }

            // Any state other than Real shows the fantasy sprite, and an unassigned sprite clears
            // the icon.
            _realityIcon.sprite = state == RealityState.Real ? _realSprite : _fantasySprite;
        }

        private void HandleFatigueChanged(float fatigue01)
        {
            if (_fatigueSlider == null)
            {
                return;
            }

            // The range is fixed to 0–1 and the value is clamped, so a fatigue of 1.3 shows a full
            // bar and -0.2 an empty one.
            _fatigueSlider.minValue = 0f;
            _fatigueSlider.maxValue = 1f;
            _fatigueSlider.value = Mathf.Clamp01(fatigue01);
        }

        private void HandleProgressChanged(int progress)
        {
            if (_progressText == null)
            {
                return;
            }

            // Progress is shown as the bare integer, with no label.
            _progressText.text = progress.ToString();
        }
    }
}
