using UnityEngine;

public class PlaneTrain : MonoBehaviour {

	public Vector3 speed;
	public bool isMoving;
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		if (isMoving)
		{
			// speed is in units per second, independent of frame rate.
			transform.position += speed * Time.deltaTime;
		}
	}
}
