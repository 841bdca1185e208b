/*
 * On the owner, each frame picks a BobbingVars preset from the movement state and pushes it into
 * the sibling Bobbing component. It also decides whether bobbing is allowed while aiming, and
 * feeds the input magnitude in as movementMultiplayer.
 */
using UnityEngine;
using Unity.Netcode;

[RequireComponent(typeof(Bobbing))]
public class Bobbing_Controller : NetworkBehaviour {
    // Reference variables
    [Header("References")]
    [SerializeField] Movement_Controller mc = null;
    [SerializeField] Weapon_Controller wc = null;
    [SerializeField] public bool bobWhileAiming;
    Bobbing bobbing;

    // Local Variables
    [Header("Variables")]
    [SerializeField] Bobbing.BobbingVars walking;
    [SerializeField] Bobbing.BobbingVars sprinting;
    [SerializeField] Bobbing.BobbingVars wallrunning;

    void Start() {
        bobbing = GetComponent<Bobbing>();
    }

    void Update() {
        if (!IsOwner) return;

        switch (mc.state) {
            case Movement_Controller.PlayerState.Airborne:
                // Airborne zeroes every setting and turns bobbing off, so Bobbing eases back to
                // the origin.
                bobbing.vars = new Bobbing.BobbingVars() {
                    pow = Vector3.zero
                };
                bobbing.useBobbing = false;
                break;
            case Movement_Controller.PlayerState.Walking:
                bobbing.vars = walking;
                // Bobbing stays on while aiming only if bobWhileAiming is set.
                bobbing.useBobbing = bobWhileAiming || !wc.isAiming;
                break;
            case Movement_Controller.PlayerState.Sprinting:
                bobbing.vars = sprinting;
                bobbing.useBobbing = bobWhileAiming || !wc.isAiming;
                break;
            case Movement_Controller.PlayerState.Wallrunning:
                bobbing.vars = wallrunning;
                bobbing.useBobbing = bobWhileAiming || !wc.isAiming;
                break;
        }
        // When bobbing is off, movementMultiplayer keeps its last value, but Bobbing ignores it
        // because useBobbing is false.
        if (!bobbing.useBobbing) return;
        
        // A normalized nonzero input has length 1, and a zero vector normalizes to zero. So this
        // is effectively a moving or not-moving switch, not an analog scale.
        bobbing.movementMultiplayer = (mc.moveInput.normalized).magnitude;
    }
}
