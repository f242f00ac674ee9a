/*
 * Component holding a linked scene object and a depth value.
 */
using UnityEngine;

public class Aileron : MonoBehaviour {

	public GameObject physicalObj;
	
	public float depth;
	
	
	
}
