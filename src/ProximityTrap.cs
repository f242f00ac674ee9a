/*
 * Holds a kinematic rigidbody in place until an active plane's centre of gravity comes within
 * radius, then makes it dynamic and wakes it; checks stop once it is non-kinematic.
 */
using UnityEngine;

public class ProximityTrap : MonoBehaviour {

	public float radius = 1000f;
	
	// Update is called once per frame
	void Update () {
		if (rigidbody.isKinematic)
		{
			PlaneController[] controllers = AirTrafficController.Instance.GetActiveControllers();
			for (int i = 0; i < controllers.Length; i++)
			{
				Vector3 relative = transform.position - controllers[i].centerOfGravity.position;
				float dist = relative.magnitude;
				if (dist <= radius)
				{
					rigidbody.isKinematic = false;
					rigidbody.WakeUp();
				}
			}
		}
	}
}
