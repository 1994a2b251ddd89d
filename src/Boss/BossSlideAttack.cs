/*
 * Moves a hand transform once from a start local position to an end local position over a set
 * time, then can hide this GameObject. On Awake it adds a BossDamageTrigger and a Rigidbody2D to
 * the hand if either is missing.
 */
using System.Collections;
using UnityEngine;

namespace EvroDor.Boss
{
    public sealed class BossSlideAttack : MonoBehaviour
    {
        [SerializeField] private Transform _hand;
        [SerializeField] private Vector3 _startLocalPosition = new Vector3(-12f, -2f, 0f);
        [SerializeField] private Vector3 _endLocalPosition = new Vector3(12f, -2f, 0f);
        [SerializeField] private float _slideDuration = 1.5f;
        [SerializeField] private bool _disableOnComplete = true;

        private Coroutine _slideRoutine;

        private void Reset()
        {
            // When the component is added or reset in the editor, the hand defaults to this
            // object's own transform.
            _hand = transform;
        }

        private void Awake()
        {
            EnsureHandCanDealDamage();
        }

        // Makes sure the hand has a damage trigger + kinematic rigidbody.
        private void EnsureHandCanDealDamage()
        {
            if (_hand == null) return;

            var handObject = _hand.gameObject;

            if (handObject.GetComponent<BossDamageTrigger>() == null)
            {
                handObject.AddComponent<BossDamageTrigger>();
            }

            // An existing Rigidbody2D is left as it is. A new one is made kinematic with no
            // gravity and continuous collision detection, so the scripted motion drives it.
            if (handObject.GetComponent<Rigidbody2D>() == null)
            {
                var body = handObject.AddComponent<Rigidbody2D>();
                body.bodyType = RigidbodyType2D.Kinematic;
                body.gravityScale = 0f;
                body.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
            }
        }

        public void StartSlide()
        {
            if (_hand == null) return;

            if (_slideRoutine != null)
            {
                StopCoroutine(_slideRoutine);
            }

            // The object is activated before the coroutine starts because Unity cannot start a
            // coroutine on an inactive GameObject.
            gameObject.SetActive(true);
            _slideRoutine = StartCoroutine(SlideOnce());
        }

        private IEnumerator SlideOnce()
        {
            _hand.localPosition = _startLocalPosition;

            float t = 0f;
            while (t < _slideDuration)
            {
                t += Time.deltaTime;
                // The 0.01 floor prevents division by zero. With a duration of 1.5 and t = 0.75, a
                // is 0.5, which puts the hand at the default midpoint (0, -2, 0).
                float a = Mathf.Clamp01(t / Mathf.Max(0.01f, _slideDuration));
                _hand.localPosition = Vector3.Lerp(_startLocalPosition, _endLocalPosition, a);
                yield return null;
            }

            // With a duration of zero or less, the loop never runs and the hand jumps straight to
            // the end here.
            _hand.localPosition = _endLocalPosition;

            if (_disableOnComplete)
            {
                gameObject.SetActive(false);
            }

            _slideRoutine = null;
        }

        public float SlideDuration => _slideDuration;
    }
}
