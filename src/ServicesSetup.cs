/*
 * Starts Unity Services, signs in anonymously and only then shows the UI object, and offers static
 * calls to host or join a Relay session. Hosting allocates a Relay slot, fetches its join code,
 * points the Netcode transport at the relay and starts a host. Joining uses a given code the same
 * way and starts a client. Both store the code in the static joinCode field and raise a static
 * event after starting the network, which menu code listens for.
 */
using System;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using Unity.Services.Authentication;
using Unity.Services.Core;
using Unity.Services.Relay;
using Unity.Services.Relay.Models;
using UnityEngine;

public class ServicesSetup : MonoBehaviour
{
    [SerializeField] private GameObject UI = default;

    public static string joinCode;
    public static event EventHandler OnRelayCreate;
    public static event EventHandler OnRelayJoined;
    internal class OnRelayCreated
	{
	}
	private async void Awake()
	{
        // Hidden until the SignedIn handler below turns it back on.
        UI.SetActive(false);
		await UnityServices.InitializeAsync();
		AuthenticationService.Instance.SignedIn += () =>
		{
            UI.SetActive(true);
		};
		await AuthenticationService.Instance.SignInAnonymouslyAsync();
	}
    public async static void CreateRelay()
	{
		try
		{
			// Requests room for 3 connections besides the host.
			Allocation allocation = await RelayService.Instance.CreateAllocationAsync(3);
            joinCode = await RelayService.Instance.GetJoinCodeAsync(allocation.AllocationId);

			NetworkManager.Singleton.GetComponent<UnityTransport>().SetRelayServerData(allocation.RelayServer.IpV4, (ushort)allocation.RelayServer.Port, allocation.AllocationIdBytes, allocation.Key, allocation.ConnectionData);
            NetworkManager.Singleton.StartHost();
            OnRelayCreate?.Invoke(null, null);

        }
		catch(Exception)
		{
            throw;
        }
	}
    public async static void JoinRelay(string _joinCode)
	{
        try
		{
            JoinAllocation allocation = await RelayService.Instance.JoinAllocationAsync(_joinCode);
            NetworkManager.Singleton.GetComponent<UnityTransport>().SetClientRelayData(allocation.RelayServer.IpV4, (ushort)allocation.RelayServer.Port, allocation.AllocationIdBytes, allocation.Key, allocation.ConnectionData, allocation.HostConnectionData);
            joinCode = _joinCode;
            NetworkManager.Singleton.StartClient();
            OnRelayJoined?.Invoke(null, null);
        }
		catch(Exception)
		{
			throw;
		}
	}
}
