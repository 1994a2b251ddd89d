/*
 * Enables one set of 2D colliders in the Real state and another set in every other reality state.
 * It re-applies this whenever GameManager's static reality event fires and, if configured, once on
 * enable from the current state.
 */
using EvroDor.Core;
using UnityEngine;

namespace EvroDor.Reality
{
    public sealed class DualRealityColliderToggle : MonoBehaviour
    {
        [Header("Colliders")]
        [SerializeField] private Collider2D[] _realColliders;
        [SerializeField] private Collider2D[] _fantasyColliders;

        [Header("Behavior")]
        [SerializeField] private bool _syncOnEnable = true;

        private void OnEnable()
        {
            GameManager.OnRealityChange += HandleRealityChanged;

            // The subscription comes before the initial sync, so a change raised right after
            // enabling is still handled. With no GameManager yet, the colliders keep their
            // inspector states until the first event.
            if (_syncOnEnable && GameManager.Instance != null)
            {
                Apply(GameManager.Instance.CurrentState);
            }
        }

        private void OnDisable()
        {
            GameManager.OnRealityChange -= HandleRealityChanged;
        }

        private void HandleRealityChanged(RealityState state)
        {
            Apply(state);
        }

        private void Apply(RealityState state)
        {
            var isReal = state == RealityState.Real;

            if (_realColliders != null)
            {
                for (var i = 0; i < _realColliders.Length; i++)
                {
                    // Null array slots are skipped, so empty references in the inspector do not
                    // throw.
                    if (_realColliders[i] != null)
                    {
                        _realColliders[i].enabled = isReal;
                    }
                }
            }

            if (_fantasyColliders != null)
            {
                for (var i = 0; i < _fantasyColliders.Length; i++)
                {
                    if (_fantasyColliders[i] != null)
                    {
                        _fantasyColliders[i].enabled = !isReal;
                    }
                }
            }
        }
    }
}
