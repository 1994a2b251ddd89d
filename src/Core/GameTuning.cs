/*
 * Asset created from the editor menu that holds progression, fatigue and glitch tuning. The public
 * getters clamp the serialized fields, so an out-of-range inspector value still reads as a usable
 * number.
 */
using UnityEngine;

namespace EvroDor.Core
{
    [CreateAssetMenu(menuName = "EvroDor/Game Tuning", fileName = "GameTuning")]
    public sealed class GameTuning : ScriptableObject
    {
        [Header("Progression")]
        [SerializeField] private int _maxProgressLevel = 6;

        [Header("Fatigue")]
        [Tooltip("Evaluated with t = ProgressLevel / MaxProgressLevel")]
        [SerializeField] private AnimationCurve _fatigueByProgress = AnimationCurve.Linear(0f, 0f, 1f, 1f);

        [SerializeField] private float _realMinMovementFactorAtMaxFatigue = 0.65f;

        [Header("Glitch (late game instability)")]
        [SerializeField] private bool _enableGlitch = true;
        /// <summary>
        /// Returned as entered, with no clamp, unlike the other glitch settings.
        /// </summary>
        [SerializeField] private int  _glitchStartsAtProgressExclusive = 3;
        [SerializeField] private float _glitchMinIntervalSeconds = 1.5f;
        [SerializeField] private float _glitchMaxIntervalSeconds = 4f;
        [SerializeField] private float _glitchFlickerDurationSeconds = 0.1f;
        [SerializeField] private int  _glitchFlickerCountPerBurst = 2;

        /// <summary>
        /// A negative inspector value reads as 0.
        /// </summary>
        public int MaxProgressLevel => Mathf.Max(0, _maxProgressLevel);
        public AnimationCurve FatigueByProgress => _fatigueByProgress;
        /// <summary>
        /// Clamped to the 0..1 range, so 1.4 reads as 1 and -0.2 reads as 0.
        /// </summary>
        public float RealMinMovementFactorAtMaxFatigue => Mathf.Clamp01(_realMinMovementFactorAtMaxFatigue);

        public bool EnableGlitch => _enableGlitch;
        public int GlitchStartsAtProgressExclusive => _glitchStartsAtProgressExclusive;
        /// <summary>
        /// The floors keep both intervals positive, so an entry of 0 reads as 0.01 here and as 0.02
        /// for the maximum.
        /// </summary>
        public float GlitchMinIntervalSeconds => Mathf.Max(0.01f, _glitchMinIntervalSeconds);
        public float GlitchMaxIntervalSeconds => Mathf.Max(0.02f, _glitchMaxIntervalSeconds);
        public float GlitchFlickerDurationSeconds => Mathf.Max(0.01f, _glitchFlickerDurationSeconds);
        /// <summary>
        /// At least one flicker per burst, so 0 reads as 1.
        /// </summary>
        public int GlitchFlickerCountPerBurst => Mathf.Max(1, _glitchFlickerCountPerBurst);
    }
}
