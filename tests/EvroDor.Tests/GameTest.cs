using System;
using System.Linq;
using EvroDor.Play;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The engine stand-in is one static world, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EvroDor.Tests
{
    /// <summary>Each test starts from an empty world with the game's scenes installed.</summary>
    public abstract class GameTest : IDisposable
    {
        protected GameTest()
        {
            EngineHost.Reset();
            Scenes.Install();
        }

        public void Dispose()
        {
            EngineHost.Reset();
        }

        protected static void Load(int buildIndex)
        {
            SceneManager.LoadScene(buildIndex);
            EngineHost.Step();
        }

        protected static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();

        protected static GameObject Named(Component root, string name)
        {
            return root.GetComponentsInChildren<Transform>(true).First(t => t.name == name).gameObject;
        }

        /// <summary>Reads a serialized reference, as the inspector shows it.</summary>
        protected static T Field<T>(object target, string name)
        {
            var field = target.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            return (T)field.GetValue(target);
        }

        protected static void Hold(KeyCode key, float seconds)
        {
            EngineHost.Press(key);
            EngineHost.StepSeconds(seconds);
            EngineHost.Release(key);
        }

        protected static void Tap(KeyCode key)
        {
            Hold(key, EngineHost.FrameSeconds);
        }
    }
}
