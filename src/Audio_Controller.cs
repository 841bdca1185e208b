/*
 * Plays weapon sounds on every client. The owner's Weapon_Controller events call a ServerRpc,
 * which sends a ClientRpc that plays the clip on each copy of this player.
 */
using System;
using Unity.Netcode;
using UnityEngine;

public class Audio_Controller : NetworkBehaviour
{
    [SerializeField] private Weapon_Controller wp;

    [SerializeField] public AudioSource shootAudio;
    [SerializeField] public AudioSource reloadAudio;
    private void Start()
    {

        if (!IsOwner) { return; }

        wp.OnShoot += WP_OnShoot;
        wp.OnReload += WP_OnReload;

    }
    private void WP_OnReload(object sender, EventArgs e)
    {
        Reload_ServerRpc();
    }

    [ServerRpc(RequireOwnership = false)]
    void Reload_ServerRpc()
    {
        PlayReloadAudio_ClientRpc();
    }

    [ClientRpc]
    private void PlayReloadAudio_ClientRpc()
    {
        reloadAudio.Play();
    }

    private void WP_OnShoot(object sender, EventArgs e)
    {
        Shoot_ServerRpc();
    }

    [ServerRpc(RequireOwnership = false)]
    private void Shoot_ServerRpc()
    {
        // The pitch is picked once on the server, so every client hears the same 0.8–1.2
        // variation.
        PlayShootAudio_ClientRpc(UnityEngine.Random.Range(0.8f, 1.2f));
    }

    [ClientRpc]
    private void PlayShootAudio_ClientRpc(float pitch)
    {
        Debug.Log("Shoot audio");

        shootAudio.pitch = pitch;
        shootAudio.Play();
    }
}
