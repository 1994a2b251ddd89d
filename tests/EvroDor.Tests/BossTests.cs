using System.Collections.Generic;
using EvroDor.Boss;
using EvroDor.Player;
using EvroDor.UI;
using MoreMountains.Feedbacks;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace EvroDor.Tests
{
    public sealed class BossTests : GameTest
    {
        [Fact]
        public void ReceiverHitsOncePerSwingAndOnClicksWithinItsCooldown()
        {
            Load(1);
            var boss = Find<Boss1Controller>();
            boss.StopFight();
            var health = boss.GetComponent<BossHealth>();
            var player = Find<PlayerController2D>();
            // Only the receiver deals damage here.
            player.GetComponentInChildren<PlayerAttackHitbox>().enabled = false;
            // Standing at the boss's x at height 0.5 puts the player in reach of the receiver,
            // which the later move to x = -6 takes away.
            player.transform.position = new Vector3(boss.transform.position.x, 0.5f, 0f);
            EngineHost.Step(3);

            // Each tap followed by 0.6 s gives exactly one 10-point hit, 100 to 90 and then 80, so
            // a swing spanning many frames still hits once.
            Tap(KeyCode.Mouse0);
            EngineHost.StepSeconds(0.6f);
            Assert.Equal(90f, health.CurrentHealth);
            Tap(KeyCode.Mouse0);
            EngineHost.StepSeconds(0.6f);
            Assert.Equal(80f, health.CurrentHealth);

            // With _useInputClick on, the click itself hits: two back-to-back taps cost only 10
            // (80 to 70) because the second falls in the cooldown, and after 0.2 s a tap hits
            // again (60).
            EngineHost.Set(boss.GetComponent<BossAttackReceiver>(), "_useInputClick", true);
            Tap(KeyCode.Mouse0);
            Tap(KeyCode.Mouse0);
            Assert.Equal(70f, health.CurrentHealth);
            EngineHost.StepSeconds(0.2f);
            Tap(KeyCode.Mouse0);
            Assert.Equal(60f, health.CurrentHealth);

            // At x = -6 a tap no longer damages, so health stays at 60.
            player.transform.position = new Vector3(-6f, 0.5f, 0f);
            EngineHost.Step(3);
            Tap(KeyCode.Mouse0);
            Assert.Equal(60f, health.CurrentHealth);
        }

        [Fact]
        public void BossHealthEventsDefeatOnceHealBackAndHudFollows()
        {
            Load(1);
            Find<Boss1Controller>().StopFight();
            var health = Find<BossHealth>();
            var slider = Named(Find<BossHealthHUD>(), "BossHealthBar").GetComponent<Slider>();
            var changes = new List<float>();
            int damaged = 0, defeated = 0;
            health.OnHealthChanged += (current, max) => changes.Add(current);
            health.OnDamaged += () => damaged++;
            health.OnDefeated += () => defeated++;

            // Worked trace: 0 damage raises no event, 30 leaves 70, 500 clamps to 0 and defeats,
            // and 5 more at 0 raises nothing, so damaged is 2 and defeated 1; healing 20 revives
            // to 20 and 20 more damage defeats a second time.
            health.TakeDamage(0f);
            health.TakeDamage(30f);
            Assert.Equal(70f, slider.value);
            health.TakeDamage(500f);
            health.TakeDamage(5f);
            Assert.Equal(1, defeated);
            Assert.Equal(2, damaged);
            health.Heal(20f);
            health.TakeDamage(20f);
            Assert.Equal(2, defeated);
            // A current value above the new maximum is clamped to it: 150 becomes 120, so the last
            // reported change, slider maximum and slider value are all 120.
            health.SetHealth(150f, 120f);
            Assert.Equal(new[] { 70f, 0f, 20f, 0f, 120f }, changes);
            Assert.Equal(120f, slider.maxValue);
            Assert.Equal(120f, slider.value);
        }

        [Fact]
        public void Boss1RunsItsAttacksInOrderAndTheFingerRisesEveryThirdHit()
        {
            Load(1);
            var boss = Find<Boss1Controller>();
            var bossHealth = boss.GetComponent<BossHealth>();
            var player = Find<PlayerHealth>();
            var hitbox = Named(boss, "Attack1Hitbox0").GetComponent<BossDamageTrigger>();
            var slide = Named(boss, "SlideHand");
            var finger = Named(boss, "MiddleFinger");
            // Projectiles fall on the player, who stands clear of the attack-1 hitboxes.
            EngineHost.Set(Find<BossProjectileSpawner>(), "_minX", -6f);
            EngineHost.Set(Find<BossProjectileSpawner>(), "_maxX", -6f);
            // Turning off randomizing fixes the sequence this test times: the attack-1 hitbox,
            // then projectiles, then the slide hand.
            EngineHost.Set(boss, "_randomizeAttacks", false);
            boss.StartFight();

            // At 0.8 s attack 1's hitbox is live and no projectile exists yet; by 4 s the hitbox
            // is off and projectiles have spawned, and by 5 s they have hurt the player.
            EngineHost.StepSeconds(0.8f);
            Assert.True(hitbox.enabled);
            Assert.Null(Find<BossProjectile>());
            EngineHost.StepSeconds(3.2f);
            Assert.False(hitbox.enabled);
            Assert.NotNull(Find<BossProjectile>());
            EngineHost.StepSeconds(1f);
            Assert.True(player.CurrentHealth < 100f);
            var afterProjectiles = player.CurrentHealth;
            // Two hits leave the count below three, so at 8 s the slide shows without the finger
            // and has hurt the player by 10 s.
            bossHealth.TakeDamage(1f);
            bossHealth.TakeDamage(1f);
            EngineHost.StepSeconds(3f);
            Assert.True(slide.activeSelf);
            Assert.False(finger.activeSelf);
            EngineHost.StepSeconds(2f);
            Assert.True(player.CurrentHealth < afterProjectiles);
            Assert.False(slide.activeSelf);

            // The third hit arms the finger for the next attack 3 only.
            bossHealth.TakeDamage(1f);
            var fingerTop = float.MinValue;
            var fingerShown = false;
            // Runs at most 720 frames, stopping once the next slide shows, and records whether the
            // finger appeared and its highest y; the finger must have risen 3 units above where it
            // ends and be hidden again.
            for (var i = 0; i < 60 * 12 && !slide.activeSelf; i++)
            {
                EngineHost.Step();
                fingerShown |= finger.activeSelf;
                fingerTop = Mathf.Max(fingerTop, finger.transform.position.y);
            }
            Assert.True(fingerShown);
            Assert.Equal(3f, fingerTop - finger.transform.position.y, 2);
            Assert.False(finger.activeSelf);
            Assert.True(slide.activeSelf);

            boss.StopFight();
            // After StopFight, 8 s pass with the hitbox staying off and every projectile gone.
            EngineHost.StepSeconds(8f);
            Assert.False(hitbox.enabled);
            Assert.Null(Find<BossProjectile>());
        }

        [Fact]
        public void FeelHubPlaysEachEventAtItsPositionWithDistanceFalloff()
        {
            Load(1);
            Find<Boss1Controller>().StopFight();
            var hub = Find<BossFeelHub>();
            var hitFeedbacks = Named(Find<BossHitFeedbacks>(), "HitFeedbacks").GetComponent<MMFeedbacks>();

            // The listener stands at (0, 3): 4 units away gives 0.6, 20 gives 0.
            BossFightEvents.NotifyBossAttack1(new Vector3(4f, 3f, 0f));
            BossFightEvents.NotifyMiddleFingerRise(new Vector3(0f, 23f, 0f));
            // The player hit at the listener itself plays at 1 and also fires HitFeedbacks once,
            // while attack 2, never raised, has no plays.
            BossFightEvents.NotifyPlayerHit(new Vector3(0f, 3f, 0f));
            var attack1 = EngineHost.Plays(Named(hub, "_onAttack1").GetComponent<MMFeedbacks>());
            Assert.Equal(1, attack1.plays);
            Assert.Equal(new Vector3(4f, 3f, 0f), attack1.position);
            Assert.Equal(0.6f, attack1.intensity, 3);
            Assert.Equal(0f, EngineHost.Plays(Named(hub, "_onFingerRise").GetComponent<MMFeedbacks>()).intensity);
            Assert.Equal(1f, EngineHost.Plays(Named(hub, "_onPlayerHit").GetComponent<MMFeedbacks>()).intensity);
            Assert.Equal(1, EngineHost.Plays(hitFeedbacks).plays);
            Assert.Equal(0, EngineHost.Plays(Named(hub, "_onAttack2").GetComponent<MMFeedbacks>()).plays);

            // A disabled hub ignores events, so attack 1 stays at one play.
            hub.enabled = false;
            BossFightEvents.NotifyBossAttack1(Vector3.zero);
            Assert.Equal(1, EngineHost.Plays(Named(hub, "_onAttack1").GetComponent<MMFeedbacks>()).plays);
        }

        [Fact]
        public void DefeatingEachBossLoadsTheNextLevelAndTheNpcReturnsToTheMenu()
        {
            Load(1);
            // Each defeat loads the next scene between 0.9 and 1.1 s later: 1 to 2, 2 to 3, and
            // from 3 the NPC loader goes back to 0.
            foreach (var next in new[] { 2, 3, 0 })
            {
                Find<BossHealth>().TakeDamage(1000f);
                EngineHost.StepSeconds(0.9f);
                Assert.NotEqual(next, SceneManager.GetActiveScene().buildIndex);
                EngineHost.StepSeconds(0.2f);
                Assert.Equal(next, SceneManager.GetActiveScene().buildIndex);
            }
        }

        [Fact]
        public void LoadersWrapPastTheLastSceneClampTheirIndexAndLoadByName()
        {
            Load(3);
            // With the NPC loader off, a BossDefeatSceneLoader added in scene 3 takes the defeat
            // past the last scene and wraps to 0.
            Find<NPCDefeatLoadScene>().enabled = false;
            var loader = new GameObject("Loader").AddComponent<BossDefeatSceneLoader>();
            Find<BossHealth>().TakeDamage(1000f);
            EngineHost.StepSeconds(1.1f);
            Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);

            Load(3);
            // Index 9 is clamped to 3, reloading scene 3, which the boss's restored health of 100
            // confirms.
            EngineHost.Set(Find<NPCDefeatLoadScene>(), "_sceneBuildIndex", 9);
            Find<BossHealth>().TakeDamage(1000f);
            EngineHost.StepSeconds(1.1f);
            Assert.Equal(3, SceneManager.GetActiveScene().buildIndex);
            Assert.Equal(100f, Find<BossHealth>().CurrentHealth);

            Load(1);
            // Loading by the name Level3 lands on build index 3.
            EngineHost.Set(Find<BossDefeatSceneLoader>(), "_nextSceneName", "Level3");
            Find<BossHealth>().TakeDamage(1000f);
            EngineHost.StepSeconds(1.1f);
            Assert.Equal(3, SceneManager.GetActiveScene().buildIndex);
        }
    }
}
