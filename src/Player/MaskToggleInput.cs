/*
 * Polls the legacy Input system each frame for the configured key. On a press, it asks the
 * GameManager singleton to toggle reality, then plays the optional feedbacks.
 */
using EvroDor.Core;
using MoreMountains.Feedbacks;
using UnityEngine;

namespace EvroDor.Player
{
    public sealed class MaskToggleInput : MonoBehaviour
    {
        [Header("Input (legacy fallback)")]
        [SerializeField] private KeyCode _fallbackKey = KeyCode.E;

        [Header("Feel Hooks (optional)")]
        [SerializeField] private MMFeedbacks _onToggleFeedbacks;

        private void Update()
        {
            // Without a GameManager instance no toggle happens, so key presses in such a scene are
            // dropped, not queued.
            if (GameManager.Instance == null)
            {
                return;
            }

            if (!WasTogglePressedThisFrame())
            {
                return;
            }

            GameManager.Instance.ToggleReality();

            if (_onToggleFeedbacks != null)
            {
                _onToggleFeedbacks.PlayFeedbacks();
            }
        }

        private bool WasTogglePressedThisFrame()
        {
            return Input.GetKeyDown(_fallbackKey);
        }
    }
}
