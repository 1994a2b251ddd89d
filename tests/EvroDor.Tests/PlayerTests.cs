/*
 * Exercises the player's movement, jumps, attack, health, game-over flow and knockback in loaded
 * scenes. Most tests use level 3 after a few settling frames, where the NPC stays idle. Static
 * event handlers are added and then removed in finally, so they go away even when an assertion
 * fails. As in the other test classes, time accumulates across steps, and each check depends on
 * every step before it.
 */
using System.Collections.Generic;
using EvroDor.Boss;
using EvroDor.Player;
using EvroDor.UI;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace EvroDor.Tests
{
    public sealed class PlayerTests : GameTest
    {
        private static PlayerController2D LoadQuietLevel()
        {
            // Level 3's NPC waits for the proximity trigger, so nothing attacks here.
            Load(3);
            // Five frames let the scene settle before positions are read.
            EngineHost.Step(5);
            return Find<PlayerController2D>();
        }

        [Fact]
        public void KeysMoveJumpTwiceLandAndDriveTheAnimator()
        {
            var player = LoadQuietLevel();
            var animator = player.GetComponent<Animator>();
            var jumps = new List<Vector3>();
            var landings = new List<Vector3>();
            System.Action<Vector3> onJump = jumps.Add;
            System.Action<Vector3> onLand = landings.Add;
            PlayerController2D.OnJumped += onJump;
            PlayerController2D.OnLanded += onLand;
            try
            {
                var x = player.transform.position.x;
                EngineHost.Press(KeyCode.D);
                EngineHost.StepSeconds(0.3f);
                // 0.3 s of D moves the player more than 1.5 units and sets Speed to 7 while
                // grounded. The positive x scale shows it facing right.
                Assert.True(player.transform.position.x > x + 1.5f);
                Assert.Equal(7f, animator.GetFloat(Animator.StringToHash("Speed")), 3);
                Assert.True(animator.GetBool(Animator.StringToHash("IsGrounded")));
                Assert.True(player.transform.localScale.x > 0f);
                EngineHost.Release(KeyCode.D);

                // A short left press turns localScale.x negative, so facing is read from the sign
                // of the scale.
                Hold(KeyCode.LeftArrow, 0.1f);
                Assert.True(player.transform.localScale.x < 0f);

                // Tap holds for one frame. The first press leaves the ground and the second jumps
                // again in the air.
                Tap(KeyCode.Space);
                EngineHost.StepSeconds(0.2f);
                Assert.False(player.IsGrounded);
                Tap(KeyCode.Space);
                EngineHost.StepSeconds(0.2f);
                Tap(KeyCode.Space);
                EngineHost.StepSeconds(0.2f);
                // The third press in the air finds no jump left.
                Assert.Equal(2, jumps.Count);
                Assert.True(animator.GetBool(Animator.StringToHash("Jump")));
                Assert.Empty(landings);

                // The second impulse adds to the rising speed, so the fall takes a while.
                EngineHost.StepSeconds(6f);
                Assert.True(player.IsGrounded);
                Assert.Single(landings);
                // It lands back at y 0.5, with one OnLanded call and Landed set.
                Assert.Equal(0.5f, player.transform.position.y, 2);
                Assert.True(animator.GetBool(Animator.StringToHash("Landed")));
            }
            finally
            {
                PlayerController2D.OnJumped -= onJump;
                PlayerController2D.OnLanded -= onLand;
            }
        }

        [Fact]
        public void ClickPlaysAttackWhoseHitboxHurtsABossInReachAndRefillsCooldown()
        {
            var player = LoadQuietLevel();
            var npc = Find<NPCPlayerBoss>();
            var health = npc.GetComponent<BossHealth>();
            var hitbox = player.GetComponentInChildren<PlayerAttackHitbox>().GetComponent<BoxCollider2D>();
            var fill = Named(Find<AttackCooldownUI>(), "AttackCooldown").GetComponent<Image>();
            // Standing 1.5 units left of the NPC puts it within reach of the player's hitbox.
            player.transform.position = new Vector3(npc.transform.position.x - 1.5f, 0.5f, 0f);
            EngineHost.Step(3);
            Assert.Equal(1f, fill.fillAmount);

            // The click enters the attack state and empties the cooldown fill at once. The hitbox
            // stays closed until some point within the next 0.1 s.
            Tap(KeyCode.Mouse0);
            Assert.True(player.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("attack"));
            Assert.True(fill.fillAmount < 0.1f);
            Assert.False(hitbox.enabled);
            EngineHost.StepSeconds(0.1f);
            Assert.True(hitbox.enabled);
            // A second click inside the cooldown does not restart the swing.
            Tap(KeyCode.Mouse0);
            EngineHost.StepSeconds(0.15f);
            // At about 0.25 s the hitbox is closed after one hit of 10, and the fill is partway
            // back. By 0.55 s the fill is full and the attack state has ended.
            Assert.False(hitbox.enabled);
            Assert.Equal(90f, health.CurrentHealth);
            Assert.InRange(fill.fillAmount, 0.5f, 0.95f);

            EngineHost.StepSeconds(0.3f);
            Assert.Equal(1f, fill.fillAmount);
            Assert.False(player.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("attack"));
        }

        [Fact]
        public void PlayerHealthHitsGiveInvincibilityAndDeathFiresOnceWithHudsFollowing()
        {
            var player = LoadQuietLevel();
            var health = player.GetComponent<PlayerHealth>();
            var slider = Named(Find<PlayerHealthHUD>(), "PlayerHealthBar").GetComponent<Slider>();
            var bar = Find<PlayerHealthMMProgressBar>().GetComponent<MMProgressBar>();
            var changes = new List<float>();
            var deaths = 0;
            health.OnHealthChanged += (current, max) => changes.Add(current);
            health.OnDied += () => deaths++;

            // Zero and negative damage are ignored and raise no change event.
            health.TakeDamage(0f);
            health.TakeDamage(-5f);
            Assert.Empty(changes);
            // 30 damage leaves 70 and starts invincibility, which ends within 1.1 s. The slider
            // shows 70 and the progress bar 0.7.
            health.TakeDamage(30f);
            Assert.True(health.IsInvincible);
            Assert.Equal(70f, slider.value);
            Assert.Equal(0.7f, EngineHost.Fill(bar), 3);
            EngineHost.StepSeconds(1.1f);
            Assert.False(health.IsInvincible);

            // 500 floors health at 0, and the 10 after it changes nothing. The list holds only 70
            // and 0, and OnDied fired once.
            health.TakeDamage(500f);
            health.TakeDamage(10f);
            Assert.Equal(new[] { 70f, 0f }, changes);
            Assert.Equal(1, deaths);
            Assert.Equal(0f, slider.value);
            Assert.Equal(0f, EngineHost.Fill(bar));
        }

        [Fact]
        public void GameOverOverlayFadesOutThenInOnDeathAndReloadsTheLevel()
        {
            Load(1);
            var overlay = Find<GameOverOverlay>().GetComponent<CanvasGroup>();
            EngineHost.Step();
            // Right after the load the overlay is nearly opaque. It fades to 0 within a second and
            // stops blocking raycasts.
            Assert.True(overlay.alpha > 0.9f);
            EngineHost.StepSeconds(1f);
            Assert.Equal(0f, overlay.alpha);
            Assert.False(overlay.blocksRaycasts);

            var health = Find<PlayerHealth>();
            // At 0.4 s after the death the overlay is halfway in and blocks input. By 1.9 s scene
            // 1 has reloaded: the old PlayerHealth compares equal to null, and the new one is at
            // 100.
            health.TakeDamage(health.MaxHealth);
            EngineHost.StepSeconds(0.4f);
            Assert.InRange(overlay.alpha, 0.3f, 0.7f);
            Assert.True(overlay.blocksRaycasts);
            EngineHost.StepSeconds(1.5f);
            Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
            Assert.True(health == null);
            Assert.Equal(100f, Find<PlayerHealth>().CurrentHealth);
        }

        [Fact]
        public void BossHitboxHurtsOnlyWhileEnabledAndNotWhileInvincible()
        {
            Load(1);
            // Once the fight stops, the hitbox is disabled, so standing on it for 2 s does no
            // harm.
            Find<Boss1Controller>().StopFight();
            var player = Find<PlayerHealth>();
            var hitbox = Find<Boss1Controller>().GetComponentInChildren<BossDamageTrigger>();
            player.transform.position = hitbox.transform.position;
            EngineHost.StepSeconds(2f);
            Assert.Equal(100f, player.CurrentHealth);

            // Enabled by hand, the hitbox hits within two frames for 10 and gives an upward
            // velocity.
            hitbox.enabled = true;
            var x = player.transform.position.x;
            EngineHost.Step(2);
            Assert.Equal(90f, player.CurrentHealth);
            Assert.True(player.GetComponent<Rigidbody2D>().linearVelocity.y > 0f);
            // Knockback pushes horizontally away from the hitbox's center, to the right by default.
            EngineHost.StepSeconds(0.1f);
            Assert.True(player.transform.position.x > x);

            // Back inside once the push is over, but still invincible.
            EngineHost.StepSeconds(0.2f);
            // The player is put back inside at rest, about 0.3 s after the hit. 0.5 s more leaves
            // health at 90.
            player.transform.position = hitbox.transform.position;
            player.GetComponent<Rigidbody2D>().linearVelocity = Vector2.zero;
            EngineHost.StepSeconds(0.5f);
            Assert.Equal(90f, player.CurrentHealth);
        }
    }
}
