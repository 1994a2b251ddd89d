/*
 * A persistent singleton that holds the current reality state (Fantasy or Real) and a clamped
 * progress level, derives a fatigue value from that progress, and announces each change through
 * static events. Every tunable value is read through an Effective property, which uses a
 * GameTuning asset when one is assigned and the inspector fields otherwise. DualRealityObject
 * instances register here. In Fantasy mode, once progress passes a threshold, a coroutine
 * repeatedly makes a few random registered objects flicker to their real form. SetReality and
 * SetProgressLevel both re-check whether that coroutine should be running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EvroDor.Reality;
using UnityEngine;

namespace EvroDor.Core
{
    public sealed class GameManager : MonoBehaviour
    {
        /// <summary>
        /// Set by the first instance to run Awake; any later duplicate destroys its own GameObject.
        /// </summary>
        public static GameManager Instance { get; private set; }

        public static event Action<RealityState> OnRealityChange;
        public static event Action<int> OnProgressLevelChanged;
        public static event Action<float> OnFatigueChanged;
        public static event Action OnGlitchOccurred;

        [Header("Reality")]
        [SerializeField] private RealityState _currentState = RealityState.Fantasy;
        [SerializeField] private int _maxProgressLevel = 6;

        [Header("Tuning (optional)")]
        [SerializeField] private GameTuning _tuning;

        [Header("Fatigue")]
        [Tooltip("Evaluated with t = ProgressLevel / MaxProgressLevel")]
        [SerializeField] private AnimationCurve _fatigueByProgress = AnimationCurve.Linear(0f, 0f, 1f, 1f);

        [Tooltip("At max fatigue in REAL mode, movement multiplier becomes this value.")]
        [SerializeField] private float _realMinMovementFactorAtMaxFatigue = 0.65f;

        [Header("Glitch (late game instability)")]
        [SerializeField] private bool _enableGlitch = true;

        [Tooltip("Glitch runs when ProgressLevel is strictly greater than this value.")]
        [SerializeField] private int _glitchStartsAtProgressExclusive = 3;

        [SerializeField] private float _glitchMinIntervalSeconds = 1.5f;
        [SerializeField] private float _glitchMaxIntervalSeconds = 4.0f;
        [SerializeField] private float _glitchFlickerDurationSeconds = 0.10f;
        [SerializeField] private int _glitchFlickerCountPerBurst = 2;
        [Header("Progression")]
        [SerializeField] private int _progressLevel = 0;

        /// <summary>
        /// Glitch bursts pick objects by index into this list; Register rejects null and duplicate
        /// entries.
        /// </summary>
        private readonly List<DualRealityObject> _registeredDualObjects = new List<DualRealityObject>();
        /// <summary>
        /// Kept as a field and cleared each burst; as a set it keeps one object from being picked
        /// twice in the same burst.
        /// </summary>
        private readonly HashSet<int> _glitchPickedIndices = new HashSet<int>();

        private Coroutine _glitchCoroutine;

        public RealityState CurrentState => _currentState;
        public int ProgressLevel => _progressLevel;
        public float RealityFatigue { get; private set; }

        private void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
            DontDestroyOnLoad(gameObject);

            // Computed here so RealityFatigue is valid before any progress change;
            // OnFatigueChanged fires now, so listeners that subscribe later miss this first value.
            RecomputeFatigue();
        }

        private void OnEnable()
        {
            // Also runs right after the first Awake, so the glitch starts at once if the
            // serialized progress is already past the threshold.
            StartGlitchIfNeeded();
        }

        private void OnDisable()
        {
            // Clearing the stored handle lets the next OnEnable start a fresh loop instead of
            // seeing a stale coroutine.
            StopGlitch();
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        public void ToggleReality()
        {
            var next = _currentState == RealityState.Fantasy ? RealityState.Real : RealityState.Fantasy;
            SetReality(next);
        }

        public void SetReality(RealityState newState)
        {
            if (_currentState == newState) return;

            _currentState = newState;
            OnRealityChange?.Invoke(_currentState);

            // Glitches run only in Fantasy, so switching to Real stops the loop and switching back
            // can restart it.
            StartGlitchIfNeeded();
        }

        public void SetProgressLevel(int newLevel)
        {
            // With a max of 6, SetProgressLevel(9) stores 6 and SetProgressLevel(-2) stores 0; the
            // inner Max keeps the upper bound from falling below zero when a tuning max is
            // negative.
            var clamped = Mathf.Clamp(newLevel, 0, Mathf.Max(0, EffectiveMaxProgressLevel));
            if (_progressLevel == clamped) return;

            _progressLevel = clamped;

            OnProgressLevelChanged?.Invoke(_progressLevel);
            // The progress event fires before fatigue is recomputed, so its handlers still read
            // the old RealityFatigue.
            RecomputeFatigue();
            StartGlitchIfNeeded();
        }

        public float GetFatigueFactor()
        {
            if (_currentState == RealityState.Fantasy)
                return 1f;

            // Given a minimum factor of 0.65 and a fatigue of 0.5, Lerp(1, 0.65, 0.5) returns
            // 0.825; at zero fatigue the factor is 1.
            return Mathf.Lerp(1f, EffectiveRealMinMovementFactorAtMaxFatigue, RealityFatigue);
        }

        public void Register(DualRealityObject obj)
        {
            if (obj == null) return;
            if (_registeredDualObjects.Contains(obj)) return;
            _registeredDualObjects.Add(obj);
        }

        public void Unregister(DualRealityObject obj)
        {
            if (obj == null) return;
            _registeredDualObjects.Remove(obj);
        }

        private void RecomputeFatigue()
        {
            // The floor of 1 avoids division by zero when max is 0; progress 3 of 6 gives t = 0.5,
            // which the default linear curve maps to a fatigue of 0.5.
            var max = Mathf.Max(1, EffectiveMaxProgressLevel);
            var t = Mathf.Clamp01((float)_progressLevel / max);
            var curve = EffectiveFatigueByProgress;
            RealityFatigue = Mathf.Clamp01(curve != null ? curve.Evaluate(t) : t);

            OnFatigueChanged?.Invoke(RealityFatigue);
        }

        /// <summary>
        /// An assigned tuning asset replaces each inspector field entirely; only the curve falls
        /// back to the inspector value when the asset's curve is null, and only the inspector
        /// minimum movement factor is clamped to 0..1.
        /// </summary>
        private int EffectiveMaxProgressLevel => _tuning != null ? _tuning.MaxProgressLevel : _maxProgressLevel;
        private AnimationCurve EffectiveFatigueByProgress => _tuning != null && _tuning.FatigueByProgress != null ? _tuning.FatigueByProgress : _fatigueByProgress;
        private float EffectiveRealMinMovementFactorAtMaxFatigue => _tuning != null ? _tuning.RealMinMovementFactorAtMaxFatigue : Mathf.Clamp01(_realMinMovementFactorAtMaxFatigue);
        private bool EffectiveEnableGlitch => _tuning != null ? _tuning.EnableGlitch : _enableGlitch;
        private int EffectiveGlitchStartsAtProgressExclusive => _tuning != null ? _tuning.GlitchStartsAtProgressExclusive : _glitchStartsAtProgressExclusive;
        private float EffectiveGlitchMinIntervalSeconds => _tuning != null ? _tuning.GlitchMinIntervalSeconds : _glitchMinIntervalSeconds;
        private float EffectiveGlitchMaxIntervalSeconds => _tuning != null ? _tuning.GlitchMaxIntervalSeconds : _glitchMaxIntervalSeconds;
        private float EffectiveGlitchFlickerDurationSeconds => _tuning != null ? _tuning.GlitchFlickerDurationSeconds : _glitchFlickerDurationSeconds;
        private int EffectiveGlitchFlickerCountPerBurst => _tuning != null ? _tuning.GlitchFlickerCountPerBurst : _glitchFlickerCountPerBurst;

        private void StartGlitchIfNeeded()
        {
            var enable = EffectiveEnableGlitch
                         && _currentState == RealityState.Fantasy
                         && _progressLevel > EffectiveGlitchStartsAtProgressExclusive;

            if (!enable)
            {
                StopGlitch();
                return;
            }

            // Prevents a second loop from starting while one is already running.
            if (_glitchCoroutine != null) return;
            _glitchCoroutine = StartCoroutine(GlitchLoop());
        }

        private void StopGlitch()
        {
            if (_glitchCoroutine == null) return;
            StopCoroutine(_glitchCoroutine);
            _glitchCoroutine = null;
        }

        private IEnumerator GlitchLoop()
        {
            while (true)
            {
                // The floors keep each wait positive even when tuning supplies zero or negative
                // intervals.
                var wait = UnityEngine.Random.Range(Mathf.Max(0.01f, EffectiveGlitchMinIntervalSeconds), Mathf.Max(0.02f, EffectiveGlitchMaxIntervalSeconds));
                yield return new WaitForSeconds(wait);

                // These conditions are checked again after every wait because state or progress
                // may change during it; a burst that fails any check is skipped without stopping
                // the loop.
                if (_currentState != RealityState.Fantasy) continue;

                if (_progressLevel <= EffectiveGlitchStartsAtProgressExclusive) continue;

                if (_registeredDualObjects.Count == 0) continue;

                // Clamped to the list size so enough distinct indices exist; two flickers per
                // burst with one registered object yields one.
                var count = Mathf.Clamp(EffectiveGlitchFlickerCountPerBurst, 1, _registeredDualObjects.Count);
                _glitchPickedIndices.Clear();
                var guard = 0;
                // The guard caps draws at 64, so repeated random hits cannot spin forever; the
                // burst may then pick fewer than count.
                while (_glitchPickedIndices.Count < count && guard++ < 64)
                {
                    _glitchPickedIndices.Add(UnityEngine.Random.Range(0, _registeredDualObjects.Count));
                }

                foreach (var i in _glitchPickedIndices)
                {
                    var obj = _registeredDualObjects[i];
                    // Entries may become null after registration, for example once their object is
                    // destroyed, and these are skipped.
                    if (obj == null) continue;
                    obj.FlickerReal(EffectiveGlitchFlickerDurationSeconds);
                }

                // Fires after every burst that gets this far, even if every picked entry was null.
                OnGlitchOccurred?.Invoke();
            }
        }

        private void OnValidate()
        {
            _maxProgressLevel = Mathf.Max(0, _maxProgressLevel);
            // Uses the effective max, so with a tuning asset assigned this clamp follows the
            // asset's limit rather than the inspector field.
            _progressLevel = Mathf.Clamp(_progressLevel, 0, Mathf.Max(0, EffectiveMaxProgressLevel));

            _glitchMinIntervalSeconds = Mathf.Max(0.01f, _glitchMinIntervalSeconds);
            // Raises the maximum interval to at least the minimum; the tuning asset's values are
            // not adjusted here.
            _glitchMaxIntervalSeconds = Mathf.Max(_glitchMinIntervalSeconds, _glitchMaxIntervalSeconds);
            _glitchFlickerDurationSeconds = Mathf.Max(0.01f, _glitchFlickerDurationSeconds);
            _glitchFlickerCountPerBurst = Mathf.Max(1, _glitchFlickerCountPerBurst);
        }
    }
}
