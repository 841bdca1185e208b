/*
 * On the owner, each frame eases this object's local position and rotation toward one AnimPos
 * target. The target is chosen by priority: reloading first, then aiming, then the movement state.
 * Position uses Lerp and rotation Slerp, both scaled by the target's own speed times deltaTime.
 * The result is an exponential-style ease, not a fixed-length animation. Reloading uses groundPos,
 * the same pose as walking.
 */
using UnityEngine;
using Unity.Netcode;

public class GroundAnimations : NetworkBehaviour
{
    /// <summary>
    /// Both references are dereferenced every owner frame, so they must be set in the Inspector.
    /// </summary>
    [SerializeField] Movement_Controller mc = null;
    [SerializeField] Weapon_Controller wc = null;

    /// <summary>
    /// Each AnimPos supplies a local position, Euler angles in rot and an easing speed.
    /// </summary>
    public AnimPos groundPos;
    public AnimPos sprintPos;
    public AnimPos wallrunPos;
    public AnimPos aimPos;

    /// <summary>
    /// Sampled with downward speed scaled by 0.1 to lift the held object while airborne.
    /// </summary>
    public AnimationCurve airDisplacement;
    
    // Update is called once per frame
    void Update()
    {
        if (!IsOwner) return;

        // Reload is checked first, so it overrides both aiming and movement poses.
        if (wc.isReloading) {
            transform.localPosition = Vector3.Lerp(transform.localPosition, groundPos.pos, Time.deltaTime * groundPos.speed);
            // The rotation is composed as X, then Y, then Z axis rotations multiplied in that
            // order. This can differ from Quaternion.Euler given the same angles.
            Quaternion rotationX = Quaternion.AngleAxis(groundPos.rot.x, Vector3.right);
            Quaternion rotationY = Quaternion.AngleAxis(groundPos.rot.y, Vector3.up);
            Quaternion rotationZ = Quaternion.AngleAxis(groundPos.rot.z, Vector3.forward);

            transform.localRotation = Quaternion.Slerp(transform.localRotation, rotationX * rotationY * rotationZ, Time.deltaTime * groundPos.speed);
        }
        else if (wc.isAiming) {
            // Aiming outranks every movement state, so aimPos also holds in the air.
            transform.localPosition = Vector3.Lerp(transform.localPosition, aimPos.pos, Time.deltaTime * aimPos.speed);
            Quaternion rotationX = Quaternion.AngleAxis(aimPos.rot.x, Vector3.right);
            Quaternion rotationY = Quaternion.AngleAxis(aimPos.rot.y, Vector3.up);
            Quaternion rotationZ = Quaternion.AngleAxis(aimPos.rot.z, Vector3.forward);

            transform.localRotation = Quaternion.Slerp(transform.localRotation, rotationX * rotationY * rotationZ, Time.deltaTime * aimPos.speed);
        }
        else if (mc.state == Movement_Controller.PlayerState.Airborne) {
            // Example: falling at velocity.y = -10 samples the curve at 1. If the curve gives 0.5
            // there, the target rises 0.225 above groundPos.pos. Rising velocities sample negative
            // inputs.
            transform.localPosition = Vector3.Lerp(transform.localPosition, groundPos.pos + Vector3.up * airDisplacement.Evaluate(-mc.rb.velocity.y * 0.1f) * 0.45f, Time.deltaTime * groundPos.speed);
            Quaternion rotationX = Quaternion.AngleAxis(groundPos.rot.x, Vector3.right);
            Quaternion rotationY = Quaternion.AngleAxis(groundPos.rot.y, Vector3.up);
            Quaternion rotationZ = Quaternion.AngleAxis(groundPos.rot.z, Vector3.forward);

            transform.localRotation = Quaternion.Slerp(transform.localRotation, rotationX * rotationY * rotationZ, Time.deltaTime * groundPos.speed);
        }
        else if (mc.state == Movement_Controller.PlayerState.Walking) {
            // Walking shares groundPos with reloading, so finishing a reload while walking causes
            // no pose change.
            transform.localPosition = Vector3.Lerp(transform.localPosition, groundPos.pos, Time.deltaTime * groundPos.speed);
            Quaternion rotationX = Quaternion.AngleAxis(groundPos.rot.x, Vector3.right);
            Quaternion rotationY = Quaternion.AngleAxis(groundPos.rot.y, Vector3.up);
            Quaternion rotationZ = Quaternion.AngleAxis(groundPos.rot.z, Vector3.forward);

            transform.localRotation = Quaternion.Slerp(transform.localRotation, rotationX * rotationY * rotationZ, Time.deltaTime * groundPos.speed);
        }
        else if (mc.state == Movement_Controller.PlayerState.Sprinting) {
            // Sprinting uses its own pose and speed.
            transform.localPosition = Vector3.Lerp(transform.localPosition, sprintPos.pos, Time.deltaTime * sprintPos.speed);
            Quaternion rotationX = Quaternion.AngleAxis(sprintPos.rot.x, Vector3.right);
            Quaternion rotationY = Quaternion.AngleAxis(sprintPos.rot.y, Vector3.up);
            Quaternion rotationZ = Quaternion.AngleAxis(sprintPos.rot.z, Vector3.forward);

            transform.localRotation = Quaternion.Slerp(transform.localRotation, rotationX * rotationY * rotationZ, Time.deltaTime * sprintPos.speed);
        }
        else if (mc.state == Movement_Controller.PlayerState.Wallrunning) {
            // If the state matches none of these branches, the transform is left where it is.
            transform.localPosition = Vector3.Lerp(transform.localPosition, wallrunPos.pos, Time.deltaTime * wallrunPos.speed);
            Quaternion rotationX = Quaternion.AngleAxis(wallrunPos.rot.x, Vector3.right);
            Quaternion rotationY = Quaternion.AngleAxis(wallrunPos.rot.y, Vector3.up);
            Quaternion rotationZ = Quaternion.AngleAxis(wallrunPos.rot.z, Vector3.forward);

            transform.localRotation = Quaternion.Slerp(transform.localRotation, rotationX * rotationY * rotationZ, Time.deltaTime * wallrunPos.speed);
        }
    }
}
