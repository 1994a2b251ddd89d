/*
 * Runs a repeating side-dragon attack as one coroutine loop: after an initial delay, each cycle
 * waits, picks a side, and runs one break-in, fire and retreat sequence before waiting again. The
 * attacking side view and its attack position are recorded, so StopFight can put the view back if
 * the coroutine is stopped mid-attack. OnEnable may start the fight, OnDisable stops it, and
 * StartFight always stops a running loop first.
 */
using System.Collections;
using UnityEngine;

namespace EvroDor.Boss
{
    /// <summary>
    /// Level 3 cave fight: only side dragons (no cave dragon). Side dragon breaks through, fires, then retreats.
    /// Appearances are less frequent than level 2.
    /// </summary>
    public sealed class DragonSideOnlyController : MonoBehaviour
    {
        [Header("Side views")]
        [Tooltip("Left/right side dragons: use their current scene position as attack position. Fire VFX should be children of each.")]
        [SerializeField] private GameObject _sideViewLeft;
        [SerializeField] private GameObject _sideViewRight;
        [Tooltip("How far back (world X) the dragon starts before moving to attack position. Left = -this, Right = +this.")]
        [SerializeField] private float _moveBackDistance = 2f;
        [Tooltip("Duration to move from back position to attack position.")]
        [SerializeField] private float _approachDuration = 0.5f;
        [Tooltip("Duration to move back from attack position before hiding side dragon.")]
        [SerializeField] private float _retreatDuration = 0.6f;
        [SerializeField] private float _fireAttackDuration = 2.5f;

        [Header("Sounds")]
        [SerializeField] private AudioSource _sideAttackAudioSource;
        [Tooltip("Played when the side dragon appears (breaking through).")]
        [SerializeField] private AudioClip _sideAttackBreakSound;
        [Tooltip("Played when the flame VFX starts.")]
        [SerializeField] private AudioClip _sideAttackFlameSound;

        [Header("Timing (less frequent than level 2)")]
        [Tooltip("Delay before the first side dragon appears.")]
        [SerializeField] private float _initialDelaySeconds = 8f;
        [Tooltip("Pause between each side attack (longer = less often).")]
        [SerializeField] private float _delayBetweenAppearances = 12f;

        [Header("Control")]
        [SerializeField] private bool _startOnEnable = true;
        [SerializeField] private bool _randomizeSide = true;

        private Coroutine _loopRoutine;
        /// <summary>
        /// True during OnDisable, so StopFight does not toggle the side views while this component
        /// is being disabled.
        /// </summary>
        private bool _isDisabling;
        /// <summary>
        /// 0 means left, 1 means right, -1 means no attack has run yet.
        /// </summary>
        private int _lastSideIndex = -1;
        // The side dragon an attack has moved, and its attack position to put it back at.
        private GameObject _movedSideView;
        private Vector3 _movedSideViewPosition;

        private void OnEnable()
        {
            _isDisabling = false;
            if (_startOnEnable)
            {
                StartFight();
            }
        }

        private void OnDisable()
        {
            _isDisabling = true;
            StopFight();
        }

        /// <summary>
        /// StopFight first returns any side view moved by an interrupted attack, so the new loop
        /// reads correct attack positions.
        /// </summary>
        public void StartFight()
        {
            StopFight();
            SetSideViewsActive(false);
            _loopRoutine = StartCoroutine(SideLoop());
        }

        public void StopFight()
        {
            if (_loopRoutine != null)
            {
                StopCoroutine(_loopRoutine);
                _loopRoutine = null;
            }

            // An attack cut short leaves its side dragon offset; the next attack would read that
            // as its attack position.
            if (_movedSideView != null)
            {
                _movedSideView.transform.position = _movedSideViewPosition;
                _movedSideView = null;
            }

            if (!_isDisabling)
            {
                SetSideViewsActive(false);
            }
        }

        /// <summary>
        /// With defaults the first attack starts at 8 + 12 = 20 s. Each attack takes about 0.5 +
        /// 2.5 + 0.6 = 3.6 s, so later attacks start about 15.6 s apart.
        /// </summary>
        private IEnumerator SideLoop()
        {
            yield return new WaitForSeconds(_initialDelaySeconds);
            while (true)
            {
                yield return new WaitForSeconds(_delayBetweenAppearances);
                bool fromLeft = PickSide();
                yield return RunSideAttack(fromLeft);
            }
        }

        /// <summary>
        /// Sequential mode goes -1 → 0 (left) → 1 (right) → 0. Random mode flips any roll that
        /// matches the last side, so after the first random pick the sides strictly alternate.
        /// </summary>
        private bool PickSide()
        {
            if (!_randomizeSide)
            {
                _lastSideIndex = (_lastSideIndex + 1) % 2;
                return _lastSideIndex == 0;
            }

            bool left = Random.value < 0.5f;
            if (_lastSideIndex >= 0)
            {
                if ((left && _lastSideIndex == 0) || (!left && _lastSideIndex == 1))
                {
                    left = !left;
                }
            }

            _lastSideIndex = left ? 0 : 1;
            return left;
        }

        /// <summary>
        /// An unassigned side view skips this cycle; the loop simply waits for the next one.
        /// </summary>
        private IEnumerator RunSideAttack(bool fromLeft)
        {
            GameObject sideView = fromLeft ? _sideViewLeft : _sideViewRight;
            if (sideView == null)
            {
                yield break;
            }

            // Reads the current position as the attack position. The snap after the retreat, or
            // the restore in StopFight, keeps it there between attacks.
            Vector3 attackPosition = sideView.transform.position;
            float dir = fromLeft ? -_moveBackDistance : _moveBackDistance;
            Vector3 backPosition = attackPosition + new Vector3(dir, 0f, 0f);
            _movedSideView = sideView;
            _movedSideViewPosition = attackPosition;

            sideView.transform.position = backPosition;
            if (!sideView.activeSelf)
            {
                sideView.SetActive(true);
            }

            PlaySound(_sideAttackBreakSound);

            float approachElapsed = 0f;
            while (approachElapsed < _approachDuration)
            {
                approachElapsed += Time.deltaTime;
                float t = Mathf.Clamp01(approachElapsed / _approachDuration);
                t = SmoothStep(t);
                sideView.transform.position = Vector3.Lerp(backPosition, attackPosition, t);
                yield return null;
            }
            // Covers a zero or negative duration, where the loop never runs.
            sideView.transform.position = attackPosition;

            // Includes particle systems on inactive children; Clear before Play restarts each
            // effect from empty.
            ParticleSystem[] particles = sideView.GetComponentsInChildren<ParticleSystem>(true);
            foreach (var ps in particles)
            {
                ps.Clear(true);
                ps.Play(true);
            }
            PlaySound(_sideAttackFlameSound);

            yield return new WaitForSeconds(_fireAttackDuration);

            // StopEmitting lets flames already emitted fade out while the dragon retreats.
            foreach (var ps in particles)
            {
                if (ps.isPlaying)
                {
                    ps.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                }
            }

            float retreatElapsed = 0f;
            while (retreatElapsed < _retreatDuration)
            {
                retreatElapsed += Time.deltaTime;
                float t = Mathf.Clamp01(retreatElapsed / _retreatDuration);
                t = SmoothStep(t);
                sideView.transform.position = Vector3.Lerp(attackPosition, backPosition, t);
                yield return null;
            }
            // Returns the view to its attack position while it is about to be hidden, so the next
            // attack starts from the right place. The record is cleared because nothing is left to
            // restore.
            sideView.transform.position = attackPosition;
            _movedSideView = null;
            if (sideView.activeSelf)
            {
                sideView.SetActive(false);
            }
        }

        /// <summary>
        /// Computes 3t² − 2t³: 0.25 gives 0.15625, 0.5 gives 0.5, and 1 stays 1.
        /// </summary>
        private static float SmoothStep(float t)
        {
            return t * t * (3f - 2f * t);
        }

        private void SetSideViewsActive(bool active)
        {
            if (_sideViewLeft != null && _sideViewLeft.activeSelf != active)
            {
                _sideViewLeft.SetActive(active);
            }
            if (_sideViewRight != null && _sideViewRight.activeSelf != active)
            {
                _sideViewRight.SetActive(active);
            }
        }

        /// <summary>
        /// Uses the assigned source, then an AudioSource on this object, and finally a temporary
        /// one-shot at this object's position.
        /// </summary>
        private void PlaySound(AudioClip clip)
        {
            if (clip == null)
            {
                return;
            }
            AudioSource source = _sideAttackAudioSource != null ? _sideAttackAudioSource : GetComponent<AudioSource>();
            if (source != null)
            {
                source.PlayOneShot(clip);
            }
            else
            {
                AudioSource.PlayClipAtPoint(clip, transform.position);
            }
        }
    }
}
