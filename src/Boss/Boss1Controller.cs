/*
 * Runs a boss's repeating attack cycle as a coroutine. FightLoop picks one of three attacks by
 * index, and RunAttackByIndex wraps each attack in idle pauses. The attacks drive animator states,
 * hitbox components, a projectile spawner or a slide object, and raise BossFightEvents
 * notifications. Animator waits go through WaitForStateComplete, which falls back to fixed timings
 * when no animator or state is usable. OnBossDamaged counts BossHealth damage events, and every
 * Nth hit sets a pending flag that the third attack uses to raise and lower a finger object before
 * its slide, from the rest position StartFight records.
 */
using UnityEngine;
using System.Collections;
using EvroDor.Player;

namespace EvroDor.Boss
{
    /// <summary>
    /// Handles the Boss1 attack loop. Uses animator states and hitbox trigger windows.
    /// </summary>
    public sealed class Boss1Controller : MonoBehaviour
    {
        [Header("Animator")]
        [SerializeField] private Animator _animator;
        /// <summary>
        /// These names are played on layer 0 through PlayState; an empty name skips the Play and
        /// makes WaitForStateComplete use its fallback time instead.
        /// </summary>
        [SerializeField] private string _idleState = "Goliath Idle";
        [SerializeField] private string _attack1State = "attack";
        [SerializeField] private string _attack2State = "Attack2";
        [SerializeField] private string _attack2LoopState = "Atk2Loop";
        [SerializeField] private string _attack3State = "FinalAtk";
        /// <summary>
        /// Played at the end of Attack3 after the slide; an empty name skips the cleanup step
        /// entirely.
        /// </summary>
        [SerializeField] private string _cleanupState = "cumup";

        /// <summary>
        /// The idle wait runs both before and after each attack, so the default 0.4 gives 0.8 s of
        /// idle between two consecutive attacks.
        /// </summary>
        [Header("Timing")]
        [Tooltip("Seconds of idle before and after each attack. Lower = less idle looping.")]
        [SerializeField] private float _idleBetweenAttacks = 0.4f;
        /// <summary>
        /// Attack1 and Attack3 pass their durations to WaitForStateComplete as fallbacks, so with a
        /// working animator the clip's own length governs; _attack2Duration is instead handed to
        /// the spawner and waited in full.
        /// </summary>
        [SerializeField] private float _attack1Duration = 1.2f;
        [SerializeField] private float _attack2Duration = 2.5f;
        /// <summary>
        /// Fallback for the Attack2 wind-up wait, so it also sets that wait's entry timeout to
        /// twice its value (0.8 s by default).
        /// </summary>
        [SerializeField] private float _attack2LoopDelay = 0.4f;
        [SerializeField] private float _attack3Duration = 2.0f;
        /// <summary>
        /// Extra pause after the Attack3 animation, before the finger and the slide; zero or less
        /// skips it.
        /// </summary>
        [SerializeField] private float _attack3SlideDelay = 0.0f;
        [Tooltip("If 0, uses the slide object's duration.")]
        [SerializeField] private float _attack3SlideDurationOverride = 0.0f;
        /// <summary>
        /// Pause between the slide and the cleanup state; zero or less skips it.
        /// </summary>
        [SerializeField] private float _postSlideDelay = 0.0f;

        [Header("Attack References")]
        [SerializeField] private BossHealth _bossHealth;
        /// <summary>
        /// Enabled only during Attack1's animation; every other path through the loop turns them
        /// off.
        /// </summary>
        [SerializeField] private BossDamageTrigger[] _attack1Hitboxes;
        [SerializeField] private BossProjectileSpawner _attack2Spawner;
        [SerializeField] private BossSlideAttack _attack3Slide;

        [Header("Pillar Interrupt (Middle Finger)")]
        [Tooltip("Hide this object when pillar trigger happens (e.g. boss visuals root).")]
        [SerializeField] private GameObject _bossVisualRoot;
        [Tooltip("Object that rises from ground (middle finger).")]
        [SerializeField] private GameObject _middleFinger;
        [Tooltip("Optional animator for the middle finger object.")]
        [SerializeField] private Animator _middleFingerAnimator;
        [SerializeField] private string _middleFingerRiseState = "Rise";
        [SerializeField] private string _middleFingerHideState = "Hide";
        /// <summary>
        /// Rise, hold and hide times drive the finger lerps in Attack3; a hold of zero or less is
        /// skipped.
        /// </summary>
        [SerializeField] private float _middleFingerRiseDuration = 0.8f;
        [SerializeField] private float _middleFingerHoldSeconds = 2.0f;
        [SerializeField] private float _middleFingerHideDuration = 0.6f;
        [Tooltip("If true, use world positions instead of local.")]
        [SerializeField] private bool _fingerUseWorldPositions = false;

        [Header("Middle Finger Simple Rise (no animator)")]
        [SerializeField] private bool _useSimpleRise = true;
        [Tooltip("Offset added to middle finger's initial position to get the upper (raised) position. E.g. (0, 3, 0) = 3 units up.")]
        [SerializeField] private Vector3 _fingerRiseOffset = new Vector3(0f, 3f, 0f);
        [SerializeField] private float _pillarInterruptCooldown = 5f;
        [Tooltip("Show middle finger on every Nth player hit on boss (0 = never).")]
        [SerializeField] private int _hitsUntilMiddleFinger = 3;

        [Header("Control")]
        [SerializeField] private bool _startOnEnable = true;
        [SerializeField] private bool _loop = true;
        [SerializeField] private bool _randomizeAttacks = true;
        [SerializeField] private bool _avoidSameAttackTwice = true;

        /// <summary>
        /// Handle of the running FightLoop; StopFight uses it to end the loop, so a restart never
        /// leaves two loops running.
        /// </summary>
        private Coroutine _loopRoutine;
        private Coroutine _pillarRoutine;
        /// <summary>
        /// -1 means no attack has run yet: sequential mode steps from it so the first attack is
        /// index 0, and random mode only avoids repeats once it is 0 or more.
        /// </summary>
        private int _lastAttackIndex = -1;
        private float _lastPillarTime = -999f;
        /// <summary>
        /// Rest position of the finger, in world or local space according to
        /// _fingerUseWorldPositions, captured by StartFight.
        /// </summary>
        private Vector3 _middleFingerInitialPosition;
        private int _playerHitCount = 0;
        /// <summary>
        /// Set by OnBossDamaged and consumed by Attack3; reaching the threshold several times
        /// before one Attack3 still raises the finger only once.
        /// </summary>
        private bool _pendingMiddleFinger = false;

        private void Reset()
        {
            // Reset runs in the editor when the component is added or reset, so the animator
            // defaults to the one on this object.
            _animator = GetComponent<Animator>();
        }

        private void OnEnable()
        {
            // Falls back to a BossHealth on the same object; the handler added here is removed
            // again in OnDisable.
            if (_bossHealth == null)
            {
                _bossHealth = GetComponent<BossHealth>();
            }
            if (_bossHealth != null)
            {
                _bossHealth.OnDamaged += OnBossDamaged;
            }
            if (_startOnEnable)
            {
                // StartFight stops any earlier run first, so re-enabling starts a single fresh
                // loop.
                StartFight();
            }
        }

        private void OnDisable()
        {
            if (_bossHealth != null)
            {
                _bossHealth.OnDamaged -= OnBossDamaged;
            }
            // Turns hitboxes and spawning off so nothing keeps hurting the player while this
            // object is inactive.
            StopFight();
        }

        private void OnBossDamaged()
        {
            // Zero or less disables counting. With N = 3, hits one and two only count, and the
            // third resets the count to 0 and sets the pending flag.
            if (_hitsUntilMiddleFinger <= 0) return;
            _playerHitCount++;
            if (_playerHitCount >= _hitsUntilMiddleFinger)
            {
                _playerHitCount = 0;
                _pendingMiddleFinger = true;
            }
        }

        /// <summary>
        /// Starts or restarts the attack loop.
        /// </summary>
        public void StartFight()
        {
            StopFight();
            if (_middleFinger != null)
            {
                // The finger later moves between this position and this plus _fingerRiseOffset, in
                // the same space.
                _middleFingerInitialPosition = _fingerUseWorldPositions
                    ? _middleFinger.transform.position
                    : _middleFinger.transform.localPosition;
            }
            _loopRoutine = StartCoroutine(FightLoop());
        }

        /// <summary>
        /// Stops the attack loop and disables hitboxes.
        /// </summary>
        public void StopFight()
        {
            if (_loopRoutine != null)
            {
                StopCoroutine(_loopRoutine);
                _loopRoutine = null;
            }
            if (_pillarRoutine != null)
            {
                StopCoroutine(_pillarRoutine);
                _pillarRoutine = null;
            }
            // Needed because stopping the coroutine mid-attack skips the attack's own step that
            // turns hitboxes off.
            SetHitboxesActive(_attack1Hitboxes, false);
            if (_attack2Spawner != null)
            {
                _attack2Spawner.StopSpawning();
            }
        }

        private IEnumerator FightLoop()
        {
            // The do-while runs at least one attack, so with _loop off exactly one attack plays;
            // otherwise attacks repeat until StopFight.
            do
            {
                int next = GetNextAttackIndex();
                yield return RunAttackByIndex(next);
                // Stored after the attack finishes so the next random roll is compared with the
                // attack that just ran.
                _lastAttackIndex = next;
            }
            while (_loop);
        }

        private int GetNextAttackIndex()
        {
            // Sequential mode cycles 0, 1, 2, 0 starting from -1; StartFight does not reset the
            // index, so a restart continues the cycle.
            if (!_randomizeAttacks)
            {
                _lastAttackIndex = (_lastAttackIndex + 1) % 3;
                return _lastAttackIndex;
            }

            // The int overload excludes the upper bound, giving 0, 1 or 2.
            int next = UnityEngine.Random.Range(0, 3);
            // A repeat is bumped to the next index with wrap-around: last 2 and a roll of 2 gives
            // 0.
            if (_avoidSameAttackTwice && _lastAttackIndex >= 0 && next == _lastAttackIndex)
            {
                next = (next + 1) % 3;
            }
            return next;
        }

        private IEnumerator RunAttackByIndex(int idx)
        {
            PlayState(_idleState);
            // Hitboxes are forced off around every attack, so only Attack1's window can have them
            // enabled.
            SetHitboxesActive(_attack1Hitboxes, false);
            yield return new WaitForSeconds(_idleBetweenAttacks);

            // An index outside 0 to 2 runs only the two idle pauses.
            switch (idx)
            {
                case 0:
                    yield return Attack1();
                    break;
                case 1:
                    yield return Attack2();
                    break;
                case 2:
                    yield return Attack3();
                    break;
            }

            PlayState(_idleState);
            SetHitboxesActive(_attack1Hitboxes, false);
            yield return new WaitForSeconds(_idleBetweenAttacks);
        }

        private IEnumerator Attack1()
        {
            SetHitboxesActive(_attack1Hitboxes, false);
            PlayState(_attack1State);
            BossFightEvents.NotifyBossAttack1(transform.position);

            // Floored at 0.1 s; it becomes the fallback time for WaitForStateComplete below.
            float total = Mathf.Max(_attack1Duration, 0.1f);
            // Wait briefly for the animator to enter the state so we can enable hitboxes in time.
            float timeout = 0.5f;
            float t = 0f;
            // With no animator this loop runs the full 0.5 s, and the fallback below then waits
            // all of total, so hitboxes stay live for total seconds.
            while (t < timeout && (_animator == null || !_animator.GetCurrentAnimatorStateInfo(0).IsName(_attack1State)))
            {
                t += Time.deltaTime;
                yield return null;
            }

            // If the state has not started within 0.5 s, hitboxes still turn on and
            // WaitForStateComplete handles the late or missing state.
            SetHitboxesActive(_attack1Hitboxes, true);
            yield return WaitForStateComplete(_attack1State, total);
            SetHitboxesActive(_attack1Hitboxes, false);
        }

        private IEnumerator Attack2()
        {
            PlayState(_attack2State);
            // Without an animator the wind-up lasts exactly _attack2LoopDelay.
            yield return WaitForStateComplete(_attack2State, _attack2LoopDelay);

            if (!string.IsNullOrEmpty(_attack2LoopState))
            {
                PlayState(_attack2LoopState);
            }

            if (_attack2Spawner != null)
            {
                _attack2Spawner.StartSpawning(_attack2Duration);
            }
            BossFightEvents.NotifyBossAttack2(transform.position);

            // Waits the same duration that was handed to the spawner before the attack counts as
            // finished.
            yield return new WaitForSeconds(_attack2Duration);
        }

        private IEnumerator Attack3()
        {
            PlayState(_attack3State);
            yield return WaitForStateComplete(_attack3State, _attack3Duration);

            if (_attack3SlideDelay > 0f)
            {
                yield return new WaitForSeconds(_attack3SlideDelay);
            }

            // Middle finger pops up once the player has hit the boss enough times.
            if (_pendingMiddleFinger && _middleFinger != null && _useSimpleRise)
            {
                // Cleared before the sequence starts, so the flag is spent even if the rise is cut
                // short; if the finger is missing or simple rise is off, the flag stays set.
                _pendingMiddleFinger = false;
                Vector3 startPos = _middleFingerInitialPosition;
                Vector3 endPos = _middleFingerInitialPosition + _fingerRiseOffset;
                // The finger is activated and snapped to its rest position, so the lerp always
                // starts from the captured position.
                _middleFinger.SetActive(true);
                if (_fingerUseWorldPositions)
                    _middleFinger.transform.position = startPos;
                else
                    _middleFinger.transform.localPosition = startPos;
                BossFightEvents.NotifyMiddleFingerRise(_middleFinger.transform.position);
                // Rises, holds, then sinks back and is hidden; the slide below waits for all of
                // it.
                yield return RiseFinger(_middleFinger.transform, startPos, endPos, _middleFingerRiseDuration, _fingerUseWorldPositions);
                if (_middleFingerHoldSeconds > 0f)
                    yield return new WaitForSeconds(_middleFingerHoldSeconds);
                BossFightEvents.NotifyMiddleFingerHide(_middleFinger.transform.position);
                yield return RiseFinger(_middleFinger.transform, endPos, startPos, _middleFingerHideDuration, _fingerUseWorldPositions);
                _middleFinger.SetActive(false);
            }

            if (_attack3Slide != null)
            {
                BossFightEvents.NotifyBossAttack3Swipe(_attack3Slide.transform.position);
                _attack3Slide.StartSlide();
            }

            // An override of 0 or less defers to the slide's own duration, and with no slide no
            // wait happens; e.g. override 0 and SlideDuration 1.5 waits 1.5 s.
            float slideDuration = _attack3SlideDurationOverride > 0f
                ? _attack3SlideDurationOverride
                : (_attack3Slide != null ? _attack3Slide.SlideDuration : 0f);
            if (slideDuration > 0f)
            {
                yield return new WaitForSeconds(slideDuration);
            }

            if (_postSlideDelay > 0f)
            {
                yield return new WaitForSeconds(_postSlideDelay);
            }

            if (!string.IsNullOrEmpty(_cleanupState))
            {
                PlayState(_cleanupState);
                // A 0.5 s fallback gives the cleanup state a 1 s entry timeout.
                yield return WaitForStateComplete(_cleanupState, 0.5f);
            }
        }

        /// <summary>
        /// Pillar interrupt entry point. Currently does nothing.
        /// </summary>
        public void TriggerPillarInterrupt()
        {
            // Pillar feature removed; use middle finger only.
        }

        private IEnumerator PillarInterruptSequence()
        {
            // Stop attack loop
            if (_loopRoutine != null)
            {
                StopCoroutine(_loopRoutine);
                _loopRoutine = null;
            }

            // 1) Make boss disappear
            if (_bossVisualRoot != null)
            {
                _bossVisualRoot.SetActive(false);
            }
            BossFightEvents.NotifyBossHide(transform.position);

            // 2) Middle finger rises from ground
            if (_middleFinger != null)
            {
                _middleFinger.SetActive(true);
            }
            Vector3 fingerStartPos = _middleFingerInitialPosition;
            Vector3 fingerEndPos = _middleFingerInitialPosition + _fingerRiseOffset;

            if (_middleFingerAnimator != null && !string.IsNullOrEmpty(_middleFingerRiseState))
            {
                _middleFingerAnimator.Play(_middleFingerRiseState, 0, 0f);
                yield return new WaitForSeconds(_middleFingerRiseDuration);
                BossFightEvents.NotifyMiddleFingerRise(_middleFinger.transform.position);
            }
            else if (_middleFinger != null && _useSimpleRise)
            {
                if (_fingerUseWorldPositions)
                    _middleFinger.transform.position = fingerStartPos;
                else
                    _middleFinger.transform.localPosition = fingerStartPos;
                BossFightEvents.NotifyMiddleFingerRise(_middleFinger.transform.position);
                yield return RiseFinger(_middleFinger.transform, fingerStartPos, fingerEndPos, _middleFingerRiseDuration, _fingerUseWorldPositions);
            }
            else
            {
                yield return new WaitForSeconds(_middleFingerRiseDuration);
            }

            if (_middleFingerHoldSeconds > 0f)
            {
                yield return new WaitForSeconds(_middleFingerHoldSeconds);
            }

            // 3) Middle finger phases down
            if (_middleFingerAnimator != null && !string.IsNullOrEmpty(_middleFingerHideState))
            {
                _middleFingerAnimator.Play(_middleFingerHideState, 0, 0f);
                yield return new WaitForSeconds(_middleFingerHideDuration);
                BossFightEvents.NotifyMiddleFingerHide(_middleFinger.transform.position);
            }
            else if (_middleFinger != null && _useSimpleRise)
            {
                BossFightEvents.NotifyMiddleFingerHide(_middleFinger.transform.position);
                yield return RiseFinger(_middleFinger.transform, fingerEndPos, fingerStartPos, _middleFingerHideDuration, _fingerUseWorldPositions);
            }
            else
            {
                yield return new WaitForSeconds(_middleFingerHideDuration);
            }

            if (_middleFinger != null)
            {
                _middleFinger.SetActive(false);
            }

            // 4) Show boss again
            if (_bossVisualRoot != null)
            {
                _bossVisualRoot.SetActive(true);
            }
            BossFightEvents.NotifyBossShow(transform.position);

            // 5) Slide attack (with sound like normal attack)
            if (_attack3Slide != null)
            {
                BossFightEvents.NotifyBossAttack3Swipe(_attack3Slide.transform.position);
                _attack3Slide.StartSlide();
            }
            float slideDuration = _attack3SlideDurationOverride > 0f
                ? _attack3SlideDurationOverride
                : (_attack3Slide != null ? _attack3Slide.SlideDuration : 0f);
            if (slideDuration > 0f)
            {
                yield return new WaitForSeconds(slideDuration);
            }

            // 6) Resume normal attacks from idle
            _pillarRoutine = null;
            if (_startOnEnable && _loop)
            {
                _loopRoutine = StartCoroutine(FightLoop());
            }
        }

        private IEnumerator PlayStateAfterDelay(string stateName, float delay)
        {
            if (delay > 0f)
            {
                yield return new WaitForSeconds(delay);
            }
            PlayState(stateName);
        }

        private void PlayState(string stateName)
        {
            // Restarts the state from time 0 on layer 0; a null animator or empty name does
            // nothing, so callers need no checks.
            if (_animator == null || string.IsNullOrEmpty(stateName)) return;
            _animator.Play(stateName, 0, 0f);
        }

        /// <summary>
        /// Waits in two phases: until layer 0 enters the state, then until it leaves or its
        /// normalized time reaches 1, so a looping state ends after its first cycle.
        /// </summary>
        private IEnumerator WaitForStateComplete(string stateName, float fallbackSeconds)
        {
            if (_animator == null || string.IsNullOrEmpty(stateName))
            {
                if (fallbackSeconds > 0f)
                {
                    yield return new WaitForSeconds(fallbackSeconds);
                }
                yield break;
            }

            // Wait for the state to become active, with a timeout based on fallback.
            float timeout = Mathf.Max(0.1f, fallbackSeconds > 0f ? fallbackSeconds * 2f : 6f);
            float elapsed = 0f;
            while (!_animator.GetCurrentAnimatorStateInfo(0).IsName(stateName) && elapsed < timeout)
            {
                elapsed += Time.deltaTime;
                yield return null;
            }
            // On timeout the fallback is then waited in full, so a state that never plays costs
            // both: fallback 1.2 costs 2.4 + 1.2 = 3.6 s.
            if (elapsed >= timeout)
            {
                if (fallbackSeconds > 0f)
                {
                    yield return new WaitForSeconds(fallbackSeconds);
                }
                yield break;
            }

            // normalizedTime counts whole cycles, so 1 means one pass of the clip; leaving the
            // state early also ends the wait.
            while (_animator.GetCurrentAnimatorStateInfo(0).IsName(stateName)
                   && _animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f)
            {
                yield return null;
            }
        }

        /// <summary>
        /// Moves the transform linearly from one point to the other over duration seconds, one step
        /// per frame, in world or local space.
        /// </summary>
        private IEnumerator RiseFinger(Transform finger, Vector3 from, Vector3 to, float duration, bool useWorld)
        {
            if (finger == null) yield break;

            float t = 0f;
            // Floored at 0.01 s so a zero duration finishes in one frame instead of dividing by
            // zero.
            float d = Mathf.Max(0.01f, duration);
            if (useWorld)
                finger.position = from;
            else
                finger.localPosition = from;

            while (t < d)
            {
                t += Time.deltaTime;
                // Clamped so the frame that passes d places the finger exactly at the target; the
                // assignment after the loop sets it once more.
                float a = Mathf.Clamp01(t / d);
                if (useWorld)
                    finger.position = Vector3.Lerp(from, to, a);
                else
                    finger.localPosition = Vector3.Lerp(from, to, a);
                yield return null;
            }

            if (useWorld)
                finger.position = to;
            else
                finger.localPosition = to;
        }

        private void SetHitboxesActive(BossDamageTrigger[] hitboxes, bool active)
        {
            // A null array is accepted and null entries are skipped.
            if (hitboxes == null) return;
            for (int i = 0; i < hitboxes.Length; i++)
            {
                if (hitboxes[i] != null)
                {
                    // Toggles only the component, so the colliders stay active; a disabled
                    // BossDamageTrigger ignores its trigger callbacks.
                    hitboxes[i].enabled = active;
                }
            }
        }
    }
}
