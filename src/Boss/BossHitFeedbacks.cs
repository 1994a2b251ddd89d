/*
 * Plays one MMFeedbacks preset each time BossFightEvents reports that the player was hit. It
 * subscribes while enabled and unsubscribes when disabled.
 */
using MoreMountains.Feedbacks;
using UnityEngine;

namespace EvroDor.Boss
{
    public sealed class BossHitFeedbacks : MonoBehaviour
    {
        [SerializeField] private MMFeedbacks _onPlayerHit;

        [Tooltip("Optional position source (e.g. Main Camera) for distance-based intensity.")]
        [SerializeField] private Transform _listenerPosition;

        private void OnEnable()
        {
            BossFightEvents.OnPlayerHitByBoss += HandlePlayerHit;
        }

        private void OnDisable()
        {
            BossFightEvents.OnPlayerHitByBoss -= HandlePlayerHit;
        }

        private void HandlePlayerHit(Vector3 position)
        {
            if (_onPlayerHit == null) return;
            // Intensity is 1 at the listener, 0.5 at five units away and 0 from ten units on. It
            // is 1 whenever no listener is set.
            _onPlayerHit.PlayFeedbacks(position, IntensityAt(position), forceRestart: false);
        }

        private float IntensityAt(Vector3 position)
        {
            if (_listenerPosition == null) return 1f;
            float distance = Vector3.Distance(_listenerPosition.position, position);
            return Mathf.Clamp01(1f - distance * 0.1f); // nearer = stronger feedback
        }
    }
}
