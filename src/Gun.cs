/*
 * Automatic turret. Every 1/fireRate seconds it targets the nearest active controller within
 * fireRadius. It shows a trail aimed past a random component of that plane, sphere-casts along the
 * trail on the Plane layer, and pushes whichever plane it hits. With no target in range, its
 * renderer is hidden.
 */
using UnityEngine;

public class Gun : MonoBehaviour {

	public GameObject bulletTrailPrefab;
	private float updateTime = 0;

	public float fireRadius = 1000f;
	public float fireRate = 1f;
	public float firePower = 10000f;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		updateTime += Time.deltaTime;
	
		// With a fireRate of 2, it fires every 0.5 seconds.
		if(updateTime >= (1f/fireRate) )
		{
			PlaneController[] controllers = AirTrafficController.Instance.GetActiveControllers();

			PlaneController targetController = null;
			float closestController = 100000f;
			for(int i = 0; i < controllers.Length; i++)
			{
				Vector3 gunToController = (this.transform.position - controllers[i].centerOfGravity.position);
				float distance = gunToController.magnitude;
				if(distance <= fireRadius && distance < closestController)
				{
					targetController = controllers[i];
					closestController = distance;
				}
			}

			if(targetController != null)
			{
				this.renderer.enabled = true;

				GameObject bulletTrail = Instantiate(bulletTrailPrefab, this.transform.position, Quaternion.identity) as GameObject;

				LineRenderer lineRenderer = bulletTrail.GetComponent<LineRenderer>();
				
				Vector3 selfPosition = Vector3.zero;

				int componentIndex = Random.Range(0, targetController.combinedComponents.Count);

				Vector3 targetPosition = targetController.combinedComponents[componentIndex].centerOfGravity.position - this.transform.position;
				// The aim overshoots the part by 25% and is jittered by up to 2 units, so a part
				// 100 units away gives a trail of about 125.
				Vector3 adjustedPosition = selfPosition + (targetPosition * 1.25f);

				adjustedPosition += Random.onUnitSphere * 2f;

				lineRenderer.SetPosition(0, selfPosition);
				lineRenderer.SetPosition(1, adjustedPosition);

				Destroy(bulletTrail, 0.05f);

				Ray ray = new Ray(this.transform.position, adjustedPosition.normalized);
				RaycastHit hit;
				// The cast length equals the trail length and hits only colliders on the Plane
				// layer.
				if(Physics.SphereCast(ray, 0.1f, out hit, adjustedPosition.magnitude, 1 << LayerMask.NameToLayer("Plane")))
				{
					ComponentMesh mesh = hit.collider.gameObject.GetComponent<ComponentMesh>();
					PlaneController controller = mesh.component.controller;
					// Force on an attached plane goes to the plane it hangs from.
					if(controller.attachedTo != null)
						controller = controller.attachedTo;
					controller.rigidbody.AddForceAtPosition(ray.direction * firePower, hit.point);

				}

			}
			else
			{
				this.renderer.enabled = false;
			}


			updateTime = 0;
		}
	}
}
