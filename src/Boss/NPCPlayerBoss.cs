using EvroDor.Player;
using UnityEngine;

namespace EvroDor.Boss
{
    /// <summary>
    /// NPC that uses the same movement as the player: horizontal move speed and jump impulse.
    /// Optionally chases a target (e.g. the real player) and jumps at short intervals.
    /// Uses Rigidbody2D velocity for movement (not rb.position) so it doesn't jitter.
    /// Physics: uses frictionless material on NPC colliders so it doesn't get stuck on obstacles.
    /// If "Start On Enable" is false, NPC does not chase until StartFight() is called (e.g. by ProximityActivationTrigger).
    /// </summary>
    [RequireComponent(typeof(Rigidbody2D))]
    public sealed class NPCPlayerBoss : MonoBehaviour
    {
        [Header("References")]
        [SerializeField] private Rigidbody2D _rb;
        [SerializeField] private Transform _groundCheck;

        [Header("Movement (same as player)")]
        [SerializeField] private float _moveSpeed = 7f;
        [SerializeField] private float _jumpImpulse = 12f;
        [SerializeField] private int _maxJumps = 2;

        [Header("Grounding")]
        [SerializeField] private float _groundCheckRadius = 0.12f;
        [SerializeField] private LayerMask _groundMask = ~0;

        [Tooltip("Who to chase (e.g. real player). If null, NPC may patrol or stand still.")]
        [SerializeField] private Transform _chaseTarget;
        [Tooltip("Jump at interval: set both > 0. If Max is 0, NPC only jumps when wall ahead.")]
        [SerializeField] private float _jumpIntervalMin;
        [SerializeField] private float _jumpIntervalMax;
        [Header("AI")]
        [Tooltip("Distance within which we consider 'reached' target (stop moving).")]
        [SerializeField] private float _chaseReachDistance = 0.5f;
        [Tooltip("Raycast down from feet: if wall ahead and ground, jump. Uses this horizontal offset.")]
        [SerializeField] private float _obstacleCheckDistance = 0.4f;
        [SerializeField] private LayerMask _obstacleMask = ~0;

        [Tooltip("Flip to face movement direction.")]
        [SerializeField] private bool _flipByMovement = true;
        [Tooltip("Facing right = scale.x positive. Set false if sprite faces left by default.")]
        [SerializeField] private bool _facingRightDefault = true;
        [Header("Flip")]
        [Tooltip("Transform to flip (sprite/visual root). If null, uses this transform.")]
        [SerializeField] private Transform _flipTarget;

        [Header("Animator (optional, same params as player)")]
        [SerializeField] private Animator _animator;
        [SerializeField] private string _speedParam = "Speed";
        [SerializeField] private string _isGroundedParam = "IsGrounded";
        [SerializeField] private string _jumpParam = "Jump";
        [SerializeField] private string _landedParam = "Landed";

        [Header("Melee damage (no setup: when close, deal damage every interval)")]
        [Tooltip("When player is within this distance, deal damage every interval.")]
        [SerializeField] private float _meleeRange = 1.5f;
        [Tooltip("Deal damage every this many seconds while in range.")]
        [SerializeField] private float _meleeIntervalSeconds = 1f;
        [SerializeField] private float _meleeDamageAmount = 5f;

        [Header("Projectiles (while chasing)")]
        [SerializeField] private NPCProjectile _projectilePrefab;
        [Tooltip("Optional spawn point. If null, uses this transform.")]
        [SerializeField] private Transform _firePoint;
        [SerializeField] private float _fireIntervalSeconds = 2f;

        [Header("Activation")]
        [Tooltip("If false, NPC does not chase until StartFight() is called (e.g. by ProximityActivationTrigger).")]
        [SerializeField] private bool _startOnEnable = true;

        /// <summary>Frictionless material so Rigidbody2D velocity isn't dampened by collider friction (which causes jitter).</summary>
        private static PhysicsMaterial2D _frictionlessMaterial;

        public bool IsGrounded => _isGrounded;
        public float MoveInput => _moveInput;
        public float VelocityX => _rb != null ? _rb.linearVelocity.x : 0f;

        private float _moveInput;
        private bool _jumpPressed;
        private bool _isActive;
        private float _lastAttackTime = -999f;
        private float _lastFireTime = -999f;
        private bool _isGrounded;
        private bool _wasGrounded;
        private int _jumpsRemaining;
        private float _nextJumpTime;
        private int _speedHash;
        private int _isGroundedHash;
        private int _jumpHash;
        private int _landedHash;

        private void Reset()
        {
            _rb = GetComponent<Rigidbody2D>();
        }

        private void Awake()
        {
            if (_rb == null) _rb = GetComponent<Rigidbody2D>();
            // Starts with full jumps; UpdateGrounded refills them each frame the feet touch
            // ground and the body is not rising.
            _jumpsRemaining = _maxJumps;
            // With both interval fields at 0, Random.Range returns 0 and the first timed jump is
            // never used, because UpdateAIInput also needs Max > 0.
            _nextJumpTime = Time.time + Random.Range(_jumpIntervalMin, _jumpIntervalMax);
            // Same behavior as player: no friction so the boss doesn't get stuck on ground/walls
            if (_frictionlessMaterial == null)
                _frictionlessMaterial = new PhysicsMaterial2D("NPCFrictionless") { friction = 0f };
            foreach (Collider2D c in GetComponentsInChildren<Collider2D>())
            {
                if (c.enabled) c.sharedMaterial = _frictionlessMaterial;
            }
            // Smooth when carried on moving platform: track platform surface continuously
            if (_rb != null)
            {
                _rb.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
                // A gravity scale of zero or less would leave the jump impulse with nothing
                // pulling the body back down.
                if (_rb.gravityScale <= 0f)
                    _rb.gravityScale = 1f;
            }
            if (_animator != null)
            {
                _speedHash = Animator.StringToHash(_speedParam);
                _isGroundedHash = Animator.StringToHash(_isGroundedParam);
                _jumpHash = Animator.StringToHash(_jumpParam);
                _landedHash = Animator.StringToHash(_landedParam);
            }
            // Chasing and melee both stay off until this flag is set here or by StartFight.
            _isActive = _startOnEnable;
        }

        /// <summary>Call to begin chasing/jumping. Used when "Start On Enable" is false (e.g. by proximity trigger).</summary>
        public void StartFight()
        {
            _isActive = true;
        }

        private void Update()
        {
            // Order matters: grounding refills jumps before the AI decides whether it can jump
            // this frame.
            UpdateGrounded();
            UpdateAIInput();
            TryAttack();
            TryFire();
            // The animator trigger fires on the request, even if FixedUpdate later finds no jumps
            // left.
            if (_animator != null && _jumpPressed)
                _animator.SetTrigger(_jumpHash);
            UpdateFlip();
        }

        private void LateUpdate()
        {
            UpdateAnimator();
            // Stored after the animator reads it, so Landed fires only on the first grounded
            // frame.
            _wasGrounded = _isGrounded;
        }

        private void FixedUpdate()
        {
            Vector2 v = _rb.linearVelocity;
            // Only x is overwritten; y keeps gravity and jump impulse.
            v.x = _moveInput * _moveSpeed;
            _rb.linearVelocity = v;
            if (_jumpPressed && _jumpsRemaining > 0)
            {
                _rb.AddForce(Vector2.up * _jumpImpulse, ForceMode2D.Impulse);
                _jumpsRemaining--;
            }
            // Cleared here, so a request made across several Updates before one physics step still
            // gives a single jump.
            _jumpPressed = false;
        }

        private void UpdateGrounded()
        {
            if (_groundCheck == null)
            {
                _isGrounded = false;
                return;
            }
            Collider2D hit = Physics2D.OverlapCircle(_groundCheck.position, _groundCheckRadius, _groundMask);
            _isGrounded = hit != null;
            // Not while rising: feet still near the ground after a jump must not refill it.
            if (_isGrounded && _rb.linearVelocity.y <= 0f)
                _jumpsRemaining = _maxJumps;
        }

        private void UpdateAIInput()
        {
            // Reset each frame, so an inactive NPC or one with no target stands still.
            _moveInput = 0f;
            if (!_isActive) return;
            if (_chaseTarget == null) return;

            float dx = _chaseTarget.position.x - transform.position.x;
            // Inside the reach distance it neither moves nor jumps.
            if (Mathf.Abs(dx) <= _chaseReachDistance) return;

            _moveInput = dx > 0f ? 1f : -1f;

            bool wantJump = false;
            if (_isGrounded && _jumpsRemaining > 0)
            {
                if (_jumpIntervalMax > 0f && Time.time >= _nextJumpTime)
                {
                    wantJump = true;
                    // The next jump lands between max(Min, 0.1) and that plus (Max - Min) seconds
                    // from now; for Min 1 and Max 3, 1 to 3 seconds.
                    _nextJumpTime = Time.time + Mathf.Max(_jumpIntervalMin, 0.1f) + Random.Range(0f, Mathf.Max(0f, _jumpIntervalMax - _jumpIntervalMin));
                }
                else if (HasObstacleAhead())
                    wantJump = true;
            }
            if (wantJump) _jumpPressed = true;
        }

        /// <summary>When player is close, deal damage every interval (no setup: NPC only needs to be in the scene).</summary>
        private void TryAttack()
        {
            // This melee is distance based and separate from NPCMeleeHitbox; both can damage the
            // player.
            if (!_isActive || _chaseTarget == null) return;
            if (Time.time - _lastAttackTime < _meleeIntervalSeconds) return;
            if (Vector2.Distance(transform.position, _chaseTarget.position) > _meleeRange) return;
            _lastAttackTime = Time.time;
            // Searches the target's children, unlike the hitbox, which searches parents.
            PlayerHealth health = _chaseTarget.GetComponentInChildren<PlayerHealth>();
            if (health != null)
                health.TakeDamage(_meleeDamageAmount);
        }

        /// <summary>While chasing, fires one level projectile toward the target every interval.</summary>
        private void TryFire()
        {
            if (!_isActive || _chaseTarget == null || _projectilePrefab == null) return;
            if (Time.time - _lastFireTime < _fireIntervalSeconds) return;
            _lastFireTime = Time.time;
            Vector3 origin = _firePoint != null ? _firePoint.position : transform.position;
            NPCProjectile projectile = Instantiate(_projectilePrefab, origin, Quaternion.identity);
            projectile.SetDirection(_chaseTarget.position - origin);
            projectile.SetOwner(transform);
        }

        /// <summary>True if something other than the target or the NPC itself is close ahead of the feet in the movement direction.</summary>
        private bool HasObstacleAhead()
        {
            if (_groundCheck == null || Mathf.Abs(_moveInput) < 0.01f) return false;
            Vector2 feet = _groundCheck.position;
            float dirX = _moveInput > 0f ? 1f : -1f;
            // The ray is 0.2 longer than the set distance; the default 0.4 casts 0.6.
            // All hits, nearest first: the ray starts inside the NPC's own collider, which must not
            // hide a wall behind it.
            foreach (RaycastHit2D hit in Physics2D.RaycastAll(feet, Vector2.right * dirX, _obstacleCheckDistance + 0.2f, _obstacleMask))
            {
                // Hits on the target or on the NPC's own hierarchy don't count as walls.
                if (_chaseTarget != null && hit.collider.transform.root == _chaseTarget.root) continue;
                if (hit.collider.transform.root == transform.root) continue;
                return true;
            }
            return false;
        }

        private void UpdateAnimator()
        {
            if (_animator == null) return;
            float speed = Mathf.Abs(VelocityX);
            _animator.SetFloat(_speedHash, speed);
            _animator.SetBool(_isGroundedHash, _isGrounded);
            if (!_wasGrounded && _isGrounded)
                _animator.SetTrigger(_landedHash);
        }

        private void UpdateFlip()
        {
            if (!_flipByMovement || Mathf.Abs(_moveInput) < 0.01f) return;
            Transform target = _flipTarget != null ? _flipTarget : transform;
            bool wantFacingRight = _moveInput > 0f;
            // Default right with move left gives -1; default left with move left gives +1.
            float wantScaleX = (_facingRightDefault ? 1f : -1f) * (wantFacingRight ? 1f : -1f);
            Vector3 s = target.localScale;
            // The scale is written only when the sign must change, keeping its size.
            if (Mathf.Sign(s.x) != Mathf.Sign(wantScaleX))
            {
                s.x = Mathf.Abs(s.x) * wantScaleX;
                target.localScale = s;
            }
        }

        private void OnDrawGizmosSelected()
        {
            if (_groundCheck == null) return;
            Gizmos.color = _isGrounded ? Color.green : Color.yellow;
            Gizmos.DrawWireSphere(_groundCheck.position, _groundCheckRadius);
        }
    }
}
