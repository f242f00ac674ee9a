/*
 * Chase camera for the controlled plane. lookTransform sits on the plane's centre of gravity and
 * turns smoothly toward the flight path. The camera sits followDistance behind it and 2 units
 * higher, and the scroll wheel zooms in and out. The camera looks ahead along lookTransform with
 * an up vector that blends toward the plane's up during steep climbs or dives.
 */
using UnityEngine;

public class FlyCamera : MonoBehaviour {

	public PlaneController controller;
	public Transform lookTransform;
	public float lookVelocity = 0f;
	public float lookAheadDistance = 50f;

	public float followDistance = 50f;
	public float zoomSpeed = 10f;

	void LateUpdate()
	{
		if(controller != null)
		{
			float zoom = -Input.GetAxis("Mouse ScrollWheel") * zoomSpeed;
			followDistance += zoom;

			lookTransform.position = controller.centerOfGravity.position;

			
			// Below a speed of 5 it uses the nose direction, which avoids LookRotation on a
			// near-zero velocity.
			Vector3 forward = controller.velocity.magnitude >= 5f ? controller.velocity : controller.centerOfGravity.forward;
			Quaternion velocityRotation = Quaternion.LookRotation(forward.normalized, controller.centerOfGravity.up);



			Quaternion verticalLock = controller.centerOfGravity.rotation;
				verticalLock = velocityRotation;

			float velocityAngle = Quaternion.Angle(lookTransform.rotation, verticalLock);

			// The turn rate grows with the error and is at least 1: a 40-degree gap gives a rate
			// of 4.
			lookVelocity = Mathf.Max(1f, velocityAngle * 0.1f);

			lookTransform.rotation = Quaternion.Slerp(lookTransform.rotation, verticalLock, lookVelocity * Time.deltaTime);
			#region wobbly up vector
			Vector3 cameraDesiredUp = Vector3.up;
			float pitchCosine = Vector3.Dot(controller.centerOfGravity.forward.normalized, Vector3.up);
			// The plane's up is used only when the nose is within about 41 degrees of straight up
			// or straight down.
			if(Mathf.Abs(pitchCosine) >= 0.75f)
			{
				cameraDesiredUp = controller.centerOfGravity.up;
			}
			
			velocityAngle = Vector3.Angle(transform.up,cameraDesiredUp);
			lookVelocity = velocityAngle * 0.1f;
			
			// Turns at most lookVelocity times deltaTime radians per frame toward the desired up.
			cameraDesiredUp = Vector3.RotateTowards(transform.up, cameraDesiredUp, lookVelocity * Time.deltaTime, 1f);

			transform.position = lookTransform.position - lookTransform.forward * followDistance;
			transform.position += Vector3.up * 2f;
			transform.LookAt(lookTransform.position + lookTransform.forward * lookAheadDistance, cameraDesiredUp);

			#endregion


		}

	}
}
