/*
 * Runs the boss fight as one coroutine loop. After an initial delay, each cycle waits, picks a
 * bite or a fire-from-side attack, runs it to the end, and then may run a lava rise before the
 * next cycle. While that loop exists, Update sways the back dragon around a rest position that
 * StartFight captures. The side-attack and lava routines record the transform they move in
 * _movedTransform, so StopFight can put it back if the coroutine is stopped partway through.
 * OnEnable subscribes to boss defeat and player death and may start the fight. OnDisable
 * unsubscribes and stops it, and either event also ends the fight through StopFight.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EvroDor.Player;
using UnityEngine;

namespace EvroDor.Boss
{
    /// <summary>
    /// Drives the dragon boss: alternating attacks show either the main (back) dragon or a side dragon, never both.
    /// Bite = back dragon only with hitbox. Fire-from-side = hide back dragon, move side dragon in closer, then return and show back dragon again.
    /// </summary>
    public sealed class DragonBossController : MonoBehaviour
    {
        /// <summary>
        /// Attack kinds; their order matches the Attacks array that GetNextAttack indexes.
        /// </summary>
        [Serializable]
        public enum DragonAttack
        {
            Bite,
            FireFromSide
        }

        /// <summary>
        /// Pool indexed by _lastAttackIndex; its length drives both the sequential cycling and the
        /// no-repeat rule in GetNextAttack.
        /// </summary>
        static readonly DragonAttack[] Attacks = { DragonAttack.Bite, DragonAttack.FireFromSide };

        [Header("Main view (cave dragon)")]
        [Tooltip("Sprites to fade out when doing fire-from-side attack.")]
        [SerializeField] private SpriteRenderer[] _mainViewSprites = Array.Empty<SpriteRenderer>();
        [Tooltip("Optional: child GameObject to hide when not in fire attack. Leave empty to only use sprite fade. Do not assign the same object that has this script.")]
        [SerializeField] private GameObject _mainViewRoot;
        [Tooltip("Optional: transform to sway left-right (e.g. back dragon root). If unset, uses this transform.")]
        [SerializeField] private Transform _mainViewSwayTarget;
        /// <summary>
        /// Update multiplies a sine by this value, so the target moves between rest X minus and
        /// rest X plus it. Update only checks for a value above zero, so zero or a negative value
        /// disables sway completely.
        /// </summary>
        [Tooltip("How far left/right the back dragon sways (world units). 0 = no sway.")]
        [SerializeField] private float _mainViewSwayAmount = 0.3f;
        [Tooltip("Sway speed (radians per second). Lower = slower. ~0.08 = full left-right cycle in ~78 sec.")]
        [SerializeField] private float _mainViewSwaySpeed = 0.08f;
        /// <summary>
        /// Also used by StopFight when it puts the target back at rest, so the fixed Y holds there
        /// as well.
        /// </summary>
        [Tooltip("If enabled, back dragon Y is forced to this world Y every frame. Otherwise uses rest position Y.")]
        [SerializeField] private bool _mainViewSwayUseFixedY;
        [Tooltip("World Y used when 'Use Fixed Y' is enabled.")]
        [SerializeField] private float _mainViewSwayFixedY;

        [Header("Animator (bite)")]
        [SerializeField] private Animator _animator;
        [SerializeField] private string _idleStateName = "Dragon Idle";
        [SerializeField] private string _biteStateName = "MOUTH";
        /// <summary>
        /// Total bite length. The hit window below is clamped into it: 0.15 and 0.45 with 0.6 give
        /// a 0.15 s wind-up, 0.3 s with hitboxes on, and 0.15 s of recovery.
        /// </summary>
        [SerializeField] private float _biteDuration = 0.6f;
        [SerializeField] private float _biteHitStart = 0.15f;
        [SerializeField] private float _biteHitEnd = 0.45f;
        [SerializeField] private BossDamageTrigger[] _biteHitboxes = Array.Empty<BossDamageTrigger>();

        [Header("Fire-from-side")]
        [Tooltip("Left/right side views: use their current scene position as attack position. Fire VFX should be children of each.")]
        [SerializeField] private GameObject _sideViewLeft;
        [SerializeField] private GameObject _sideViewRight;
        [Tooltip("How far back (world X) the dragon starts before moving to attack position. Left = -this, Right = +this.")]
        [SerializeField] private float _moveBackDistance = 2f;
        [Tooltip("Duration to move from back position to attack position.")]
        [SerializeField] private float _approachDuration = 0.5f;
        [Tooltip("Duration to move back from attack position before hiding side dragon.")]
        [SerializeField] private float _retreatDuration = 0.6f;
        /// <summary>
        /// Used for both the back-dragon fade-out at the start of a side attack and the fade back
        /// in at its end.
        /// </summary>
        [SerializeField] private float _fadeOutDuration = 0.4f;
        /// <summary>
        /// Fire hitboxes stay enabled for this long while the flame particles play.
        /// </summary>
        [SerializeField] private float _fireAttackDuration = 2.5f;

        [Header("Side attack sounds")]
        [Tooltip("Optional. If unset, uses AudioSource on this object.")]
        [SerializeField] private AudioSource _sideAttackAudioSource;
        [Tooltip("Played when the side dragon appears (breaking through).")]
        [SerializeField] private AudioClip _sideAttackBreakSound;
        [Tooltip("Played when the flame VFX starts.")]
        [SerializeField] private AudioClip _sideAttackFlameSound;

        [Header("Timing")]
        [Tooltip("Delay before the first attack (back dragon visible).")]
        [SerializeField] private float _initialDelaySeconds = 4f;
        [Tooltip("Brief pause between attacks (seconds).")]
        [SerializeField] private float _idleBetweenAttacks = 1.5f;

        [Header("Health")]
        [SerializeField] private BossHealth _bossHealth;
        [SerializeField] private PlayerHealth _playerHealth;

        [Tooltip("Optional hitboxes to enable during fire attack.")]
        [SerializeField] private BossDamageTrigger[] _fireHitboxes = Array.Empty<BossDamageTrigger>();

        [Header("Lava")]
        [Tooltip("Lava object that rises. Assign in inspector — must be set for lava to run.")]
        [SerializeField] private GameObject _lavaObject;
        /// <summary>
        /// Compared against Random.value after every attack. With 0.35, roughly a third of cycles
        /// add a rise, and that rise holds back the next attack until it ends: about 22 s with the
        /// default 12 s up and 10 s down.
        /// </summary>
        [Range(0f, 1f)]
        [SerializeField] private float _lavaRiseChancePerCycle = 0.35f;
        [Tooltip("How far below (world Y) the lava starts before moving up to its rest position. 0 = no movement, just appear.")]
        [SerializeField] private float _lavaRiseHeight = 2f;
        [Tooltip("Duration for lava to rise (slow and smooth).")]
        [SerializeField] private float _lavaUpDuration = 12f;
        [Tooltip("Duration for lava to go back down before hiding (slow and smooth).")]
        [SerializeField] private float _lavaDownDuration = 10f;

        [Header("Loop")]
        [SerializeField] private bool _startOnEnable = true;
        [SerializeField] private bool _randomizeAttacks = true;

        /// <summary>
        /// Non-null while a fight runs. Update uses it to gate sway, and StopFight uses it to tell
        /// whether a rest position has been captured.
        /// </summary>
        private Coroutine _loopRoutine;
        /// <summary>
        /// True during OnDisable, so StopFight skips toggling objects and sprite alpha while this
        /// component is being disabled. OnEnable clears it.
        /// </summary>
        private bool _isDisabling;
        /// <summary>
        /// Starts at -1, so sequential mode begins at index 0 and random mode has no previous pick
        /// to avoid.
        /// </summary>
        private int _lastAttackIndex = -1;
        /// <summary>
        /// Captured in StartFight; both sway and the restore in StopFight are offsets from it.
        /// </summary>
        private Vector3 _mainViewRestPosition;
        // The side dragon or lava a routine has moved, and the position to put it back at.
        private Transform _movedTransform;
        private Vector3 _movedRestPosition;

        /// <summary>
        /// Fallback lookups: boss health from this object or its parents, player health from any
        /// object in the scene. Awake runs before the first OnEnable, so the subscriptions there
        /// can use these references.
        /// </summary>
        private void Awake()
        {
            if (_bossHealth == null)
            {
                _bossHealth = GetComponentInParent<BossHealth>();
            }

            if (_playerHealth == null)
            {
                _playerHealth = FindObjectOfType<PlayerHealth>();
            }
        }

        private void OnEnable()
        {
            _isDisabling = false;
            if (_bossHealth != null)
            {
                _bossHealth.OnDefeated += HandleBossDefeated;
            }

            if (_playerHealth != null)
            {
                _playerHealth.OnDied += HandlePlayerDied;
            }

            if (_startOnEnable)
            {
                StartFight();
            }
        }

        private void OnDisable()
        {
            _isDisabling = true;
            if (_bossHealth != null)
            {
                _bossHealth.OnDefeated -= HandleBossDefeated;
            }

            if (_playerHealth != null)
            {
                _playerHealth.OnDied -= HandlePlayerDied;
            }

            StopFight();
        }

        /// <summary>
        /// Stops any running fight first, so repeated calls never leave two loops running.
        /// StopFight has already snapped the sway target back to the old rest position, so the
        /// position captured here is a rest position and not a swayed one.
        /// </summary>
        public void StartFight()
        {
            StopFight();
            Transform swayTarget = _mainViewSwayTarget != null ? _mainViewSwayTarget : transform;
            _mainViewRestPosition = swayTarget.position;

            SetMainViewVisible(true);
            SetSideViewsActive(false);
            SetHitboxesActive(_biteHitboxes, false);
            // The lava stays hidden until LavaRiseRoutine shows it.
            if (_lavaObject != null && _lavaObject.activeSelf)
            {
                _lavaObject.SetActive(false);
            }
            _loopRoutine = StartCoroutine(FightLoop());
        }

        /// <summary>
        /// Time.time is scene time, so the sway phase does not restart with the fight. With
        /// defaults, at about 19.6 s the sine nears 1 and the offset reaches +0.3.
        /// </summary>
        private void Update()
        {
            if (_loopRoutine != null && _mainViewSwayAmount > 0f)
            {
                Transform swayTarget = _mainViewSwayTarget != null ? _mainViewSwayTarget : transform;
                float offsetX = Mathf.Sin(Time.time * _mainViewSwaySpeed) * _mainViewSwayAmount;
                float y = _mainViewSwayUseFixedY ? _mainViewSwayFixedY : _mainViewRestPosition.y;
                swayTarget.position = new Vector3(_mainViewRestPosition.x + offsetX, y, _mainViewRestPosition.z);
            }
        }

        public void StopFight()
        {
            // Only a running fight has swayed the target; before the first start the rest position
            // is not captured yet and must not be applied.
            if (_loopRoutine != null)
            {
                StopCoroutine(_loopRoutine);
                _loopRoutine = null;
                Transform swayTarget = _mainViewSwayTarget != null ? _mainViewSwayTarget : transform;
                float restY = _mainViewSwayUseFixedY ? _mainViewSwayFixedY : _mainViewRestPosition.y;
                swayTarget.position = new Vector3(_mainViewRestPosition.x, restY, _mainViewRestPosition.z);
            }

            // A side attack or lava rise cut short leaves its object offset; the next one would read
            // that as its attack position or top.
            if (_movedTransform != null)
            {
                _movedTransform.position = _movedRestPosition;
                _movedTransform = null;
            }

            // The coroutine stop and the position restores above still run during OnDisable; only
            // the visibility and hitbox reset is skipped then.
            if (!_isDisabling)
            {
                SetHitboxesActive(_biteHitboxes, false);
                SetHitboxesActive(_fireHitboxes, false);
                SetMainViewVisible(true);
                SetSideViewsActive(false);
            }
        }

        /// <summary>
        /// With defaults the first attack starts after 4 + 1.5 = 5.5 s. Each cycle yields the
        /// attack coroutine, so attacks never overlap.
        /// </summary>
        private IEnumerator FightLoop()
        {
            yield return new WaitForSeconds(_initialDelaySeconds);
            while (true)
            {
                yield return new WaitForSeconds(_idleBetweenAttacks);
                DragonAttack attack = GetNextAttack();
                if (attack == DragonAttack.Bite)
                {
                    yield return BiteAttack();
                }
                else
                {
                    yield return FireFromSideAttack();
                }

                // The roll happens only after an attack completes. The lava routine blocks the
                // loop until the lava has gone back down.
                if (_lavaObject != null && UnityEngine.Random.value < _lavaRiseChancePerCycle)
                {
                    yield return LavaRiseRoutine();
                }
            }
        }

        /// <summary>
        /// Sequential mode walks -1 → 0 (Bite) → 1 (FireFromSide) → 0 and so on. In random mode,
        /// Random.Range with ints excludes the upper bound, and a roll equal to the last pick is
        /// bumped to the next index. With the two attacks here, only the first pick is random, and
        /// attacks strictly alternate after it.
        /// </summary>
        private DragonAttack GetNextAttack()
        {
            if (!_randomizeAttacks)
            {
                _lastAttackIndex = (_lastAttackIndex + 1) % Attacks.Length;
                return Attacks[_lastAttackIndex];
            }

            int next = UnityEngine.Random.Range(0, Attacks.Length);
            if (Attacks.Length > 1 && next == _lastAttackIndex)
            {
                next = (next + 1) % Attacks.Length;
            }

            _lastAttackIndex = next;
            return Attacks[next];
        }

        /// <summary>
        /// PlayState restarts the bite clip from its beginning. If _biteHitStart is 0.7 with a 0.6
        /// duration, both bounds clamp to 0.6, and the hit window has zero length at the clip's
        /// end.
        /// </summary>
        private IEnumerator BiteAttack()
        {
            PlayState(_biteStateName);
            float hitStart = Mathf.Clamp(_biteHitStart, 0f, _biteDuration);
            float hitEnd = Mathf.Clamp(_biteHitEnd, hitStart, _biteDuration);

            yield return new WaitForSeconds(hitStart);
            SetHitboxesActive(_biteHitboxes, true);
            yield return new WaitForSeconds(hitEnd - hitStart);
            SetHitboxesActive(_biteHitboxes, false);
            yield return new WaitForSeconds(_biteDuration - hitEnd);

            PlayState(_idleStateName);
        }

        /// <summary>
        /// The side is rolled fresh on every attack, with no memory of the last side. If the chosen
        /// side is unassigned, the main view is reset and the attack ends without fading anything.
        /// </summary>
        private IEnumerator FireFromSideAttack()
        {
            bool useLeft = UnityEngine.Random.value < 0.5f;
            GameObject sideView = useLeft ? _sideViewLeft : _sideViewRight;
            if (sideView == null)
            {
                SetMainViewVisible(true);
                PlayState(_idleStateName);
                yield break;
            }

            // Reads the side view's current position as its attack position. This relies on every
            // exit path leaving it there: the snap after the retreat, or the restore in StopFight.
            Vector3 attackPosition = sideView.transform.position;
            // Pushes the start point outward: an attack position at x = -5 on the left with
            // distance 2 gives a back position at x = -7.
            float dir = useLeft ? -_moveBackDistance : _moveBackDistance;
            Vector3 backPosition = attackPosition + new Vector3(dir, 0f, 0f);
            // Recorded before any movement, so a stop at any later yield returns the side view to
            // its attack position.
            _movedTransform = sideView.transform;
            _movedRestPosition = attackPosition;

            // Phase 1: back dragon fades out
            yield return FadeSprites(_mainViewSprites, 1f, 0f, _fadeOutDuration);

            // Keep back dragon hidden until sideView appears, then move side dragon to back and bring it in
            sideView.transform.position = backPosition;
            if (!sideView.activeSelf)
            {
                sideView.SetActive(true);
            }

            PlaySideAttackSound(_sideAttackBreakSound);

            // SmoothStep eases both ends. At a quarter of the duration t = 0.25 maps to about
            // 0.156; at half it maps to 0.5.
            float approachElapsed = 0f;
            while (approachElapsed < _approachDuration)
            {
                approachElapsed += Time.deltaTime;
                float t = Mathf.Clamp01(approachElapsed / _approachDuration);
                t = SmoothStep(t);
                sideView.transform.position = Vector3.Lerp(backPosition, attackPosition, t);
                yield return null;
            }
            // Covers a zero or negative duration, where the loop never runs and the view would
            // otherwise stay at the back position.
            sideView.transform.position = attackPosition;

            // The true argument also collects particle systems on inactive children. Clear before
            // Play restarts each effect from empty.
            ParticleSystem[] particles = sideView.GetComponentsInChildren<ParticleSystem>(true);
            foreach (var ps in particles)
            {
                ps.Clear(true);
                ps.Play(true);
            }
            PlaySideAttackSound(_sideAttackFlameSound);

            SetHitboxesActive(_fireHitboxes, true);
            yield return new WaitForSeconds(_fireAttackDuration);
            SetHitboxesActive(_fireHitboxes, false);

            // StopEmitting lets existing flame particles finish on their own while the dragon
            // retreats.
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
            // Snaps back to the attack position just before hiding, so the jump is not seen and
            // the next attack reads the right start. Nothing is left to restore, so the record is
            // cleared.
            sideView.transform.position = attackPosition;
            _movedTransform = null;
            if (sideView.activeSelf)
            {
                sideView.SetActive(false);
            }

            // Fades from 0 back to full alpha over the same duration used for the fade-out.
            yield return FadeSprites(_mainViewSprites, 0f, 1f, _fadeOutDuration);
            PlayState(_idleStateName);
        }

        /// <summary>
        /// The lava's current position is its top. With top y = 0 and height 2, it is placed at y =
        /// -2, rises to 0 over the up duration, and sinks back to -2. It is then returned to the
        /// top and hidden, so the next rise reads the same top.
        /// </summary>
        private IEnumerator LavaRiseRoutine()
        {
            if (_lavaObject == null)
            {
                yield break;
            }

            Vector3 topPosition = _lavaObject.transform.position;
            float startY = topPosition.y - _lavaRiseHeight;
            _movedTransform = _lavaObject.transform;
            _movedRestPosition = topPosition;
            _lavaObject.transform.position = new Vector3(topPosition.x, startY, topPosition.z);
            if (!_lavaObject.activeSelf)
            {
                _lavaObject.SetActive(true);
            }

            float elapsed = 0f;
            while (elapsed < _lavaUpDuration)
            {
                elapsed += Time.deltaTime;
                float t = Mathf.Clamp01(elapsed / _lavaUpDuration);
                t = SmoothStep(t);
                float y = Mathf.Lerp(startY, topPosition.y, t);
                _lavaObject.transform.position = new Vector3(topPosition.x, y, topPosition.z);
                yield return null;
            }
            _lavaObject.transform.position = topPosition;

            elapsed = 0f;
            while (elapsed < _lavaDownDuration)
            {
                elapsed += Time.deltaTime;
                float t = Mathf.Clamp01(elapsed / _lavaDownDuration);
                t = SmoothStep(t);
                float y = Mathf.Lerp(topPosition.y, startY, t);
                _lavaObject.transform.position = new Vector3(topPosition.x, y, topPosition.z);
                yield return null;
            }

            // Returns the lava to its top while hidden, so the next rise measures from the same
            // position.
            _lavaObject.transform.position = topPosition;
            _movedTransform = null;
            if (_lavaObject != null && _lavaObject.activeSelf)
            {
                _lavaObject.SetActive(false);
            }
        }

        /// <summary>
        /// Computes 3t² − 2t³. It maps 0 to 0, 0.5 to 0.5 and 1 to 1, with zero slope at both ends;
        /// for example 0.25 gives 0.15625.
        /// </summary>
        private static float SmoothStep(float t)
        {
            return t * t * (3f - 2f * t);
        }

        /// <summary>
        /// Keeps each sprite's RGB and drives only alpha, with an ease-in curve t². Halfway through
        /// a 1 → 0 fade, t is 0.25 and alpha is 0.75. Null entries are skipped, and a final pass
        /// sets alpha exactly to toA.
        /// </summary>
        private IEnumerator FadeSprites(SpriteRenderer[] sprites, float fromA, float toA, float duration)
        {
            if (sprites == null || sprites.Length == 0 || duration <= 0f)
            {
                yield break;
            }

            Color[] fullColors = new Color[sprites.Length];
            for (int i = 0; i < sprites.Length; i++)
            {
                if (sprites[i] != null)
                {
                    Color c = sprites[i].color;
                    fullColors[i] = new Color(c.r, c.g, c.b, 1f);
                }
            }

            float elapsed = 0f;
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                float t = Mathf.Clamp01(elapsed / duration);
                t = t * t;
                float a = Mathf.Lerp(fromA, toA, t);
                for (int i = 0; i < sprites.Length; i++)
                {
                    if (sprites[i] != null)
                    {
                        Color c = fullColors[i];
                        sprites[i].color = new Color(c.r, c.g, c.b, a);
                    }
                }

                yield return null;
            }

            for (int i = 0; i < sprites.Length; i++)
            {
                if (sprites[i] != null)
                {
                    sprites[i].color = new Color(fullColors[i].r, fullColors[i].g, fullColors[i].b, toA);
                }
            }
        }

        /// <summary>
        /// Changes visibility at once, with no fade. The root is toggled only when its state
        /// differs, and sprite alpha is set to 0 or 1 while keeping each colour.
        /// </summary>
        private void SetMainViewVisible(bool visible)
        {
            if (_mainViewRoot != null && _mainViewRoot.activeSelf != visible)
            {
                _mainViewRoot.SetActive(visible);
            }

            float alpha = visible ? 1f : 0f;
            if (_mainViewSprites != null)
            {
                for (int i = 0; i < _mainViewSprites.Length; i++)
                {
                    if (_mainViewSprites[i] != null)
                    {
                        Color c = _mainViewSprites[i].color;
                        _mainViewSprites[i].color = new Color(c.r, c.g, c.b, alpha);
                    }
                }
            }
        }

        /// <summary>
        /// Toggles each side view only when its active state differs from the requested one.
        /// </summary>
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
        /// Plays on layer 0 from normalized time 0, so the state restarts even if it is already
        /// playing. Does nothing when there is no animator or the name is empty.
        /// </summary>
        private void PlayState(string stateName)
        {
            if (_animator == null || string.IsNullOrEmpty(stateName))
            {
                return;
            }

            _animator.Play(stateName, 0, 0f);
        }

        /// <summary>
        /// Uses the assigned source, then an AudioSource on this object, and finally a temporary
        /// one-shot at this object's position.
        /// </summary>
        private void PlaySideAttackSound(AudioClip clip)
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

        private void HandleBossDefeated()
        {
            StopFight();
        }

        private void HandlePlayerDied()
        {
            StopFight();
        }

        /// <summary>
        /// Toggles only each trigger component's enabled flag; the GameObjects themselves stay
        /// active.
        /// </summary>
        private void SetHitboxesActive(BossDamageTrigger[] hitboxes, bool active)
        {
            if (hitboxes == null)
            {
                return;
            }

            for (int i = 0; i < hitboxes.Length; i++)
            {
                if (hitboxes[i] != null)
                {
                    hitboxes[i].enabled = active;
                }
            }
        }
    }
}
