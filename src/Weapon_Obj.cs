/*
 * Asset of weapon stats: damage, magazine, reload spin and duration, shots per second, recoil and
 * fire mode.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Gnu", menuName = "Gnunug", order = 0)]
public class Weapon_Obj : ScriptableObject
{
    public int damage;
    public int maxMagAmmo;
    public int currentMagAmmo;
    public int reloadRotations;
    public float reloadTime;
    public float fireRate;
    public Recoil recoil;
    public bool isSingleFire;
}
