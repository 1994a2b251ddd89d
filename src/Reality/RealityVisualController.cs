/*
 * For the active reality, shows its world root and enables its volume behaviour, while hiding and
 * disabling those of the other. An entry feedback plays only on live reality changes. The initial
 * sync in OnEnable passes playFeedbacks false, so enabling the object or loading a scene does not
 * fire a transition effect. The static GameManager event passes true.
 */
using EvroDor.Core;
using MoreMountains.Feedbacks;
using UnityEngine;

namespace EvroDor.Reality
{
    public sealed class RealityVisualController : MonoBehaviour
    {
        [Header("World Roots (optional)")]
        [SerializeField] private GameObject _realWorldRoot;
        [SerializeField] private GameObject _fantasyWorldRoot;

        [Header("Volumes (optional)")]
        [Tooltip("Assign a URP Volume here (or any Behaviour you want to enable/disable per reality).")]
        [SerializeField] private Behaviour _realWorldVolume;
        [Tooltip("Assign a URP Volume here (or any Behaviour you want to enable/disable per reality).")]
        [SerializeField] private Behaviour _fantasyWorldVolume;

        [Header("Feel Hooks (optional)")]
        [SerializeField] private MMFeedbacks _onEnterRealFeedbacks;
        [SerializeField] private MMFeedbacks _onEnterFantasyFeedbacks;

        [Header("Behavior")]
        [SerializeField] private bool _syncOnEnable = true;

        private void OnEnable()
        {
            GameManager.OnRealityChange += HandleRealityChanged;

            if (_syncOnEnable && GameManager.Instance != null)
            {
                Apply(GameManager.Instance.CurrentState, playFeedbacks: false);
            }
        }

        private void OnDisable()
        {
            GameManager.OnRealityChange -= HandleRealityChanged;
        }

        private void HandleRealityChanged(RealityState state)
        {
            Apply(state, playFeedbacks: true);
        }

        /// <summary>
        /// Every reference is optional and checked for null. Any state other than Real counts as
        /// fantasy for roots, volumes and feedbacks.
        /// </summary>
        private void Apply(RealityState state, bool playFeedbacks)
        {
            var isReal = state == RealityState.Real;

            if (_realWorldRoot != null)
            {
                _realWorldRoot.SetActive(isReal);
            }

            if (_fantasyWorldRoot != null)
            {
                _fantasyWorldRoot.SetActive(!isReal);
            }

            if (_realWorldVolume != null)
            {
                _realWorldVolume.enabled = isReal;
            }

            if (_fantasyWorldVolume != null)
            {
                _fantasyWorldVolume.enabled = !isReal;
            }

            // Visual state is applied before this return, so skipping feedbacks never leaves roots
            // or volumes out of step.
            if (!playFeedbacks)
            {
                return;
            }

            // Only the feedback for the reality being entered plays; e.g. switching to Fantasy
            // plays _onEnterFantasyFeedbacks and leaves the real ones untouched.
            if (isReal)
            {
                if (_onEnterRealFeedbacks != null)
                {
                    _onEnterRealFeedbacks.PlayFeedbacks();
                }
            }
            else
            {
                if (_onEnterFantasyFeedbacks != null)
                {
                    _onEnterFantasyFeedbacks.PlayFeedbacks();
                }
            }
        }
    }
}
