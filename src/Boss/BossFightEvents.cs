/*
 * Static event hub that lets boss objects signal feedback listeners without holding references to
 * them. Gameplay code calls a Notify method with the world position of the event's source, and
 * every subscriber to the matching event receives that position. The events are static and outlive
 * objects and scenes, so each subscriber must remove its handler when it goes away.
 */
using System;
using UnityEngine;

namespace EvroDor.Boss
{
    // Static event hub so FEEL can react without
    // direct references from every boss object. Payload = world position of the
    // event source; FEEL uses it for distance-based intensity.
    public static class BossFightEvents
    {
        /// <summary>
        /// Every event carries only a Vector3, which BossFeelHub uses as the feedback position and
        /// for distance-based intensity.
        /// </summary>
        public static event Action<Vector3> OnPlayerHitByBoss;
        public static event Action<Vector3> OnBossAttack1;
        public static event Action<Vector3> OnBossAttack2;
        public static event Action<Vector3> OnBossAttack3Swipe;
        public static event Action<Vector3> OnBossPillarTriggered;
        public static event Action<Vector3> OnBossHide;
        public static event Action<Vector3> OnBossShow;
        public static event Action<Vector3> OnMiddleFingerRise;
        public static event Action<Vector3> OnMiddleFingerHide;

        /// <summary>
        /// Because of the null-conditional invoke, a notify with no subscribers does nothing.
        /// </summary>
        public static void NotifyPlayerHit(Vector3 position)              => OnPlayerHitByBoss?.Invoke(position);
        public static void NotifyBossAttack1(Vector3 position)            => OnBossAttack1?.Invoke(position);
        public static void NotifyBossAttack2(Vector3 position)            => OnBossAttack2?.Invoke(position);
        public static void NotifyBossAttack3Swipe(Vector3 position)       => OnBossAttack3Swipe?.Invoke(position);
        public static void NotifyBossPillarTriggered(Vector3 position)    => OnBossPillarTriggered?.Invoke(position);
        public static void NotifyBossHide(Vector3 position)               => OnBossHide?.Invoke(position);
        public static void NotifyBossShow(Vector3 position)               => OnBossShow?.Invoke(position);
        public static void NotifyMiddleFingerRise(Vector3 position)       => OnMiddleFingerRise?.Invoke(position);
        public static void NotifyMiddleFingerHide(Vector3 position)       => OnMiddleFingerHide?.Invoke(position);
    }
}
