/*
 * Covers the reality switch in level 1 and what follows from it. That includes toggling with E,
 * the progress and fatigue values on GameManager, glitch timing, tuning overrides and the
 * manager's lifetime. Handlers for GameManager's static events are named delegates removed in
 * finally, so they end with their test. Scene objects are found by child name, and private
 * serialized fields are read or written through the base class and EngineHost.
 */
using System.Collections.Generic;
using EvroDor.Core;
using EvroDor.Reality;
using EvroDor.UI;
using MoreMountains.Feedbacks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace EvroDor.Tests
{
    public sealed class RealityTests : GameTest
    {
        [Fact]
        public void MaskKeySwitchesEveryRealityListenerAndBack()
        {
            Load(1);
            var platform = Find<DualRealityObject>();
            var colliders = Find<DualRealityColliderToggle>();
            var visuals = Find<RealityVisualController>();
            var volumes = visuals.GetComponentsInChildren<AudioSource>();
            var realWorld = Field<GameObject>(visuals, "_realWorldRoot");
            var fantasyWorld = Field<GameObject>(visuals, "_fantasyWorldRoot");
            var icon = Named(Find<RealityHUD>(), "RealityIcon").GetComponent<Image>();
            var enterReal = Named(visuals, "OnEnterReal").GetComponent<MMFeedbacks>();
            var enterFantasy = Named(visuals, "OnEnterFantasy").GetComponent<MMFeedbacks>();
            var toggle = Named(visuals, "OnToggle").GetComponent<MMFeedbacks>();
            EngineHost.Step();
            // No enter-fantasy feedback has played at load, so the counts below come only from the
            // taps.
            Assert.Equal(0, EngineHost.Plays(enterFantasy).plays);

            // The first pass taps into Real and the second back to Fantasy. Each enter feedback
            // plays once, and the toggle feedback plays once, then twice. volumes[0] follows real
            // and volumes[1] follows fantasy.
            foreach (var real in new[] { true, false })
            {
                Tap(KeyCode.E);

                Assert.Equal(real ? RealityState.Real : RealityState.Fantasy, GameManager.Instance.CurrentState);
                Assert.Equal(real, Named(platform, "RealVisual").activeSelf);
                Assert.Equal(!real, Named(platform, "FantasyVisual").activeSelf);
                Assert.Equal(real, Named(colliders, "RealCollider").GetComponent<BoxCollider2D>().enabled);
                Assert.Equal(!real, Named(colliders, "FantasyCollider").GetComponent<BoxCollider2D>().enabled);
                Assert.Equal(real, realWorld.activeSelf);
                Assert.Equal(!real, fantasyWorld.activeSelf);
                Assert.Equal(real, volumes[0].enabled);
                Assert.Equal(!real, volumes[1].enabled);
                Assert.Equal(1, EngineHost.Plays(real ? enterReal : enterFantasy).plays);
                Assert.Equal(real ? 1 : 2, EngineHost.Plays(toggle).plays);
                Assert.Equal(real ? "Real" : "Fantasy", icon.sprite.name);
            }
        }

        [Fact]
        public void ProgressSetsFatigueHudAndRealWorldSlowsThePlayer()
        {
            Load(1);
            // The boss stays idle so no knockback disturbs the walks.
            Find<EvroDor.Boss.Boss1Controller>().StopFight();
            var gm = GameManager.Instance;
            var levels = new List<int>();
            var fatigues = new List<float>();
            System.Action<int> onLevel = levels.Add;
            System.Action<float> onFatigue = fatigues.Add;
            GameManager.OnProgressLevelChanged += onLevel;
            GameManager.OnFatigueChanged += onFatigue;
            try
            {
                // The second 3 raises nothing, -5 clamps to 0 and 99 to 6. Fatigue is level over
                // 6, so 3 gives 0.5.
                gm.SetProgressLevel(3);
                gm.SetProgressLevel(3);
                gm.SetProgressLevel(-5);
                gm.SetProgressLevel(99);
            }
            finally
            {
                GameManager.OnProgressLevelChanged -= onLevel;
                GameManager.OnFatigueChanged -= onFatigue;
            }
            // The repeated 3 raises nothing; out-of-range levels clamp to 0 and the max.
            Assert.Equal(new[] { 3, 0, 6 }, levels);
            Assert.Equal(new[] { 0.5f, 0f, 1f }, fatigues);

            gm.SetProgressLevel(3);
            var hud = Find<RealityHUD>();
            Assert.Equal("3", Named(hud, "ProgressText").GetComponent<Text>().text);
            Assert.Equal(0.5f, Named(hud, "FatigueSlider").GetComponent<Slider>().value);
            // In fantasy the factor is 1. In real at fatigue 0.5 it is 0.825, and the walk shrinks
            // by the same ratio.
            Assert.Equal(1f, gm.GetFatigueFactor());

            var fantasyWalk = WalkOneSecond();
            Tap(KeyCode.E);
            Assert.Equal(0.825f, gm.GetFatigueFactor(), 3);
            var realWalk = WalkOneSecond();
            Assert.Equal(0.825f, realWalk / fantasyWalk, 2);
        }

        /// <summary>
        /// Puts the player at x -6, lets it settle for 5 frames, holds D for 1 s and returns the
        /// distance. Both walks start from the same spot, so only speed differs.
        /// </summary>
        private static float WalkOneSecond()
        {
            var player = Find<EvroDor.Player.PlayerController2D>().transform;
            player.position = new Vector3(-6f, 0.5f, 0f);
            EngineHost.Step(5);
            var start = player.position.x;
            Hold(KeyCode.D, 1f);
            return player.position.x - start;
        }

        [Fact]
        public void GlitchFlickersRealVisualsOnlyInFantasyAboveThreshold()
        {
            Load(1);
            var gm = GameManager.Instance;
            var real = Named(Find<DualRealityObject>(), "RealVisual");
            var glitches = 0;
            System.Action onGlitch = () => glitches++;
            GameManager.OnGlitchOccurred += onGlitch;
            try
            {
                // At progress 3, ten seconds pass with no glitch. At 4, one comes within 600
                // frames.
                gm.SetProgressLevel(3);
                EngineHost.StepSeconds(10f);
                Assert.Equal(0, glitches);

                gm.SetProgressLevel(4);
                var flickered = false;
                // The loop ends at the first glitch and records whether the hidden real visual was
                // ever shown. 0.2 s later it is hidden again.
                for (var i = 0; i < 600 && glitches == 0; i++)
                {
                    EngineHost.Step();
                    flickered |= real.activeSelf;
                }
                Assert.Equal(1, glitches);
                Assert.True(flickered);
                EngineHost.StepSeconds(0.2f);
                Assert.False(real.activeSelf);

                // Once in real, ten more seconds bring no further glitch.
                gm.ToggleReality();
                var inReal = glitches;
                EngineHost.StepSeconds(10f);
                Assert.Equal(inReal, glitches);
            }
            finally
            {
                GameManager.OnGlitchOccurred -= onGlitch;
            }
        }

        [Fact]
        public void TuningAssetReplacesGameManagerSettingsWithItsClamps()
        {
            Load(1);
            var gm = GameManager.Instance;
            var tuning = ScriptableObject.CreateInstance<GameTuning>();
            EngineHost.Set(tuning, "_maxProgressLevel", 2);
            EngineHost.Set(tuning, "_realMinMovementFactorAtMaxFatigue", -3f);
            EngineHost.Set(tuning, "_glitchStartsAtProgressExclusive", 0);
            EngineHost.Set(tuning, "_glitchMinIntervalSeconds", 0f);
            EngineHost.Set(tuning, "_glitchMaxIntervalSeconds", 0f);
            // Once set in GameManager's private field, the asset's values take the place of the
            // manager's own, as the clamps below show.
            EngineHost.Set(gm, "_tuning", tuning);
            var glitches = 0;
            System.Action onGlitch = () => glitches++;
            GameManager.OnGlitchOccurred += onGlitch;
            try
            {
                // 5 clamps to the asset's max of 2, so fatigue is 2 over 2, which is 1.
                gm.SetProgressLevel(5);
                Assert.Equal(2, gm.ProgressLevel);
                Assert.Equal(1f, gm.RealityFatigue);
                // Glitch from progress 1 with intervals floored to 0.01-0.02 s: one burst a frame.
                gm.SetProgressLevel(1);
                EngineHost.Step(10);
                Assert.InRange(glitches, 8, 10);
            }
            finally
            {
                GameManager.OnGlitchOccurred -= onGlitch;
            }
            gm.SetProgressLevel(2);
            gm.ToggleReality();
            // A factor of -3 reads as 0 at full fatigue.
            Assert.Equal(0f, gm.GetFatigueFactor());
        }

        [Fact]
        public void FirstGameManagerSurvivesLoadsAndSecondDestroysItself()
        {
            Load(1);
            var first = GameManager.Instance;
            var second = new GameObject("Second").AddComponent<GameManager>();
            EngineHost.Step();
            // The second manager is destroyed within one frame, and the destroyed object compares
            // equal to null.
            Assert.True(second == null);

            // After level 2 loads, the first manager is both Instance and the one found in the
            // scene.
            Load(2);
            EngineHost.Step();
            Assert.Same(first, GameManager.Instance);
            Assert.Same(first, Find<GameManager>());
        }
    }
}
