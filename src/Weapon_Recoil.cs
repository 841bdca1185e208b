/*
 * Kicks the weapon's local rotation on each shot and springs it back. Each OnShoot adds a random
 * offset to a target rotation. Every frame the target decays toward zero at returnSpeed, and the
 * applied rotation chases it at snappiness.
 */
using UnityEngine;

public class Weapon_Recoil : MonoBehaviour
{
    [SerializeField] private Weapon_Controller wc;

    private Vector3 targetRot, currentRot;

	private void Awake()
	{
        wc.OnShoot += WC_OnShoot;
    }

    private void WC_OnShoot(object sender, System.EventArgs e)
    {
        Recoil recoil = wc.current.recoil;
        Vector3 recoilVal = new Vector3(-Random.Range(recoil.range.x * 0.2f, recoil.range.x), Random.Range(-recoil.range.y, recoil.range.y), Random.Range(-recoil.range.z, recoil.range.z));

        targetRot += recoilVal;


    }

	private void Update()
	{
        Recoil recoil = wc.current.recoil;

        targetRot = Vector3.Lerp(targetRot, Vector3.zero, Time.deltaTime * recoil.returnSpeed);
        currentRot = Vector3.Slerp(currentRot, targetRot, Time.deltaTime * recoil.snappiness);
        transform.localRotation = Quaternion.Euler(currentRot);
    }
}
