/*
 * Drives the locally owned player's rigidbody. Each Update reads raw axis input, raycasts for
 * ground, picks a PlayerState in StateCheck and applies that state's speed, drag, gravity and jump
 * allowance in StateUpdate. FixedUpdate turns those values into forces, always adding its own
 * downward gravity. Jump sets vertical velocity directly. Only the owning client runs any of it,
 * and other instances disable themselves.
 */
using System;
using UnityEngine;
using Unity.Netcode;
using UnityEngine.UI;

public class Movement_Controller : NetworkBehaviour
{
    [Header("References")]
    public Weapon_Controller wc;

    public Transform orientation;
    public Rigidbody rb;

    [Header("Speed variables")]
    [SerializeField] private float groundSpeed;
    [SerializeField] private float sprintSpeed;
    [HideInInspector] public float _speed;

    [SerializeField] private float jumpForce;

    [Header("Air strafing")]
    [SerializeField] private float MaxAirSpeed;
    [SerializeField] private float AirStrafeForce;

    [Header("Physics variables")]
    [SerializeField] private float groundDrag;
    [SerializeField] private float airDrag;
    public LayerMask layerMask;

    /// <summary>
    /// Set by StateUpdate in the grounded and airborne states and raised by Jump. While
    /// wallrunning, Wallrunning sets it when the run starts and raises it every frame.
    /// </summary>
    [HideInInspector] public float _gravity;

    [HideInInspector] public PlayerState state;

    [HideInInspector] public Vector2 moveInput { get; private set; }

    [HideInInspector] public Vector3 moveDir;

    [HideInInspector] public bool isGrounded { get; private set; }

    /// <summary>
    /// Reset to 1 whenever StateUpdate runs in a grounded or wallrunning state, and decremented
    /// only by an air jump, so one extra jump is available after leaving the ground.
    /// </summary>
    [HideInInspector] public int jumpCount;
    private float jumpTimer;

    public enum PlayerState
    {
        Walking,
        Sprinting,
        Airborne,
        Wallrunning
    }

    [Header("Misc variables")]
    [HideInInspector] public bool useChangeState = true;

    private void Start()
    {
        if (!IsOwner)
        {
            enabled = false;
            return;
        }
    }

    private bool IsGrounded()
    {
        // The ray starts at the transform position and reaches 0.15 past localScale.y, so its
        // reach grows with the object's vertical scale, and only layers in layerMask count.
        return Physics.Raycast(transform.position, Vector3.down, transform.localScale.y + 0.15f, layerMask);
    }

    private void Update()
    {
        if (!IsOwner)
        {
            return;
        }

        moveInput = new Vector2(Input.GetAxisRaw("Horizontal"), Input.GetAxisRaw("Vertical"));

        isGrounded = IsGrounded();

        StateCheck();

        StateUpdate();

        if (state == PlayerState.Wallrunning)
            return;

        //Player Jump
        if (Input.GetKeyDown(KeyCode.Space) && jumpCount > 0)
        {
            Jump();
            return;
        }
    }

    private void StateCheck()
    {
        if (!useChangeState)
            return;

        if (!isGrounded)
        {
            if (state != PlayerState.Airborne && state != PlayerState.Wallrunning)
                state = PlayerState.Airborne;
            return;
        }

        // Sprinting needs Shift and W held together while not aiming, so strafing or backing up
        // with Shift stays Walking.
        if (Input.GetKey(KeyCode.LeftShift) && Input.GetKey(KeyCode.W) && !wc.isAiming)
        {
            if (state != PlayerState.Sprinting)
                state = PlayerState.Sprinting;
            return;
        }

        if (state != PlayerState.Walking)
            state = PlayerState.Walking;
        return;
    }

    void StateUpdate()
    {
        switch (state)
        {
            case PlayerState.Walking:
                moveDir = (orientation.right * moveInput.x + orientation.forward * moveInput.y).normalized;

                _speed = groundSpeed;
                rb.drag = groundDrag;
                _gravity = 9.81f;

                jumpCount = 1;
                jumpTimer = 0f;
                break;

            case PlayerState.Sprinting:

                moveDir = (orientation.right * moveInput.x + orientation.forward * moveInput.y).normalized;

                _speed = sprintSpeed;
                rb.drag = groundDrag;
                _gravity = 9.81f;

                jumpCount = 1;
                jumpTimer = 0f;
                break;

            // Airborne leaves moveDir and _speed alone, because the air branch of FixedUpdate uses
            // only the sideways input.
            case PlayerState.Airborne:
                rb.drag = airDrag;
                _gravity = 13.53f;

                jumpTimer += Time.deltaTime;
                break;
            // Wallrunning sets and raises _gravity itself.
            case PlayerState.Wallrunning:
                jumpCount = 1;
                jumpTimer = 0f;
                break;
        }
    }

    private void FixedUpdate()
    {
        if (!IsOwner)
        {
            return;
        }

        //Grounded movement force
        if (state != PlayerState.Airborne)
        {
            rb.AddForce(moveDir * _speed + _gravity * Vector3.down, ForceMode.Acceleration);
            return;

        }

        //Airbourne movement force
        rb.AddForce(AirMovement(orientation.right * moveInput.x), ForceMode.VelocityChange);
        rb.AddForce(_gravity * Vector3.down, ForceMode.Acceleration);
        return;

    }

    private void Jump()
    {
        // A press within 0.1 s of leaving the ground does nothing and keeps jumpCount.
        if (state == PlayerState.Airborne && jumpTimer < 0.1f)
            return;

        Debug.Log("Jump " + Enum.GetName(typeof(PlayerState), state));

        _gravity = 13.53f;

        // An air jump spends one jumpCount and sets vertical velocity to 75% of jumpForce (10
        // gives 7.5). A grounded jump sets the full value and leaves jumpCount at 1.
        if (!isGrounded)
        {
            jumpCount--;
            rb.velocity = new Vector3(rb.velocity.x, jumpForce * 0.75f, rb.velocity.z);
            return;
        }

        rb.velocity = new Vector3(rb.velocity.x, jumpForce, rb.velocity.z);
        return;
    }

    /// <summary>
    /// Returns an instant velocity change along direction. projVel is the current velocity along it.
    /// If that is under MaxAirSpeed, or points away (dot ≤ 0), a push of AirStrafeForce is clamped
    /// so the speed along the direction cannot pass MaxAirSpeed. With MaxAirSpeed 5, AirStrafeForce
    /// 2 and 4.5 already toward it, the push is 0.5. Zero input gives zero.
    /// </summary>
    private Vector3 AirMovement(Vector3 direction)
    {

        Vector3 projVel = Vector3.Project(GetComponent<Rigidbody>().velocity, direction);

        bool isAway = Vector3.Dot(direction, projVel) <= 0f;

        if (projVel.magnitude < MaxAirSpeed || isAway)
        {
            var v = direction.normalized * AirStrafeForce;

            if (!isAway)
                v = Vector3.ClampMagnitude(v, MaxAirSpeed - projVel.magnitude);
            else
                v = Vector3.ClampMagnitude(v, MaxAirSpeed + projVel.magnitude);

            return v;
        }


        return Vector3.zero;
    }

}
