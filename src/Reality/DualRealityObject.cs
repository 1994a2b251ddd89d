/*
 * Swaps between a real and a fantasy visual root to match GameManager's reality state, and can
 * briefly force the real visuals while in Fantasy. OnEnable subscribes to the static reality
 * event, registers with the GameManager and optionally syncs. OnDisable undoes both and stops any
 * running flicker. FlickerReal and the reality event both write the same two roots, so the most
 * recent call decides what is shown.
 */
using System.Collections;
using EvroDor.Core;
using UnityEngine;

namespace EvroDor.Reality
{
    public sealed class DualRealityObject : MonoBehaviour
    {
        [Header("Visual Roots")]
        [SerializeField] private GameObject _realVisuals;
        [SerializeField] private GameObject _fantasyVisuals;

        [Header("Behavior")]
        [Tooltip("If true, applies current reality immediately on enable.")]
        [SerializeField] private bool _syncOnEnable = true;

        /// <summary>
        /// Holds the running flicker so that a new FlickerReal call or OnDisable can stop it. The
        /// routine resets it to null when it finishes.
        /// </summary>
        private Coroutine _flickerCoroutine;

        private void OnEnable()
        {
            GameManager.OnRealityChange += HandleRealityChanged;

            if (GameManager.Instance != null)
            {
                GameManager.Instance.Register(this);

                if (_syncOnEnable)
                {
                    Apply(GameManager.Instance.CurrentState);
                }
            }
        }

        private void OnDisable()
        {
            GameManager.OnRealityChange -= HandleRealityChanged;

            if (GameManager.Instance != null)
            {
                GameManager.Instance.Unregister(this);
            }

            if (_flickerCoroutine != null)
            {
                StopCoroutine(_flickerCoroutine);
                _flickerCoroutine = null;
            }
        }

        private void HandleRealityChanged(RealityState state)
        {
            Apply(state);
        }

        private void Apply(RealityState state)
        {
            var isReal = state == RealityState.Real;

            if (_realVisuals != null)
            {
                _realVisuals.SetActive(isReal);
            }

            if (_fantasyVisuals != null)
            {
                _fantasyVisuals.SetActive(!isReal);
            }
        }

        /// <summary>
        /// Acts only while the object is active, a GameManager exists and the state is Fantasy.
        /// Calling again mid-flicker restarts the timer instead of stacking routines.
        /// </summary>
        public void FlickerReal(float durationSeconds)
        {
            if (!isActiveAndEnabled)
            {
                return;
            }

            if (GameManager.Instance == null)
            {
                return;
            }

            if (GameManager.Instance.CurrentState != RealityState.Fantasy)
            {
                return;
            }

            if (_flickerCoroutine != null)
            {
                StopCoroutine(_flickerCoroutine);
            }

            _flickerCoroutine = StartCoroutine(FlickerRoutine(durationSeconds));
        }

        private IEnumerator FlickerRoutine(float durationSeconds)
        {
            if (_realVisuals != null)
            {
                _realVisuals.SetActive(true);
            }

            if (_fantasyVisuals != null)
            {
                _fantasyVisuals.SetActive(false);
            }

            // The 0.01 s floor means a zero or negative duration still waits at least that long
            // before restoring.
            yield return new WaitForSeconds(Mathf.Max(0.01f, durationSeconds));

            if (GameManager.Instance != null)
            {
                // Re-reads the current state instead of assuming Fantasy, since reality may have
                // toggled during the wait.
                Apply(GameManager.Instance.CurrentState);
            }
            else
            {
                // Fall back to Fantasy-safe default.
                if (_realVisuals != null)
                {
                    _realVisuals.SetActive(false);
                }

                if (_fantasyVisuals != null)
                {
                    _fantasyVisuals.SetActive(true);
                }
            }

            _flickerCoroutine = null;
        }
    }
}
