/*
 * Keeps one static instance holding spawn points, the death screen and a team toggle. Any later
 * copy destroys its own GameObject.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameManager : MonoBehaviour
{
    public Transform[] spawns;
    public static GameManager singleton;

    public GameObject dedScren;

    public Toggle teamsToggle;

    private void Awake() {
        if (singleton == null) {
            singleton = this;
        } else {
            Destroy(gameObject);
        }
    }
}
