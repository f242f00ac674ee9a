/*
 * Refreshes the flight HUD every frame from the currently controlled plane. It shows speed, both
 * altitudes and throttle, and the wind speed at the plane. It turns the wind arrow to match the
 * wind heading as seen from the fly camera, and shows the stall marker when any wing is stalled.
 * With no plane, the labels are blanked and the stall marker is hidden.
 */
using UnityEngine;

public class FlightUI : MonoBehaviour {

	public UILabel speedLabel;
	public UILabel altSeaLabel;
	public UILabel altGroundLabel;

	public UISlider throttleSlider;
	public UISprite throttleSprite;

	public UIWidget windWidget;
	public UILabel windLabel;

	public GameObject stallObj;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		PlaneController controller = AirTrafficController.Instance.currentController;
		if(controller != null)
		{
			speedLabel.text = string.Format("{0}", Mathf.FloorToInt(controller.velocity.magnitude));
			altSeaLabel.text = string.Format("{0}",Mathf.FloorToInt(controller.altitudeSea));
			altGroundLabel.text = string.Format("{0}",Mathf.FloorToInt(controller.altitudeGround));
			// The slider shows throttle magnitude, and the sprite turns red when throttle is
			// negative.
			throttleSlider.value = Mathf.Abs(controller.currentThrottle);
			throttleSprite.color = controller.currentThrottle >= 0 ? Color.white : Color.red;

			Vector3 airVelocity = Environment.Instance.CalculateWindVelocity(controller.transform.position);
			
			windLabel.text = string.Format("{0:0}", airVelocity.magnitude);
			// Both vectors are flattened to the horizontal plane, so the arrow shows only the
			// compass angle between the wind and the camera's heading.
			Vector3 cameraOrbit = AirTrafficController.Instance.flyCamera.transform.forward;
			cameraOrbit.y = 0;
			cameraOrbit.Normalize();
			airVelocity.y = 0f;
			airVelocity.Normalize();
			float windAngle = AngleSigned(airVelocity, cameraOrbit, Vector3.up);
			
	
			windWidget.transform.localEulerAngles = new Vector3(0f,0f,windAngle);

			bool anyStalled = false;
			
			foreach(var component in controller.components)
			{
				if(component.wing != null && component.wing.isStalled)
				{

					anyStalled = true;
				}
			}

			if(anyStalled && !stallObj.activeSelf)
				stallObj.SetActive(true);
			else if(!anyStalled && stallObj.activeSelf)
				stallObj.SetActive(false);


		}
		else
		{
			speedLabel.text = string.Empty;
			altSeaLabel.text = string.Empty;
			altGroundLabel.text = string.Empty;

			windLabel.text = string.Empty;

			stallObj.SetActive(false);
		}
	
	}

	/// <summary>
	/// Signed angle in degrees from v1 to v2 about the axis n. For example, v1 as the x axis, v2 as
	/// the z axis and n as up give cross = -y, so atan2(-1, 0) = -90.
	/// </summary>
	public static float AngleSigned(Vector3 v1, Vector3 v2, Vector3 n)
	{
		return Mathf.Atan2(
			Vector3.Dot(n, Vector3.Cross(v1, v2)),
			Vector3.Dot(v1, v2)) * Mathf.Rad2Deg;
	}
}
