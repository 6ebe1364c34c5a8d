/*
 * Plain value pair of vectors holding a shape's extent and offset.
 */
using UnityEngine;

public struct CollisionShapeData
{
	public Vector3 extent;
	public Vector3 offset;
}
