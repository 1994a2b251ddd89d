// Stand-in for Unity's player loop: the object registry, lifecycle messages, coroutines, the
// frame order of ENGINE.md, Instantiate, Destroy and scene unloading. Own code; no engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class World
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        private static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        private static readonly List<Object> PendingDestroy = new List<Object>();
        private static readonly Dictionary<(Type, string, bool), MethodInfo> Messages = new Dictionary<(Type, string, bool), MethodInfo>();

        internal static double Time;
        internal static float DeltaTime;
        internal static int Frame;
        private static double _fixedAccumulator;

        internal static void Register(GameObject go)
        {
            Objects.Add(go);
        }

        /// <summary>Active objects that are in the scene (not prefabs, not destroyed), in creation order.</summary>
        internal static IEnumerable<GameObject> LiveObjects()
        {
            foreach (var go in Objects.ToArray())
            {
                if (!go._destroyed && !go.IsPrefab && go.activeInHierarchy)
                {
                    yield return go;
                }
            }
        }

        internal static IEnumerable<T> Live<T>() where T : Component
        {
            foreach (var go in LiveObjects())
            {
                foreach (var c in go._components.ToArray())
                {
                    if (c is T found && !c._destroyed)
                    {
                        yield return found;
                    }
                }
            }
        }

        internal static MethodInfo FindMessage(Type type, string name, bool withArgument)
        {
            var key = (type, name, withArgument);
            if (!Messages.TryGetValue(key, out var method))
            {
                for (var t = type; t != null && method == null; t = t.BaseType)
                {
                    foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name == name && m.GetParameters().Length == (withArgument ? 1 : 0))
                        {
                            method = m;
                            break;
                        }
                    }
                }
                Messages[key] = method;
            }
            return method;
        }

        internal static void Wake(MonoBehaviour mb)
        {
            if (!mb._awoken)
            {
                mb._awoken = true;
                mb.Send("Awake");
            }
            if (mb._enabled && mb.gameObject.activeInHierarchy && !mb._destroyed)
            {
                mb.Send("OnEnable");
            }
        }

        internal static void Activate(GameObject go)
        {
            foreach (var c in go._components.ToArray())
            {
                if (c is MonoBehaviour mb && go.activeInHierarchy && !mb._destroyed)
                {
                    Wake(mb);
                }
            }
            foreach (var child in go.transform._children.ToArray())
            {
                if (child.gameObject._activeSelf && go.activeInHierarchy)
                {
                    Activate(child.gameObject);
                }
            }
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (var c in go._components.ToArray())
            {
                if (c is MonoBehaviour mb && mb._awoken && mb._enabled && !mb._destroyed)
                {
                    mb.Send("OnDisable");
                }
            }
            StopCoroutinesOf(go);
            foreach (var child in go.transform._children.ToArray())
            {
                if (child.gameObject._activeSelf)
                {
                    Deactivate(child.gameObject);
                }
            }
        }

        private static void StopCoroutinesOf(GameObject go)
        {
            foreach (var co in Coroutines)
            {
                if (co._owner.gameObject == (object)go)
                {
                    co._done = true;
                }
            }
        }

        internal static void Destroy(Object obj)
        {
            if (obj != null && !PendingDestroy.Contains(obj))
            {
                PendingDestroy.Add(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null)
            {
                return;
            }
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy && !go.IsPrefab)
                {
                    Deactivate(go);
                }
                SendDestroy(go);
                go.transform.SetParent(null, false);
                return;
            }
            var c = (Component)obj;
            if (c is MonoBehaviour mb && mb._awoken)
            {
                if (mb._enabled && mb.gameObject.activeInHierarchy)
                {
                    mb.Send("OnDisable");
                }
                mb.Send("OnDestroy");
            }
            foreach (var co in Coroutines)
            {
                if (co._owner == (object)c)
                {
                    co._done = true;
                }
            }
            c._destroyed = true;
            c.gameObject._components.Remove(c);
        }

        private static void SendDestroy(GameObject go)
        {
            foreach (var c in go._components.ToArray())
            {
                if (c is MonoBehaviour mb && mb._awoken)
                {
                    mb.Send("OnDestroy");
                }
                c._destroyed = true;
            }
            StopCoroutinesOf(go);
            foreach (var child in go.transform._children.ToArray())
            {
                SendDestroy(child.gameObject);
            }
            go._destroyed = true;
            Objects.Remove(go);
        }

        internal static void FlushDestroys()
        {
            while (PendingDestroy.Count > 0)
            {
                var obj = PendingDestroy[0];
                PendingDestroy.RemoveAt(0);
                DestroyNow(obj);
            }
        }

        /// <summary>Destroys every scene object that was not kept with DontDestroyOnLoad.</summary>
        internal static void UnloadScene(bool everything)
        {
            foreach (var go in Objects.ToArray())
            {
                if (go.transform.parent == null && !go._destroyed && (everything || (!go._dontDestroyOnLoad && !go._prefab)))
                {
                    DestroyNow(go);
                }
            }
            PendingDestroy.Clear();
            if (everything)
            {
                Coroutines.Clear();
                Time = 0;
                DeltaTime = 0f;
                Frame = 0;
                _fixedAccumulator = 0;
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { _owner = owner };
            co._stack.Push(routine);
            Coroutines.Add(co);
            Advance(co);
            return co;
        }

        private static void Advance(Coroutine co)
        {
            co._frame = Frame;
            co._resumeAt = 0;
            co._waitingFor = null;
            while (!co._done)
            {
                var top = co._stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    co._done = true;
                    break;
                }
                if (co._done)
                {
                    break;
                }
                if (!moved)
                {
                    co._stack.Pop();
                    co._done = co._stack.Count == 0;
                    continue;
                }
                switch (top.Current)
                {
                    case WaitForSeconds wait:
                        co._resumeAt = Time + wait._seconds;
                        return;
                    case Coroutine other:
                        co._waitingFor = other;
                        return;
                    case IEnumerator nested:
                        co._stack.Push(nested);
                        continue;
                    // Any other yielded value, null included, resumes the coroutine after Update
                    // on the next frame, while Unity gives other timing to yields such as
                    // WaitForFixedUpdate or WaitForEndOfFrame.
                    default:
                        return;
                }
            }
        }

        private static void TickCoroutines()
        {
            foreach (var co in Coroutines.ToArray())
            {
                if (co._done || co._frame == Frame)
                {
                    continue;
                }
                if (co._waitingFor != null && !co._waitingFor._done)
                {
                    continue;
                }
                if (Time + 1e-6 < co._resumeAt)
                {
                    continue;
                }
                Advance(co);
            }
            Coroutines.RemoveAll(co => co._done);
        }

        private static void RunStarts()
        {
            foreach (var mb in Live<MonoBehaviour>())
            {
                if (!mb._started && mb._awoken && mb._enabled && mb.gameObject.activeInHierarchy)
                {
                    mb._started = true;
                    mb.Send("Start");
                }
            }
        }

        private static void Broadcast(string message)
        {
            foreach (var mb in Live<MonoBehaviour>())
            {
                if (mb._started && mb._enabled && !mb._destroyed && mb.gameObject.activeInHierarchy)
                {
                    mb.Send(message);
                }
            }
        }

        /// <summary>One frame, in the order ENGINE.md gives.</summary>
        internal static void Step(float dt)
        {
            Frame++;
            Time += dt;
            DeltaTime = dt;
            _fixedAccumulator += dt;
            RunStarts();
            // Fixed steps repeat until the accumulated time is used up, with no cap, while Unity
            // limits how much time one frame may catch up through Time.maximumDeltaTime.
            while (_fixedAccumulator >= UnityEngine.Time.fixedDeltaTime - 1e-6)
            {
                _fixedAccumulator -= UnityEngine.Time.fixedDeltaTime;
                DeltaTime = UnityEngine.Time.fixedDeltaTime;
                Broadcast("FixedUpdate");
                Physics2D.Simulate(UnityEngine.Time.fixedDeltaTime);
                DeltaTime = dt;
                RunStarts();
            }
            Broadcast("Update");
            TickCoroutines();
            foreach (var animator in Live<Animator>())
            {
                animator.Advance(dt);
            }
            Broadcast("LateUpdate");
            Input.EndFrame();
            FlushDestroys();
            SceneManagement.SceneManager.FlushPendingLoad();
        }

        internal static T Instantiate<T>(T original, Vector3? position, Transform parent) where T : Object
        {
            var sourceRoot = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceRoot == null)
            {
                throw new ArgumentException("Instantiate needs a GameObject or a Component");
            }
            var map = new Dictionary<Object, Object>();
            var copy = CloneTree(sourceRoot, map);
            copy.name = sourceRoot.name + "(Clone)";
            foreach (var pair in map)
            {
                if (pair.Key is Component from && !(from is Transform))
                {
                    CopyFields(from, (Component)pair.Value, map);
                }
            }
            copy.transform.SetParent(parent, false);
            if (position.HasValue)
            {
                copy.transform.position = position.Value;
            }
            copy._activeSelf = sourceRoot._activeSelf;
            if (copy.activeInHierarchy)
            {
                Activate(copy);
            }
            return (T)map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name) { tag = source.tag, layer = source.layer };
            copy._activeSelf = false;
            map[source] = copy;
            map[source.transform] = copy.transform;
            // Each cloned transform gets only the local position and scale of its source, while
            // Unity's Instantiate copies rotation as well.
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localScale = source.transform.localScale;
            foreach (var c in source._components)
            {
                if (c is Transform)
                {
                    continue;
                }
                var clone = (Component)Activator.CreateInstance(c.GetType(), true);
                clone.gameObject = copy;
                copy._components.Add(clone);
                map[c] = clone;
            }
            foreach (var child in source.transform._children)
            {
                var childCopy = CloneTree(child.gameObject, map);
                childCopy._activeSelf = child.gameObject._activeSelf;
                childCopy.transform.SetParent(copy.transform, false);
            }
            return copy;
        }

        // Copies every field below the engine's base classes; references into the copied
        // hierarchy are pointed at the copies.
        private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            // Every instance field, private or non-serialized ones included, is copied by
            // reflection, while Unity's Instantiate copies only serialized fields and leaves the
            // rest as the new component's constructor and initializers set them.
            for (var t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    f.SetValue(to, Remap(f.GetValue(from), map));
                }
            }
            if (from is Behaviour b)
            {
                ((Behaviour)to)._enabled = b._enabled;
            }
            to.OnCloned();
        }

        /// <summary>
        /// Only a field holding an Object itself or an Object array is pointed at the copies;
        /// Objects held in lists or nested objects keep pointing into the source hierarchy, whereas
        /// Unity remaps those in serialized lists too.
        /// </summary>
        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o && map.TryGetValue(o, out var mapped))
            {
                return mapped;
            }
            if (value is Object[] array)
            {
                var copy = (Object[])array.Clone();
                for (var i = 0; i < copy.Length; i++)
                {
                    copy[i] = (Object)Remap(copy[i], map);
                }
                return copy;
            }
            return value;
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;

        public WaitForSeconds(float seconds)
        {
            _seconds = seconds;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        internal MonoBehaviour _owner;
        internal bool _done;
        internal int _frame;
        internal double _resumeAt;
        internal Coroutine _waitingFor;

        internal Coroutine()
        {
        }
    }
}
