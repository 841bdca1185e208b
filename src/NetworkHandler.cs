/*
 * Sets up matches on the server. The host picks Deathmatch or Team_Deathmatch from a UI toggle,
 * and each connecting player gets a colour and team number passed to its Health component. team1
 * and team2 are server-written NetworkLists of client ids that JoinTeam keeps balanced. Only the
 * first instance becomes the persistent singleton and listens for connections, and
 * OnClientConnected reads the mode through it.
 */
using System;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Events;

public class NetworkHandler : NetworkBehaviour
{
    public static NetworkHandler singleton;

    public NetworkVariable<GameMode> gameMode = new NetworkVariable<GameMode>(GameMode.NONE, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);

    [HideInInspector] public NetworkList<ulong> team1;
    [HideInInspector] public NetworkList<ulong> team2;

    private void Awake()
    {
        team1 = new NetworkList<ulong>(new List<ulong>(), NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);
        team2 = new NetworkList<ulong>(new List<ulong>(), NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);

        if (singleton == null)
        {
            singleton = this;
            DontDestroyOnLoad(this);
            NetworkManager.Singleton.OnClientConnectedCallback += OnClientConnected;
        }
        else
            Destroy(gameObject);
    }

    /// <summary>
    /// With mode NONE the player keeps the all-ones colour and team -1. Deathmatch gives a fully
    /// random colour and also keeps team -1.
    /// </summary>
    private void OnClientConnected(ulong clientId)
    {
        if (!IsServer) { return; }

        var _health = NetworkManager.Singleton.ConnectedClients[clientId].PlayerObject.GetComponent<Health>();

        Vector3 playerColor = Vector3.one;
        int newTeam = -1;

        Debug.Log(singleton.gameMode.Value);

        switch (singleton.gameMode.Value)
        {
            case GameMode.Deathmatch:
                playerColor = new Vector3(UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f));
                break;
            case GameMode.Team_Deathmatch:

                newTeam = singleton.JoinTeam(clientId);

                // Team 0 gets a first component in 0.7–1 with the others at most 0.5. Team 1 gets
                // the same pattern with the third component high instead.
                if (newTeam == 0)
                    playerColor = new Vector3(UnityEngine.Random.Range(0.7f, 1f), UnityEngine.Random.Range(0f, 0.5f), UnityEngine.Random.Range(0f, 0.5f));
                else
                    playerColor = new Vector3(UnityEngine.Random.Range(0f, 0.5f), UnityEngine.Random.Range(0f, 0.5f), UnityEngine.Random.Range(0.7f, 1f));

                Debug.Log($"'player{clientId}' has joined team " + newTeam);
                break;
        }

        _health.SetPlayerTeam(playerColor, newTeam);
    }
    private void Start()
    {
        // The mode is set before the host's own player is registered, because OnClientConnected
        // reads gameMode to choose its colour and team.
        if (IsOwnedByServer)
        {
            SetGameMode();
            OnClientConnected(OwnerClientId);
        }
    }

    public int JoinTeam(ulong newClient)
    {
        // Ties go to team1, so from empty, joins alternate 0, 1, 0, 1. With 2 and 1 members the
        // next id goes to team2 and 1 is returned.
        if (team1.Count <= team2.Count)
        {
            team1.Add(newClient);

            Debug.Log("A || " + gameMode.ToString() + " || " + team1.Count + " || " + team2.Count);

            return 0;
        }
        else
        {
            team2.Add(newClient);

            Debug.Log("B || " + gameMode.ToString() + " || " + team1.Count + " || " + team2.Count);

            return 1;
        }
    }

    private void SetGameMode()
    {
        if (GameManager.singleton.teamsToggle.isOn)
        {
            gameMode.Value = GameMode.Team_Deathmatch;
        }
        else
        {
            gameMode.Value = GameMode.Deathmatch;
        }
    }
}
