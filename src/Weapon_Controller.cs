/*
 * Reads fire, aim and reload input for the equipped weapon asset and applies hits over the
 * network. Aiming eases the camera's field of view toward 60, otherwise toward 90. A reload spins
 * the reload transform through the set turns over reloadTime with bobbing off, then refills the
 * magazine. Shots respect the fire rate, the ammo and the sprint state. Each shot raises OnShoot
 * and raycasts for a Health on the hit collider's parent, which takes damage through a server RPC
 * according to the game mode.
 */
using System;
using UnityEngine;

public class Weapon_Controller : MonoBehaviour
{
	[SerializeField] private Health thisHealth;
    [SerializeField] private Movement_Controller mc;
	[SerializeField] private Camera cam;

	[SerializeField] public Weapon_Obj current;
	[SerializeField] public LayerMask layerMask;
	[SerializeField] public Transform reload;
	[HideInInspector] public bool isShooting, isAiming;
	public bool isReloading;

	/// <summary>
	/// timer counts seconds since the last shot; reloadTime is the elapsed reload time, not the
	/// weapon's duration.
	/// </summary>
	private float timer, reloadTime, reloadRot;

	public event EventHandler OnShoot;
	public event EventHandler OnReload;

	private void Update()
	{
		if (Input.GetKeyDown(KeyCode.Mouse0))
		{
			isShooting = true;
		}
		if (Input.GetKeyUp(KeyCode.Mouse0))
		{
			isShooting = false;
		}
		isAiming = Input.GetKey(KeyCode.Mouse1);
		if (isAiming)
		{
			cam.fieldOfView = Mathf.Lerp(cam.fieldOfView, 60, Time.deltaTime * 15);

		}
		else
		{
			cam.fieldOfView = Mathf.Lerp(cam.fieldOfView, 90, Time.deltaTime * 15);

		}
		timer += Time.deltaTime;

		// Runs every frame but only advances while isReloading is set.
		LerpRotation(reload, 0, current.reloadRotations * 360, current.reloadTime);

		if(isReloading)
		{
			return;
		}
		

		if (Input.GetKeyDown(KeyCode.R) && current.currentMagAmmo != current.maxMagAmmo)
		{
			OnReload?.Invoke(this, null);
			isReloading = true;
			GetComponentInChildren<Bobbing>().enabled = false;
			GetComponentInChildren<Bobbing_Controller>().enabled = false;
		}
		if (!isShooting)
		{
			return;
		}

		
		// fireRate is in shots per second: at 10, a shot needs more than 0.1 s since the last one.
		if (timer > (1 / current.fireRate) && mc.state != Movement_Controller.PlayerState.Sprinting && current.currentMagAmmo > 0)
		{
			current.currentMagAmmo--;
			timer = 0;
			// Single-fire weapons clear isShooting, so the button must be pressed again.
			if (current.isSingleFire)
			{
				Shoot();
				isShooting = false;
				return;
			}
			Shoot();
		}
	}
	private void LerpRotation(Transform _transform, float startAngle, float endAngle, float time)
		{
		if (isReloading)
		{
			reloadTime += Time.deltaTime;
			if (reloadTime < time)
			{
				reloadRot = Mathf.Lerp(startAngle, endAngle, reloadTime / time);
				_transform.localRotation = Quaternion.Euler(reloadRot, 0, 0);
			}
			else
			{
				reloadTime = 0;
				reloadRot = startAngle;
				_transform.localRotation = Quaternion.Euler(startAngle, 0, 0f);
				current.currentMagAmmo = current.maxMagAmmo;
				isReloading = false;
				GetComponentInChildren<Bobbing>().enabled = true;
				GetComponentInChildren<Bobbing_Controller>().enabled = true;
			}
		}
		

	}
	private void Shoot()
	{
        OnShoot?.Invoke(this, null);
        // Check, using a raycast, if the shot should connect, and if it does,
        // find out what object was shot
        if (Physics.Raycast(transform.position + transform.forward * 0.2f, transform.forward, out RaycastHit rayHit, 800, layerMask) && rayHit.collider.transform.parent != null && rayHit.collider.transform.parent.TryGetComponent(out Health currHealth))
		{
			Debug.Log("Shooting");
			switch (NetworkHandler.singleton.gameMode.Value)
			{
				case GameMode.Deathmatch:
					currHealth.TakeDamage_ServerRpc(rayHit.point, current.damage);
					break;
				case GameMode.Team_Deathmatch:
					// In team mode, hits on the same teamID deal no damage.
					if (thisHealth.teamID.Value != currHealth.teamID.Value)
					{
						Debug.Log(thisHealth.teamID.Value + "<- owner || " + currHealth.teamID.Value + "<- other");
						currHealth.TakeDamage_ServerRpc(rayHit.point, current.damage);
					}
					break;
			}
		}
	}
	private void OnDisable()
	{
		isShooting = false;
		// Ammo lives on the Weapon_Obj asset, so this write is seen by every component holding
		// that asset.
		current.currentMagAmmo = current.maxMagAmmo;
	}
	private void OnEnable()
	{
		isShooting = false;
		current.currentMagAmmo = current.maxMagAmmo;
	}
}
