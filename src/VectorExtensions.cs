/*
 * Copies a Vector3 with one axis replaced; Vector3 is a struct, so the receiver's own value stays
 * unchanged.
 */
using UnityEngine;

public static class VectorExtensions
{
	public static Vector3 WithNewX(this Vector3 v, float x)
	{
		return new Vector3(x, v.y, v.z);
	}

	public static Vector3 WithNewY(this Vector3 v, float y)
	{
		return new Vector3(v.x, y, v.z);
	}

	public static Vector3 WithNewZ(this Vector3 v, float z)
	{
		return new Vector3(v.x, v.y, z);
	}
}
