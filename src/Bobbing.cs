/*
 * Moves this object's local position along a looping offset driven by a timer, only on the owner
 * while useBobbing is set and movementMultiplayer is nonzero. Otherwise it eases back to the local
 * origin and resets the timer. Bobbing_Controller writes the settings into it every frame.
 */
using UnityEngine;
using Unity.Netcode;

public class Bobbing : NetworkBehaviour
{
    // Public variables
    [System.Serializable] public struct BobbingVars {
        [Header("Vars")]
        public Vector3 pow;
        public float speed;
        [Header("Checks")]
        public bool useX;
        public bool useY;
        public bool useZ;
        public bool absY;
        public bool absZ;
    }
    [HideInInspector] public float movementMultiplayer;
    [HideInInspector] public BobbingVars vars;
    [HideInInspector] public bool useBobbing;

    // Private variables
    private Vector3 pos;
    private float timer;

    void Update() {
        // Resetting the timer makes the next bob restart from cos(0)=1, sin(0)=0.
        if (!useBobbing || movementMultiplayer == 0 || !IsOwner) {
            transform.localPosition = Vector3.Lerp(transform.localPosition, Vector3.zero, Time.deltaTime * 6f);
            timer = 0f;
            return;
        }

        // x follows cosine and y and z follow sine of the same timer. With absY or absZ that axis
        // folds into 0..1, giving two bumps per cosine cycle.
        pos = new Vector3(Mathf.Cos(timer),
        vars.absY ? Mathf.Abs(Mathf.Sin(timer)) : Mathf.Sin(timer),
        vars.absZ ? Mathf.Abs(Mathf.Sin(timer)) : Mathf.Sin(timer));

        Vector3 pos2 = new Vector3() {
            x = vars.useX ? pos.x * vars.pow.x : 0,
            y = vars.useY ? pos.y * vars.pow.y : 0,
            z = vars.useZ ? pos.z * vars.pow.z : 0,
        };

        transform.localPosition = Vector3.Lerp(transform.localPosition, pos2, Time.deltaTime * 15f);

        // A movementMultiplayer of 0 never reaches here, so the timer only advances while moving.
        timer += Time.deltaTime * vars.speed * movementMultiplayer;
    }
}
