/*
 * Holds each player's server-written health, team and colour, and handles damage, regeneration,
 * death and respawn. Any client may call TakeDamage_ServerRpc. The server then spawns blood,
 * lowers health, and starts DeathRoutine at zero. DeathRoutine hides the player on all clients,
 * waits five seconds, picks a spawn point and re-enables the player. The owner drives a shared
 * damage material from health, while the server runs regeneration every frame.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.Multiplayer.Samples.Utilities.ClientAuthority;
using UnityEngine;
using Unity.Netcode;
using TMPro;
using UnityEngine.UI;

public class Health : NetworkBehaviour
{
    /// <summary>
    /// The colour is stored as RGB in a Vector3. Only the server writes it, and change callbacks
    /// repaint the renderers.
    /// </summary>
    [HideInInspector] public NetworkVariable<Vector3> color = new NetworkVariable<Vector3>(new Vector3(), NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);

    [SerializeField] public NetworkVariable<int> health = new NetworkVariable<int>(100, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);
    [SerializeField] public NetworkVariable<int> teamID = new NetworkVariable<int>(-1, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);

    // Timers
    float regenTimer;
    float healthRegenBuffer;

    public bool isDead { get; private set; }

    [Header("Body color")]
    public Color bodyCol;
    MeshRenderer[] renderers;

    [Header("Blood particles")]
    public GameObject bloodParticles;

    [Header("Damage effect")]
    [SerializeField] Material damageMaterial;
    Vector2 startValues;

    /// <summary>
    /// Property IDs are cached so per-frame material writes skip string lookups.
    /// </summary>
    int intensity = Shader.PropertyToID("_Scale");
    int density = Shader.PropertyToID("_Density");

    // Variables for lerping the emissive
    float lerpSpeed = 4f;
    float intensityValue;
    float densityValue;

    [Header("Respawn")]
    int lastRespawn = -1;

    public GameObject body;
    public GameObject camera;

    void Start() {
        // Handles later colour changes. The direct call at the end of Start covers the value
        // already present.
        color.OnValueChanged += UpdateColor;

        renderers = GetComponentsInChildren<MeshRenderer>();

        color.OnValueChanged += (Vector3 p, Vector3 c) => {
            bodyCol = new Color(c.x, c.y, c.z, 1f);
        };

        // The material's starting values are saved so OnApplicationQuit can restore them.
        intensityValue = damageMaterial.GetFloat(intensity);
        densityValue = damageMaterial.GetFloat(density);

        startValues = new Vector2(intensityValue, densityValue);

        UpdateColor(Vector3.zero, color.Value);
    }

    /// <summary>
    /// These variables are server-write only, so this works only when called on the server.
    /// </summary>
    public void SetPlayerTeam(Vector3 col, int id) {
        color.Value = col;
        teamID.Value = id;
    }

    void UpdateColor(Vector3 _prev, Vector3 _n) {
        foreach (var item in renderers) {
            item.material.color = new Color(_n.x, _n.y, _n.z, 1f);
        }
    }

    // Server RPC -> request the server to apply damage at the hit position
    [ServerRpc(Delivery = RpcDelivery.Reliable, RequireOwnership = false)]
    public void TakeDamage_ServerRpc(Vector3 hitPosition, int damage) {
        // Negative damage is ignored so this call cannot heal. Zero damage still spawns blood and
        // resets regen.
        if (damage < 0) return;

        // Spawn blood no matter what to see feedback when shooting yourself.
        // Blood
        NetworkObject blood = Instantiate(bloodParticles, hitPosition, Quaternion.identity).GetComponent<NetworkObject>();
        blood.Spawn();
        // DestroyBlood despawns the blood after two seconds.
        StartCoroutine(DestroyBlood(blood));

        health.Value -= damage;

        // isDead is set inside DeathRoutine before its first yield, so further hits cannot start a
        // second routine.
        if (health.Value <= 0 && !isDead)
            StartCoroutine(DeathRoutine());

        // Any hit restarts the six-second wait before regeneration begins.
        regenTimer = 0;
        healthRegenBuffer = 0;
    }

    IEnumerator DestroyBlood(NetworkObject blood) {
        yield return new WaitForSeconds(2f);

        blood.Despawn();
    }

    private void OnApplicationQuit() {
        damageMaterial.SetFloat(intensity, startValues.x);
        damageMaterial.SetFloat(density, startValues.y);
    }

    private void Update() {
        if (IsOwner) {
            damageMaterial.SetFloat(intensity, intensityValue);
            damageMaterial.SetFloat(density, densityValue);

            // Example: 100 health eases the intensity toward 10, and 30 health toward 3. Density
            // keeps its start value. The material is written before this step, so it trails by one
            // frame.
            intensityValue = Mathf.Lerp(intensityValue, health.Value * 0.1f, Time.deltaTime * lerpSpeed);
        }

        if (!IsServer) return;

        // Server half, for regen and death.

        regenTimer += Time.deltaTime;       
        // After six seconds without damage, adds 15 health roughly once per second while below 100
        // and alive.
        if (regenTimer >= 6 && health.Value < 100 && !isDead) {
            healthRegenBuffer += Time.deltaTime;

            if (healthRegenBuffer > 1) {
                health.Value += 15;
                healthRegenBuffer -= 1;
            }
        }

        // Example: 95 + 15 = 110 becomes 100, and -20 after a hit becomes 0.
        health.Value = Mathf.Clamp(health.Value, 0, 100);
    }

    private IEnumerator DeathRoutine() {
        DisableThisClientRpc();

        isDead = true;
        yield return new WaitForSeconds(5);

        int spawnIndex = -1;
        Debug.Log(GameManager.singleton.spawns.Length);

        bool check = false;
        // Redraws while the pick equals lastRespawn, unless there is only one spawn. This way a
        // player's consecutive respawns use different points when possible.
        spawnIndex = Random.Range(0, GameManager.singleton.spawns.Length);
        while (!check) {
            if (spawnIndex == lastRespawn && GameManager.singleton.spawns.Length > 1) {
                spawnIndex = Random.Range(0, GameManager.singleton.spawns.Length);
            } else {
                check = true;
                lastRespawn = spawnIndex;
            }
        }
        EnableThisClientRpc(spawnIndex);
        
        // Health is restored after EnableThisClientRpc has been sent.
        health.Value = 100;

        isDead = false;
    }

    /// <summary>
    /// Runs on every client, hiding camera and body. It turns off NetworkClientTransform
    /// interpolation, including on inactive children, so the jump to the spawn point is not
    /// smoothed.
    /// </summary>
    [ClientRpc] public void DisableThisClientRpc() {
        camera.SetActive(false);
        body.SetActive(false);

        if (IsOwner)
            GameManager.singleton.dedScren.SetActive(true);

        foreach (var item in GetComponentsInChildren<NetworkClientTransform>(true)) {
            item.Interpolate = false;
        }
    }

    [ClientRpc] public void EnableThisClientRpc(int i) {
        if (IsOwner) {
            GameManager.singleton.dedScren.SetActive(false);
            // Only the owner places the body at the chosen spawn point.
            body.transform.position = GameManager.singleton.spawns[i].position;
        }

        camera.SetActive(true);
        body.SetActive(true);

        // This lookup finds active children only. Body and camera were just re-enabled, so they
        // are included.
        foreach (var item in GetComponentsInChildren<NetworkClientTransform>()) {
            item.Interpolate = true;
        }
    }
}
