/*
 * Bundles a position vector, a rotation vector and a speed into one serializable value.
 */
using System;
using UnityEngine;

[Serializable]
public struct AnimPos
{
	public Vector3 pos;
	public Vector3 rot;
	public float speed;
}
