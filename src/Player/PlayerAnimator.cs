/*
 * Mirrors a PlayerController2D's state onto an Animator and onto the sprite's facing. Awake
 * resolves the animator and controller and hashes the parameter names once. LateUpdate copies
 * horizontal speed and grounded state into the Animator and flips localScale.x from move input.
 * Jump and landing triggers arrive through static controller events, subscribed in OnEnable and
 * removed in OnDisable.
 */
using UnityEngine;

namespace EvroDor.Player
{
    [RequireComponent(typeof(Animator))]
    public sealed class PlayerAnimator : MonoBehaviour
    {
        [Header("References")]
        [SerializeField] private Animator _animator;

        [Tooltip("If null, uses GetComponentInParent.")]
        [SerializeField] private PlayerController2D _controller;

        [Header("Parameter Names (match your Animator Controller)")]
        [SerializeField] private string _speedParam = "Speed";
        [SerializeField] private string _isGroundedParam = "IsGrounded";
        [SerializeField] private string _jumpParam = "Jump";
        [SerializeField] private string _landedParam = "Landed";

        [Header("Flip")]
        [Tooltip("Flip sprite based on movement direction. Uses this transform's localScale.")]
        [SerializeField] private bool _flipByMovement = true;

        [Tooltip("Facing right = scale.x positive. Set false if your sprite faces left by default.")]
        [SerializeField] private bool _facingRightDefault = true;

        /// <summary>
        /// Hashes are computed only in Awake, so editing the parameter name strings at runtime has
        /// no effect until the component is recreated.
        /// </summary>
        private int _speedHash;
        private int _isGroundedHash;
        private int _jumpHash;
        private int _landedHash;

        private void Awake()
        {
            if (_animator == null)
            {
                _animator = GetComponent<Animator>();
            }

            if (_controller == null)
            {
                _controller = GetComponentInParent<PlayerController2D>();
                // If this component is on the same object as the controller, also fall back to GetComponent.
                if (_controller == null)
                {
                    _controller = GetComponent<PlayerController2D>();
                }
            }

            _speedHash = Animator.StringToHash(_speedParam);
            _isGroundedHash = Animator.StringToHash(_isGroundedParam);
            _jumpHash = Animator.StringToHash(_jumpParam);
            _landedHash = Animator.StringToHash(_landedParam);
        }

        private void OnEnable()
        {
            // These events are static, so the triggers fire for whichever PlayerController2D
            // raises them, not only the resolved _controller. Unsubscribing in OnDisable keeps a
            // disabled or destroyed animator off the invocation list.
            PlayerController2D.OnJumped += OnJumped;
            PlayerController2D.OnLanded += OnLanded;
        }

        private void OnDisable()
        {
            PlayerController2D.OnJumped -= OnJumped;
            PlayerController2D.OnLanded -= OnLanded;
        }

        /// <summary>
        /// LateUpdate runs after all Update calls of the frame, so controller values written in
        /// Update this frame are already in place here.
        /// </summary>
        private void LateUpdate()
        {
            if (_controller == null)
            {
                return;
            }

            if (_animator != null)
            {
                // Drive a blend-tree friendly speed value.
                var speedAbs = Mathf.Abs(_controller.VelocityX);
                _animator.SetFloat(_speedHash, speedAbs);
                _animator.SetBool(_isGroundedHash, _controller.IsGrounded);
            }

            if (_flipByMovement)
            {
                var moveInput = _controller.MoveInput;

                // Only flip when there is meaningful input to avoid jitter.
                if (Mathf.Abs(moveInput) > 0.01f)
                {
                    var shouldFaceRight = moveInput > 0f;

                    // This is intentionally transform-based so it works regardless of animator.
                    var desiredSign = (_facingRightDefault ? 1f : -1f) * (shouldFaceRight ? 1f : -1f);

                    var currentScale = transform.localScale;
                    // Writes localScale only when the sign differs, and keeps the magnitude; e.g.
                    // scale.x 2 on a right-facing sprite moving left becomes -2.
                    if (Mathf.Sign(currentScale.x) != Mathf.Sign(desiredSign))
                    {
                        currentScale.x = Mathf.Abs(currentScale.x) * desiredSign;
                        transform.localScale = currentScale;
                    }
                }
            }
        }

        private void OnJumped(Vector3 _)
        {
            if (_animator != null)
            {
                _animator.SetTrigger(_jumpHash);
            }
        }

        private void OnLanded(Vector3 _)
        {
            if (_animator != null)
            {
                _animator.SetTrigger(_landedHash);
            }
        }
    }
}
