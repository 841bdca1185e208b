/*
 * In each LateUpdate, places this object 0.45 units above the target.
 */
using UnityEngine;

public class CameraFollow : MonoBehaviour
{
    [SerializeField] Transform target;

    void LateUpdate() {
        transform.position = target.position + Vector3.up * 0.45f;
    }
}
