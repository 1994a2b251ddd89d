/*
 * Plays the cave boss scenes forward in fixed time slices and checks, between slices, what the
 * bosses show, enable, move and damage. Each test loads a scene by build index and finds its
 * components through the base class helpers. Before a fight starts, it writes private serialized
 * settings with EngineHost.Set so that the timing is repeatable. Time adds up across calls, so
 * each StepSeconds counts from where the previous one ended. Changing one step therefore shifts
 * every check after it.
 */
using System.Linq;
using EvroDor.Boss;
using EvroDor.Player;
using UnityEngine;
using Xunit;

namespace EvroDor.Tests
{
    public sealed class CaveTests : GameTest
    {
        [Fact]
        public void DragonBitesThenFiresFromASideRaisesLavaSwaysAndStopsWhenDefeated()
        {
            Load(2);
            var dragon = Find<DragonBossController>();
            // With randomizing off, the order the timed checks expect stays fixed: first the bite,
            // then fire from a side.
            EngineHost.Set(dragon, "_randomizeAttacks", false);
            // A chance of 1 makes the lava rise on every cycle. The 1 s up and down durations keep
            // its motion inside the windows checked below.
            EngineHost.Set(dragon, "_lavaRiseChancePerCycle", 1f);
            EngineHost.Set(dragon, "_lavaUpDuration", 1f);
            EngineHost.Set(dragon, "_lavaDownDuration", 1f);
            dragon.StartFight();
            var bite = Named(dragon, "BiteHitbox").GetComponent<BossDamageTrigger>();
            var mainView = Named(dragon, "MainView");
            // Which side fires is not fixed, so both side views are kept and the active one is
            // picked later.
            var sides = new[] { Field<GameObject>(dragon, "_sideViewLeft"), Field<GameObject>(dragon, "_sideViewRight") };
            var lava = Field<GameObject>(dragon, "_lavaObject");

            // Time adds up here: the bite is off at 5.5 s, on at 5.8 s and off again at 6.5 s
            // after the start.
            EngineHost.StepSeconds(5.5f);
            Assert.False(bite.enabled);
            EngineHost.StepSeconds(0.3f);
            Assert.True(bite.enabled);
            EngineHost.StepSeconds(0.7f);
            Assert.False(bite.enabled);
            // At 6.5 s the lava is active but still below y -0.5.
            Assert.True(lava.activeSelf);
            Assert.True(lava.transform.position.y < -0.5f);

            // Fire from a side: the main view is faded out while one side dragon breathes.
            EngineHost.StepSeconds(5f);
            // By 11.5 s the lava is gone and the main sprite's alpha is 0.
            Assert.False(lava.activeSelf);
            Assert.Equal(0f, mainView.GetComponent<SpriteRenderer>().color.a);
            // Single throws unless exactly one side view is active.
            var side = sides.Single(s => s.activeSelf);
            Assert.True(side.GetComponentInChildren<ParticleSystem>().isPlaying);
            Assert.True(side.GetComponentInChildren<BossDamageTrigger>().enabled);
            // While the fight runs, the main view is away from x 5. x 5 is where it rests after
            // the fight stops, as checked at the end.
            Assert.NotEqual(5f, mainView.transform.position.x);
            EngineHost.StepSeconds(3f);
            Assert.False(side.activeSelf);
            // The side view is inactive by now, so the particle system is found with
            // includeInactive set to true.
            Assert.False(side.GetComponentInChildren<ParticleSystem>(true).isPlaying);
            Assert.Equal(1f, mainView.GetComponent<SpriteRenderer>().color.a);

            // 1000 damage defeats the boss. The main view is at x 5 one frame later and still
            // there half a second on, so it has stopped rather than passing through 5.
            Find<BossHealth>().TakeDamage(1000f);
            EngineHost.Step();
            Assert.Equal(5f, mainView.transform.position.x);
            EngineHost.StepSeconds(0.5f);
            Assert.Equal(5f, mainView.transform.position.x);
        }

        [Fact]
        public void DragonStopsWhenThePlayerDies()
        {
            Load(2);
            var dragon = Find<DragonBossController>();
            var mainView = Named(dragon, "MainView");
            // No StartFight call is made, yet after 1 s the main view has left x 5.
            EngineHost.StepSeconds(1f);
            Assert.NotEqual(5f, mainView.transform.position.x);

            // After the player is killed, the main view is back at x 5 within half a second.
            Find<PlayerHealth>().TakeDamage(1000f);
            EngineHost.StepSeconds(0.5f);
            Assert.Equal(5f, mainView.transform.position.x);
        }

        [Fact]
        public void SideDragonsComeInFromAlternatingSidesFireAndGoBack()
        {
            Load(3);
            var controller = Find<DragonSideOnlyController>();
            var left = Field<GameObject>(controller, "_sideViewLeft");
            var right = Field<GameObject>(controller, "_sideViewRight");
            // No initial delay plus 0.5 s between appearances puts the first side dragon out
            // inside the 0.7 s step.
            EngineHost.Set(controller, "_initialDelaySeconds", 0f);
            EngineHost.Set(controller, "_delayBetweenAppearances", 0.5f);
            controller.StartFight();

            EngineHost.StepSeconds(0.7f);
            Assert.True(left.activeSelf || right.activeSelf);
            // Either side may come first, so the active one becomes first and the other becomes
            // second.
            var first = left.activeSelf ? left : right;
            var second = first == left ? right : left;
            // |x| above 14 means the dragon is still coming in. By 2 s it has stopped at |x| 14,
            // its fire is playing and the other side is still away.
            Assert.True(Mathf.Abs(first.transform.position.x) > 14f);
            EngineHost.StepSeconds(1.3f);
            Assert.Equal(14f, Mathf.Abs(first.transform.position.x), 3);
            Assert.True(first.GetComponentInChildren<ParticleSystem>().isPlaying);
            Assert.False(second.activeSelf);
            // At 4.3 s the first dragon is inactive but still at |x| 14. At 5.8 s the other side
            // is out while the first stays off, so the sides alternate.
            EngineHost.StepSeconds(2.3f);
            Assert.False(first.activeSelf);
            Assert.Equal(14f, Mathf.Abs(first.transform.position.x), 3);
            EngineHost.StepSeconds(1.5f);
            Assert.True(second.activeSelf);
            Assert.False(first.activeSelf);
        }

        [Fact]
        public void StartedNpcChasesJumpsFiresLevelShotsAndHurtsInMelee()
        {
            Load(3);
            var npc = Find<NPCPlayerBoss>();
            var npcHealth = npc.GetComponent<BossHealth>();
            var player = Find<PlayerHealth>();
            // By 4 s its first timed jump (2-4 s) is due, but it waits to be started.
            EngineHost.StepSeconds(4f);
            // Before StartFight it is still at x 7, y 0.5 and has fired no shot.
            Assert.Equal(7f, npc.transform.position.x, 3);
            Assert.Equal(0.5f, npc.transform.position.y, 3);
            Assert.Null(Find<NPCProjectile>());

            npc.StartFight();
            // Two frames after the start, a shot already exists. Its x is kept to measure its
            // flight.
            EngineHost.Step(2);
            var shot = Find<NPCProjectile>();
            var shotX = shot.transform.position.x;
            var top = 0f;
            // This keeps the NPC's highest y over 30 frames. Above 2 shows a jump, while the shot
            // has moved more than 4 units toward negative x at a steady y of 0.5.
            for (var i = 0; i < 30; i++)
            {
                EngineHost.Step();
                top = Mathf.Max(top, npc.transform.position.y);
            }
            Assert.True(top > 2f);
            Assert.True(shot.transform.position.x < shotX - 4f);
            Assert.Equal(0.5f, shot.transform.position.y, 3);
            EngineHost.StepSeconds(0.8f);
            // The shot passed through its owner and hit the player.
            Assert.True(shot == null);
            Assert.Equal(92f, player.CurrentHealth);
            Assert.Equal(100f, npcHealth.CurrentHealth);
            Assert.True(npc.transform.position.x < 0f);

            // No more shots: what follows is melee alone, 5 a second while in range.
            EngineHost.Set(npc, "_projectilePrefab", null);
            EngineHost.StepSeconds(4f);
            Assert.True(player.CurrentHealth <= 92f - 10f);
        }

        [Fact]
        public void NpcJumpsAWallAheadThoughItsRayStartsInsideItsOwnCollider()
        {
            Load(3);
            var npc = Find<NPCPlayerBoss>();
            // The default everything mask, wall jumps only and no shots in the way.
            EngineHost.Set(npc, "_obstacleMask", ~0);
            EngineHost.Set(npc, "_jumpIntervalMax", 0f);
            EngineHost.Set(npc, "_projectilePrefab", null);
            // A 1 by 1 box collider at x 3, level with the NPC, stands in the path from x 7.
            // Getting below x 2 within 2 s means the NPC jumped it, which fails if the all-layers
            // mask lets its own collider block the ray.
            new GameObject("Wall").AddComponent<BoxCollider2D>().transform.position = new Vector3(3f, 0.5f, 0f);
            npc.StartFight();
            EngineHost.StepSeconds(2f);
            Assert.True(npc.transform.position.x < 2f);
        }

        [Fact]
        public void NpcMeleeHitboxHurtsOnlyInsideTheAttackWindow()
        {
            Load(3);
            var npc = Find<NPCPlayerBoss>();
            var animator = npc.GetComponent<Animator>();
            var player = Find<PlayerHealth>();
            // The player stands 1 unit left of the NPC. A whole second there without an attack
            // leaves health at 100.
            player.transform.position = npc.transform.position + new Vector3(-1f, 0f, 0f);
            EngineHost.StepSeconds(1f);
            Assert.Equal(100f, player.CurrentHealth);

            // With the attack played from time 0, nothing has hit at 0.05 s, and by 0.2 s exactly
            // one hit of 10 has landed.
            animator.Play("attack", 0, 0f);
            EngineHost.StepSeconds(0.05f);
            Assert.Equal(100f, player.CurrentHealth);
            EngineHost.StepSeconds(0.15f);
            Assert.Equal(90f, player.CurrentHealth);
        }

        [Fact]
        public void ProximityTriggerShowsTheSwipeThenStartsTheFightOnce()
        {
            Load(3);
            var trigger = Find<ProximityActivationTrigger>();
            var swipe = Named(trigger, "Swipe").GetComponent<SpriteRenderer>();
            var npc = Find<NPCPlayerBoss>();
            var sideDragons = Find<DragonSideOnlyController>();
            Assert.False(swipe.enabled);

            // Holding D for 0.6 s brings the player into the trigger. The swipe is then enabled
            // partway through its fade, with alpha between 0.01 and 0.9.
            Hold(KeyCode.D, 0.6f);
            Assert.True(swipe.enabled);
            Assert.InRange(swipe.color.a, 0.01f, 0.9f);
            // At 4.1 s the swipe is fully opaque, yet the NPC is still at x 7 and the side
            // dragons' loop is unset. 0.4 s later both have started.
            EngineHost.StepSeconds(3.5f);
            Assert.Equal(1f, swipe.color.a);
            Assert.Equal(7f, npc.transform.position.x, 3);
            Assert.Null(Field<Coroutine>(sideDragons, "_loopRoutine"));
            EngineHost.StepSeconds(0.4f);
            Assert.True(npc.transform.position.x < 6f);
            Assert.NotNull(Field<Coroutine>(sideDragons, "_loopRoutine"));

            // Leaving and coming back does not start the sequence again.
            var player = Find<PlayerController2D>().transform;
            // x -6 takes the player out of range and x -2 brings it back. The alpha stays at 1, so
            // no new fade began.
            player.position = new Vector3(-6f, 0.5f, 0f);
            EngineHost.Step(3);
            player.position = new Vector3(-2f, 0.5f, 0f);
            EngineHost.Step(3);
            Assert.Equal(1f, swipe.color.a);
        }
    }
}
