/*
 * Pairs the Vector3 pow with a speed float in one serializable value for weapon sway.
 */
using System;
using UnityEngine;

[Serializable]
public struct WeaponSwayVars
{
	public Vector3 pow;

	public float speed;
}
