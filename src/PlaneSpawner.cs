/*
 * Launches a plane at the nearest active aircraft. It asks PlaneLoader for planeUrl at Start, then
 * creates the plane held in edit mode at spawnPoint once a config is known. Every frame it aims
 * itself ahead of the nearest plane, keeping the held plane aligned. When that plane comes within
 * fireDist, the held plane leaves edit mode at full throttle and aiming stops for good.
 */
using UnityEngine;

public class PlaneSpawner : MonoBehaviour {

	public string planeUrl;
	public Transform spawnPoint;
	public GameObject planeObj;
	public LineRenderer lineRenderer;
	
	bool fired;
	
	public float leadDist = 50f;
	public float fireDist = 300f;
	
	// Use this for initialization
	void Start () {
		PlaneLoader.Instance.LoadPlanes(planeUrl);
		lineRenderer.gameObject.SetActive(false);
	}
	
	// Update is called once per frame
	void Update () {
		PlaneController[] controllers = AirTrafficController.Instance.GetActiveControllers();
		PlaneController nearest = null;
		// Only planes within 10000 units count; the starting value just exceeds that range.
		float nearestDist = 100000f;
		for (int i = 0; i < controllers.Length; i++)
		{
			Vector3 relative = transform.position - controllers[i].centerOfGravity.position;
			float dist = relative.magnitude;
			if (dist <= 10000f && dist < nearestDist)
			{
				nearest = controllers[i];
				nearestDist = dist;
			}
		}
		if (nearest != null)
		{
			Vector3 vel = nearest.velocity;
			// Lead grows with target speed, overwriting the public value each frame: 40 units/s
			// gives a 50-unit lead.
			leadDist = vel.magnitude * 1.25f;
			
			if (!fired)
			{
				Vector3 target = nearest.centerOfGravity.position + (vel.normalized * leadDist);
				// Raises the aim point by 3.5% of its distance, e.g. 14 units at 400.
				target.y += (target - transform.position).magnitude * 0.035f; // calculate pitch
				
				transform.LookAt(target);
				
				// draw target reticle extending past target so it doesn't appear next to aircraft
				lineRenderer.SetPosition(0, transform.position);
				lineRenderer.SetPosition(1, target + ((target - transform.position).normalized * 1000f));
				
				// spawn and fire if player is within radii
				if (planeObj != null)
				{
					planeObj.transform.position = spawnPoint.position;
					planeObj.transform.eulerAngles = transform.eulerAngles;
					
					if (nearestDist < fireDist)
					{
						PlaneController controller = planeObj.GetComponent<PlaneController>();
						controller.OnEdit(false);
						controller.currentThrottle = 1f;
						fired = true;
						lineRenderer.gameObject.SetActive(true);
					}
				}
			}
		}
		
		// make sure we have a plane
		if (planeObj == null)
		{
			PlaneConfig pc = PlaneLoader.Instance.GetConfig(planeUrl);
			if (pc != null)
			{
				// CreatePlane by url queues the build, so parts appear once PlaneCreator finishes
				// it.
				planeObj = PlaneCreator.Instance.CreatePlane(pc.url, spawnPoint.position, transform.eulerAngles);
				if (planeObj != null)
				{
					planeObj.GetComponent<PlaneController>().OnEdit(true);
				}
			}
		}
	}
}
