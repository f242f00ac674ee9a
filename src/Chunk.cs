/*
 * Trigger volume that reparents any unattached plane entering it to this chunk, and re-centres the
 * world on this chunk when that plane is the one being controlled.
 */
using UnityEngine;

public class Chunk : MonoBehaviour {

	public Chunk[] neighbors;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	void OnTriggerEnter(Collider collider)
	{
		PlaneController controller = collider.gameObject.GetComponent<PlaneController>();
		if(controller != null && controller.attachedTo == null)
		{
			collider.gameObject.transform.parent = this.transform;
			if(controller == AirTrafficController.Instance.currentController)
			{
				ChunkController.Instance.SetZero(this);
			}
		}
	}
}
