/*
 * Marks an object the orbit camera can follow; orbitNode is the point it circles.
 */
using UnityEngine;

public class OrbitCameraSubject : MonoBehaviour
{
	public Transform orbitNode;
}
