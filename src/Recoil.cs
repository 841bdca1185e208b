/*
 * Holds serializable recoil settings: a snappiness value, a per-axis Vector3 range and a return
 * speed.
 */
using System;
using UnityEngine;

[Serializable]
public struct Recoil
{
	public float snappiness;

	public Vector3 range;

	public float returnSpeed;
}
