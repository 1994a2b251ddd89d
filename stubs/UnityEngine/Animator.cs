// Stand-in for Unity's Animator: current state, time in it, parameters by hash. No clips, no
// transitions beyond ENGINE.md's rule of a finished state returning to the entry state.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Animator : Behaviour
    {
        internal Dictionary<string, float> _lengths = new Dictionary<string, float>();
        internal HashSet<string> _looping = new HashSet<string>();
        internal Dictionary<int, float> _floats = new Dictionary<int, float>();
        internal Dictionary<int, bool> _bools = new Dictionary<int, bool>();
        internal string _entryState;
        private string _state;
        private float _timeInState;

        internal override void OnCloned()
        {
            _lengths = new Dictionary<string, float>(_lengths);
            _looping = new HashSet<string>(_looping);
            _floats = new Dictionary<int, float>(_floats);
            _bools = new Dictionary<int, bool>(_bools);
        }

        internal float LengthOf(string state) => state != null && _lengths.TryGetValue(state, out var length) ? length : 1f;

        internal void SetEntry(string state)
        {
            _entryState = state;
            if (_state == null)
            {
                _state = state;
            }
        }

        public static int StringToHash(string name)
        {
            // FNV-1a: stable across runs, unlike string.GetHashCode.
            unchecked
            {
                var hash = (int)2166136261;
                foreach (var ch in name ?? string.Empty)
                {
                    hash = (hash ^ ch) * 16777619;
                }
                return hash;
            }
        }

        public void Play(string stateName, int layer, float normalizedTime)
        {
            // An unknown state name is taken as the new state, with a length of 1. Unity's
            // Animator warns and keeps the current state.
            _state = stateName;
            _timeInState = normalizedTime * LengthOf(stateName);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo(_state, _timeInState / LengthOf(_state));
        }

        public void SetFloat(int id, float value) => _floats[id] = value;
        public void SetBool(int id, bool value) => _bools[id] = value;
        /// <summary>
        /// The trigger is stored as a bool that stays true and is never consumed, unlike Unity,
        /// where a transition resets it.
        /// </summary>
        public void SetTrigger(int id) => _bools[id] = true;
        public float GetFloat(int id) => _floats.TryGetValue(id, out var v) ? v : 0f;
        public bool GetBool(int id) => _bools.TryGetValue(id, out var v) && v;

        internal void Advance(float dt)
        {
            if (!_enabled || _state == null)
            {
                return;
            }
            _timeInState += dt;
            if (_timeInState >= LengthOf(_state) && !_looping.Contains(_state) && _entryState != null && _state != _entryState)
            {
                _state = _entryState;
                _timeInState = 0f;
            }
        }
    }

    public struct AnimatorStateInfo
    {
        private readonly string _name;

        internal AnimatorStateInfo(string name, float normalizedTime)
        {
            _name = name;
            this.normalizedTime = normalizedTime;
        }

        public float normalizedTime { get; }

        public bool IsName(string name) => _name != null && _name == name;
    }
}
