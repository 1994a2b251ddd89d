/*
 * Checks that a DualRealityObject built and wired in code, not loaded from a scene, still follows
 * GameManager.ToggleReality.
 */
using EvroDor.Core;
using EvroDor.Reality;
using UnityEngine;
using Xunit;

namespace EvroDor.Tests
{
    public sealed class EngineSmokeTests : GameTest
    {
        [Fact]
        public void ToggleRealityShowsRealVisualsOfObjectAddedInCode()
        {
            new GameObject("GameManager").AddComponent<GameManager>();
            var go = new GameObject("Dual");
            // The object stays inactive while the component is added and its private visuals are
            // set, so its setup waits for activation and finds both fields filled.
            go.SetActive(false);
            var real = new GameObject("Real");
            var fantasy = new GameObject("Fantasy");
            real.transform.SetParent(go.transform);
            fantasy.transform.SetParent(go.transform);
            var dual = go.AddComponent<DualRealityObject>();
            EngineHost.Set(dual, "_realVisuals", real);
            EngineHost.Set(dual, "_fantasyVisuals", fantasy);
            go.SetActive(true);
            EngineHost.Step(3);

            GameManager.Instance.ToggleReality();
            EngineHost.Step(3);

            Assert.True(real.activeSelf);
            Assert.False(fantasy.activeSelf);
        }
    }
}
