/*
 * Lets an airborne player run along walls by driving the shared Movement_Controller. Once the
 * cooldown has expired, Update casts rays left and right, and a hit starts a run. The run turns
 * velocity along the wall and sets speed, drag, gravity and the controller state. During a run,
 * Update steers along the wall and shifts gravity by gravityAccel per second, and FixedUpdate
 * presses toward the wall. The run ends on a jump, on steering away, on losing the wall or on
 * nearing the ground.
 */
using UnityEngine;
using static Movement_Controller;

[RequireComponent(typeof(Movement_Controller))]
public class Wallrunning : MonoBehaviour
{
    [SerializeField] private float maxWallDistance = 1;
    [SerializeField] private LayerMask layerMask;

    /// <summary>
    /// targetHeight is the height above ground a run tries to settle at; the run ends when ground
    /// is within 1 + minHeight below.
    /// </summary>
    [SerializeField] private float cooldownTime = 1, minHeight = 1, targetHeight;
	[Header("Forces")]
	[SerializeField] private Vector2 jumpOffImpulse = default;
    [SerializeField] private float initImpulse = 5;

    private float _jumpTimer, _cooldownTimer;

    [SerializeField] private float wallrunSpeed = default;
    [SerializeField] private float wallrunDrag = default;
	[Header("Gravity")]
	[SerializeField] private float gravityAccel, startGrav;
	/// <summary>
	/// Slot 0 holds the left ray's hit (k = -1) and slot 1 the right ray's (k = 1), as c counts the
	/// loop passes.
	/// </summary>
	private RaycastHit[] mainHit = new RaycastHit[2];
	private float startHeight;

	[HideInInspector] public bool left;

	Movement_Controller mc;
	Rigidbody rb;
	Transform orientation;

	bool on;

    // Start is called before the first frame update
    void Start()
    {
        mc = GetComponent<Movement_Controller>();

        rb = mc.rb;
        orientation = mc.orientation;
    }

    // Update is called once per frame
    void Update()
    {
		_cooldownTimer -= Time.deltaTime;

		_jumpTimer -= Time.deltaTime;

		int c = -1;

		for (int k = -1; k <= 1; k += 2)
		{
			c++;
			// The ray is cast before the state test, so both slots refresh; StartWallrun sets the
			// state to Wallrunning, so if both sides hit, only the left starts a run.
			if(_cooldownTimer < 0 && Physics.Raycast(transform.position, orientation.right * k, out mainHit[c], maxWallDistance + 0.5f, layerMask) && mc.state == PlayerState.Airborne)
			{
				left = c == 0;
				StartWallrun();
				Debug.Log("??");
			}
		}

		on = mc.state == PlayerState.Wallrunning;
		if (on)
		{ 
			Wallrun();
		}
	}
	private void FixedUpdate()
	{
		if (on)
		{
			// Pushes along the inverted wall normal, into the wall, with a force of 100 each
			// physics step.
			rb.AddForce(left ? mainHit[0].normal * -100 : mainHit[1].normal * -100);
		}
	}
	private void StartWallrun()
	{
		bool fell = Physics.Raycast(transform.position, Vector3.down, out RaycastHit heightHit, targetHeight + 1, layerMask);
		
		// Grace period that keeps Wallrun's jump and ground checks from acting in the first 0.1 s.
		_jumpTimer = 0.1f;

		mc.useChangeState = false;
        mc.state = PlayerState.Wallrunning;


        // Crossing the wall normal with up gives a direction along the wall, flipped to match the
        // way the player faces.
        Vector3 normal = Vector3.Cross(left ? mainHit[0].normal : mainHit[1].normal, Vector3.up);

		if(Vector3.Dot(orientation.forward, normal) < 0)
		{
			normal *= -1;
		}
        // A fast or steep entry (speed over 13, or vertical speed over 4) keeps half its
        // horizontal speed, so 20 becomes 10 along the wall; a slower entry keeps its full speed,
        // redirected.
        if (rb.velocity.magnitude > 13 || Mathf.Abs(rb.velocity.y) > 4)
        {
            if (Vector3.Dot(normal, orientation.forward) > 0)
            {
                rb.velocity = normal * new Vector3(rb.velocity.x, 0, rb.velocity.z).magnitude * 0.5f;
            }
            else
            {
                rb.velocity = -normal * new Vector3(rb.velocity.x, 0, rb.velocity.z).magnitude * 0.5f;
            }
        }
        else
		{
			if (Vector3.Dot(normal, orientation.forward) > 0)
			{
				rb.velocity = normal * rb.velocity.magnitude;
			}
			else
			{
				rb.velocity = -normal * rb.velocity.magnitude;
			}
		}
		

        mc._speed = wallrunSpeed;

        rb.drag = wallrunDrag;

		startHeight = transform.position.y - heightHit.point.y;

		on = false;
		Debug.DrawLine(transform.position + Vector3.up * 2, (left ? -mainHit[0].normal : -mainHit[1].normal) + transform.position + Vector3.up * 2, Color.red, 20);
		// Near the ground: with no wall 1.5 up, gravity is -12.56 with no lift. Otherwise the lift
		// is ((gap to targetHeight) * 4)^2, clamped to 2..10, so a gap of 0.5 gives 4. Very close
		// ground adds 2 * gap more and uses -6.28, otherwise -3.14.
		if (fell)
		{
			if (!Physics.Raycast(transform.position + Vector3.up * 1.5f, (left ? -mainHit[0].normal : -mainHit[1].normal), 1, layerMask))
			{
				mc._gravity = -12.56f;
				return;
			}
			rb.velocity = new Vector3(rb.velocity.x, Mathf.Clamp(Mathf.Pow((heightHit.point.y + targetHeight - transform.position.y) * 4, 2), 2f, 10f), rb.velocity.z);
			if (Physics.Raycast(transform.position, Vector3.down, 1 + minHeight * 2))
			{
				rb.velocity += Vector3.up * (heightHit.point.y + targetHeight - transform.position.y) * 2;
				Debug.Log(rb.velocity);
                mc._gravity = -6.28f;
                
            }
			else
			{
                mc._gravity = -3.14f;
            }
        }
		else
		{
			mc._gravity = startGrav;
		}
	}
	private void Wallrun()
	{
		Vector3 normal = Vector3.Cross(left ? mainHit[0].normal : mainHit[1].normal, Vector3.up);

		if (Vector3.Dot(orientation.forward, normal) < 0)
		{
			normal *= -1;
		}
		mc._gravity += Time.deltaTime * gravityAccel;
		// With no forward or back input the player keeps moving forward along the wall.
		mc.moveDir = (mc.moveInput.y == 0 ? 1f : mc.moveInput.y) * normal;

		if (_jumpTimer < 0)
		{
			if (Input.GetKeyDown(KeyCode.Space))
			{
				StopWallrun(true);
			}
			else if ((left ? mc.moveInput.x == 1 : mc.moveInput.x == -1))
			{
				rb.AddForce(left ? mainHit[0].normal : mainHit[1].normal, ForceMode.Impulse);
				StopWallrun(false);
			}
		}

		bool wallFound = false;
		int c = -1;
		for (int k = -1; k <= 1; k += 2)
		{
			c++;
			if (Physics.Raycast(transform.position, orientation.right * k, out mainHit[c], maxWallDistance + 0.5f, layerMask))
			{
				wallFound = true;
			}
		}

		if (Physics.Raycast(transform.position, Vector3.down, 1 + minHeight) && _jumpTimer < 0)
		{
			wallFound = false;
		}

		if (!wallFound)
		{
			StopWallrun(false);
		}
	}
	/// <summary>
	/// Gravity resets to 13.53. A jump-off keeps horizontal speed, adds jumpOffImpulse.x outward
	/// and .y upward, and uses the normal cooldown; any other stop sets five times the cooldown.
	/// </summary>
	private void StopWallrun(bool jumpOff)
	{
		mc.useChangeState = true;
		mc.state = PlayerState.Airborne;
		mc._gravity = 13.53f;

		if (jumpOff)
		{
            rb.velocity = new Vector3(rb.velocity.x, 0, rb.velocity.z) + (left ? mainHit[0].normal : mainHit[1].normal) * jumpOffImpulse.x + Vector3.up * jumpOffImpulse.y;
            _cooldownTimer = cooldownTime;
			return;
		}
        _cooldownTimer = cooldownTime * 5;
        on = false;
    }
}
