/*
 * Routes each boss-fight event from BossFightEvents to its own MMFeedbacks preset, which is set in
 * the Inspector. OnEnable subscribes one handler per event and OnDisable removes those same
 * handlers, so the hub reacts only while it is enabled. Each handler passes the event position to
 * Play. Play skips empty slots and scales the feedback's strength by the distance from an optional
 * listener transform.
 */
using MoreMountains.Feedbacks;
using UnityEngine;

namespace EvroDor.Boss
{
    // GameManager-style feedback coordinator: one place subscribes to all boss events
    // and fires the right MMFeedbacks. Attach to a Boss-side GameObject.
    // Put your MMFeedbacks PRESETS here, not spammed on every bullet.
    public sealed class BossFeelHub : MonoBehaviour
    {
        /// <summary>
        /// Any slot may be left empty, and Play then ignores that event.
        /// </summary>
        [Header("Boss Attacks")]
        [SerializeField] private MMFeedbacks _onAttack1;
        [SerializeField] private MMFeedbacks _onAttack2;
        [SerializeField] private MMFeedbacks _onAttack3Swipe;

        [Header("Pillar / Middle Finger")]
        [SerializeField] private MMFeedbacks _onPillarTriggered;
        [SerializeField] private MMFeedbacks _onBossHide;
        [SerializeField] private MMFeedbacks _onBossShow;
        [SerializeField] private MMFeedbacks _onFingerRise;
        [SerializeField] private MMFeedbacks _onFingerHide;

        [Header("Player Hit")]
        [SerializeField] private MMFeedbacks _onPlayerHit;

        [Header("Optional position source (for distance-based intensity)")]
        [SerializeField] private Transform _listenerPosition;

        private void OnEnable()
        {
            // These subscriptions must match the removals in OnDisable one for one. A handler
            // added without its removal would stay on the static event after this object is
            // disabled or destroyed.
            BossFightEvents.OnBossAttack1 += HandleAttack1;
            BossFightEvents.OnBossAttack2 += HandleAttack2;
            BossFightEvents.OnBossAttack3Swipe += HandleAttack3;
            BossFightEvents.OnBossPillarTriggered += HandlePillar;
            BossFightEvents.OnBossHide += HandleBossHide;
            BossFightEvents.OnBossShow += HandleBossShow;
            BossFightEvents.OnMiddleFingerRise += HandleFingerRise;
            BossFightEvents.OnMiddleFingerHide += HandleFingerHide;
            BossFightEvents.OnPlayerHitByBoss += HandlePlayerHit;
        }

        private void OnDisable()
        {
            BossFightEvents.OnBossAttack1 -= HandleAttack1;
            BossFightEvents.OnBossAttack2 -= HandleAttack2;
            BossFightEvents.OnBossAttack3Swipe -= HandleAttack3;
            BossFightEvents.OnBossPillarTriggered -= HandlePillar;
            BossFightEvents.OnBossHide -= HandleBossHide;
            BossFightEvents.OnBossShow -= HandleBossShow;
            BossFightEvents.OnMiddleFingerRise -= HandleFingerRise;
            BossFightEvents.OnMiddleFingerHide -= HandleFingerHide;
            BossFightEvents.OnPlayerHitByBoss -= HandlePlayerHit;
        }

        private void HandleAttack1(Vector3 pos) => Play(_onAttack1, pos);
        private void HandleAttack2(Vector3 pos) => Play(_onAttack2, pos);
        private void HandleAttack3(Vector3 pos) => Play(_onAttack3Swipe, pos);
        private void HandlePillar(Vector3 pos) => Play(_onPillarTriggered, pos);
        private void HandleBossHide(Vector3 pos) => Play(_onBossHide, pos);
        private void HandleBossShow(Vector3 pos) => Play(_onBossShow, pos);
        private void HandleFingerRise(Vector3 pos) => Play(_onFingerRise, pos);
        private void HandleFingerHide(Vector3 pos) => Play(_onFingerHide, pos);
        private void HandlePlayerHit(Vector3 pos) => Play(_onPlayerHit, pos);

        private void Play(MMFeedbacks feedbacks, Vector3 pos)
        {
            if (feedbacks == null) return;
            // The event position is passed on so position-aware feedbacks play at the source, and
            // the distance-based value becomes the feedback intensity.
            feedbacks.PlayFeedbacks(pos, IntensityAt(pos), forceRestart: false);
        }

        private float IntensityAt(Vector3 position)
        {
            if (_listenerPosition == null) return 1f;
            float distance = Vector3.Distance(_listenerPosition.position, position);
            // Intensity drops by 0.1 per world unit: it is 1 at distance 0 and 0.6 at distance 4,
            // and it is clamped to 0 at distance 10 or more.
            return Mathf.Clamp01(1f - distance * 0.1f);
        }
    }
}
