/*
 * Turns raw mouse axes into accumulated pitch and yaw for the owning player's camera, and rolls it
 * while wallrunning. A separate orientation transform gets the yaw only. Non-owners hide the first
 * child and disable the animation scripts on the view gun.
 */
using UnityEngine;
using Unity.Netcode;

public class Camera_Controller : NetworkBehaviour
{
    public Movement_Controller mc;
    Wallrunning wr;
    public float sensitivity;
    [HideInInspector] public Vector2 mouseInput { get; private set; }
    public Transform orientation;

    [SerializeField] GameObject fakeGun;

    Vector3 camRot;

    // Start is called before the first frame update
    void Start() {
        // The owner hides its own fakeGun renderers and locks the cursor.
        if(IsOwner) {
            Renderer[] renderers = fakeGun.transform.GetComponentsInChildren<Renderer>();
            foreach (Renderer rend in renderers)
            {
                rend.enabled = false;
            }

            wr = mc.GetComponent<Wallrunning>();
            Cursor.lockState = CursorLockMode.Locked;
        } else {
            transform.GetChild(0).gameObject.SetActive(false);
            fakeGun.GetComponentInChildren<Bobbing_Controller>().enabled = false;
            fakeGun.GetComponentInChildren<Bobbing>().enabled = false;
            fakeGun.GetComponentInChildren<GroundAnimations>().enabled = false;
        }
    }

    // Update is called once per frame
    void Update() {
        // mouseInput is read before the owner check, so it updates on every instance.
        mouseInput = new Vector2(Input.GetAxisRaw("Mouse X"),  Input.GetAxisRaw("Mouse Y"));

        if (!IsOwner) return;

        camRot.x -= mouseInput.y * sensitivity;
        camRot.y += mouseInput.x * sensitivity;
        // Pitch is held to ±90 degrees so the view cannot flip over the top.
        camRot.x = Mathf.Clamp(camRot.x, -90f, 90f);

        // Roll eases toward -15 degrees when wr.left is true and 15 when it is false, and back to
        // 0 off the wall.
        if (mc.state == Movement_Controller.PlayerState.Wallrunning)
            camRot.z = Mathf.Lerp(camRot.z, wr.left ? -15 : 15, Time.deltaTime * 5);
        else
            camRot.z = Mathf.Lerp(camRot.z, 0, Time.deltaTime * 5);

        transform.localRotation = Quaternion.Euler(camRot);
        // Only yaw goes to orientation, so it stays level while the camera pitches.
        orientation.localRotation = Quaternion.Euler(0, camRot.y, 0);
    }
}
