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
        Recoil m_recoil = wc.current.recoil;
        Vector3 recoilVal = new Vector3(-Random.Range(m_recoil.range.x * 0.2f, m_recoil.range.x), Random.Range(-m_recoil.range.y, m_recoil.range.y), Random.Range(-m_recoil.range.z, m_recoil.range.z));

        targetRot += recoilVal;


    }

	private void Update()
	{
        Recoil m_recoil = wc.current.recoil;

        targetRot = Vector3.Lerp(targetRot, Vector3.zero, Time.deltaTime * m_recoil.returnSpeed);
        currentRot = Vector3.Slerp(currentRot, targetRot, Time.deltaTime * m_recoil.snappiness);
        transform.localRotation = Quaternion.Euler(currentRot);
    }
}
