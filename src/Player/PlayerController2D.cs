using System;
using EvroDor.Core;
using UnityEngine;

namespace EvroDor.Player
{
    /// <summary>
    /// Keyboard movement for the player: Rigidbody2D velocity, a move speed, a jump impulse and
    /// two jumps. NPCPlayerBoss copies this movement. In the Real world the speed is scaled by
    /// GameManager's fatigue factor.
    /// </summary>
    [RequireComponent(typeof(Rigidbody2D))]
    public sealed class PlayerController2D : MonoBehaviour
    {
        public static event Action<Vector3> OnJumped;
        public static event Action<Vector3> OnLanded;

        [Header("References")]
        [SerializeField] private Rigidbody2D _rb;
        [SerializeField] private Transform _groundCheck;

        [Header("Movement")]
        [SerializeField] private float _moveSpeed = 7f;
        [SerializeField] private float _jumpImpulse = 12f;
        [SerializeField] private int _maxJumps = 2;

        [Header("Grounding")]
        [SerializeField] private float _groundCheckRadius = 0.12f;
        [SerializeField] private LayerMask _groundMask = ~0;

        [Header("Input (legacy)")]
        [SerializeField] private KeyCode _jumpKey = KeyCode.Space;

        [Header("Knockback")]
        [Tooltip("Seconds after a knockback during which input does not override the horizontal push.")]
        [SerializeField] private float _knockbackControlLockSeconds = 0.2f;

        /// <summary>Frictionless material so collider friction doesn't dampen the velocity.</summary>
        private static PhysicsMaterial2D _frictionlessMaterial;

        public bool IsGrounded => _isGrounded;
        public float MoveInput => _moveInput;
        public float VelocityX => _rb != null ? _rb.linearVelocity.x : 0f;

        private float _moveInput;
        private bool _jumpPressed;
        private bool _isGrounded;
        // Starts true so a player placed on the ground does not report a landing.
        private bool _wasGrounded = true;
        private int _jumpsRemaining;
        private float _knockbackUntil = -999f;

        private void Awake()
        {
            if (_rb == null) _rb = GetComponent<Rigidbody2D>();
            _jumpsRemaining = _maxJumps;
            if (_frictionlessMaterial == null)
                _frictionlessMaterial = new PhysicsMaterial2D("PlayerFrictionless") { friction = 0f };
            foreach (Collider2D c in GetComponentsInChildren<Collider2D>())
            {
                if (c.enabled) c.sharedMaterial = _frictionlessMaterial;
            }
        }

        private void Update()
        {
            UpdateGrounded();
            _moveInput = Input.GetAxisRaw("Horizontal");
            // Kept until FixedUpdate, so a press between two physics steps is not lost.
            if (Input.GetKeyDown(_jumpKey)) _jumpPressed = true;
        }

        private void FixedUpdate()
        {
            if (_rb == null) return;
            Vector2 v = _rb.linearVelocity;
            // During a knockback the horizontal push is kept; y always keeps gravity and jumps.
            if (Time.time >= _knockbackUntil)
            {
                float factor = GameManager.Instance != null ? GameManager.Instance.GetFatigueFactor() : 1f;
                v.x = _moveInput * _moveSpeed * factor;
                _rb.linearVelocity = v;
            }
            if (_jumpPressed && _jumpsRemaining > 0)
            {
                _rb.AddForce(Vector2.up * _jumpImpulse, ForceMode2D.Impulse);
                _jumpsRemaining--;
                OnJumped?.Invoke(transform.position);
            }
            _jumpPressed = false;
        }

        private void UpdateGrounded()
        {
            _isGrounded = _groundCheck != null && Physics2D.OverlapCircle(_groundCheck.position, _groundCheckRadius, _groundMask) != null;
            // Not while rising: feet still near the ground after a jump must not refill it.
            if (_isGrounded && _rb.linearVelocity.y <= 0f)
                _jumpsRemaining = _maxJumps;
            if (_isGrounded && !_wasGrounded)
                OnLanded?.Invoke(transform.position);
            _wasGrounded = _isGrounded;
        }

        /// <summary>
        /// Replaces the velocity with the impulse (mass 1), so repeated hits don't stack.
        /// </summary>
        public void ApplyKnockback(Vector2 impulse)
        {
            if (_rb == null) return;
            _rb.linearVelocity = impulse;
            _knockbackUntil = Time.time + _knockbackControlLockSeconds;
        }
    }
}
