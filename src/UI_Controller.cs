/*
 * Connects the host and join buttons to the relay calls and switches to the in-game view once a
 * relay is ready. The host button creates a relay, and the join button joins with the typed code.
 * After a create, the host spawns the network handler object. Both paths then show the join code
 * and swap the menus.
 */
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

public class UI_Controller : MonoBehaviour
{
	[SerializeField] private GameObject networkHandlerPrefab = default;
	[SerializeField] private GameObject joinOrHostUI = default;
	[SerializeField] private GameObject inGameUI = default;

	[SerializeField] private TMP_InputField input = default;
	[SerializeField] private TMP_Text code = default;

	[SerializeField] private Button host = default;
	[SerializeField] private Button client = default;
    private void Awake()
    {
        // The in-game view stays hidden until a relay event arrives.
        inGameUI.SetActive(false);
    }
    private void Start()
	{
		// The relay events are static: their handlers are added once here, not on every click.
		ServicesSetup.OnRelayCreate += ServicesSetup_OnRelayCreate;
		ServicesSetup.OnRelayJoined += ServicesSetup_OnRelayJoined;
		host.onClick.AddListener(() =>
		{
			ServicesSetup.CreateRelay();
		});
		client.onClick.AddListener(() =>
		{
			ServicesSetup.JoinRelay(input.text);
        });
	}
	private void ServicesSetup_OnRelayCreate(object sender, System.EventArgs e)
	{
		// Only CreateRelay raises this event, so only the host spawns the handler; passing false
		// means it is not destroyed with the scene.
		Instantiate(networkHandlerPrefab, Vector3.zero, Quaternion.identity).GetComponent<NetworkObject>().Spawn(false);
		code.text = ServicesSetup.joinCode;
		joinOrHostUI.SetActive(false);
		inGameUI.SetActive(true);
		Debug.Log(ServicesSetup.joinCode);
	}
	private void ServicesSetup_OnRelayJoined(object sender, System.EventArgs e)
	{
		code.text = ServicesSetup.joinCode;
		joinOrHostUI.SetActive(false);
		inGameUI.SetActive(true);
	}
	private void OnDisable()
	{
		client.onClick.RemoveAllListeners();
		host.onClick.RemoveAllListeners();
	}
	private void OnDestroy()
	{
		// The events are static, so without this they would keep calling a destroyed object.
		ServicesSetup.OnRelayCreate -= ServicesSetup_OnRelayCreate;
		ServicesSetup.OnRelayJoined -= ServicesSetup_OnRelayJoined;
	}
}
