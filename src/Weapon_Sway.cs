/*
 * Tilts the owner's weapon with mouse movement and eases it toward that pose. Vertical mouse input
 * pitches it, and horizontal input yaws and rolls it. Each is scaled by vars.pow and cut to 20%
 * while aiming. The result is applied on top of the rest rotation saved in Awake, blending at
 * vars.speed.
 */
using Unity.Netcode;
using UnityEngine;

public class Weapon_Sway : NetworkBehaviour
{
    Quaternion startRot;
    public WeaponSwayVars vars;
    public Camera_Controller cc;
    public Weapon_Controller wc;
    private void Awake()
    {
        startRot = transform.localRotation;
    }
    private void LateUpdate()
    {
        if (!IsOwner)
		{
            return;
		}
        float aimMod = wc.isAiming ? .2f : 1;
        Quaternion xRot = Quaternion.AngleAxis(-cc.mouseInput.y * vars.pow.x * aimMod, Vector3.right);
        Quaternion yRot = Quaternion.AngleAxis(cc.mouseInput.x * vars.pow.y * aimMod, Vector3.up);
        Quaternion dRot = Quaternion.AngleAxis(-cc.mouseInput.x * vars.pow.z * aimMod, Vector3.forward);

        Quaternion res = xRot * yRot * dRot * startRot;

        transform.localRotation = Quaternion.Slerp(transform.localRotation, res, Time.deltaTime * vars.speed);
        
    }
}
