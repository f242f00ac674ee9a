/*
 * Each frame pulls every active plane within pullRadius toward this object, with force falling
 * linearly to zero at the radius edge.
 */
using UnityEngine;

public class Magnet : MonoBehaviour
{
	public float pullRadius = 1000;
	public float pullStrength = 250000;

	void Update ()
	{
		PlaneController[] affectedControllers = Singleton<AirTrafficController>.Instance.GetActiveControllers();

		for(int i = 0; i < affectedControllers.Length; i++)
		{
			Vector3 distanceVec = transform.position - affectedControllers[i].centerOfGravity.position;			
			float distance = distanceVec.magnitude;

			if(distance <= pullRadius)
			{
				float multiplier = 1f - (distance/pullRadius); //closest: 1, sphere edge 0;
				// At distance 500 with the defaults, the multiplier is 0.5 and the force is
				// 125000.
				float forceMagnitude = multiplier * pullStrength;

				PlaneController controller = affectedControllers[i];
				// An attached plane is pushed through the controller it hangs from, so the force
				// lands on that rigidbody.
				if(controller.attachedTo != null)
				{
					controller = controller.attachedTo;
				}
				controller.rigidbody.AddForce(distanceVec.normalized * forceMagnitude);
			}
		}
	}
}
