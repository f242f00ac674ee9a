/*
 * Orbits the camera around a subject's orbitNode. Update turns mouse drag, right stick and scroll
 * input into yaw x, pitch y and follow distance, and slerps the rotation toward them. LateUpdate
 * then places the camera along that rotation at the current distance behind the node.
 */
using UnityEngine;
using System.Collections.Generic;

public class OrbitCamera : MonoBehaviour
{
	public Transform cameraSubject, lookAt;

	public float minFollowDistance = 3f, maxFollowDistance = 10f;
	
	public float orbitSpeedX = 250f;
	public float orbitSpeedY = 120f;
	public float gamepadMultiplier = 10f;
	public float yMinLimit = -20f;
	public float yMaxLimit = 80f;
	public float zoomSpeed = 1f;
	public float slerpSpeedx = 5f;
	public float slerpSpeedy = 1f;
	
	private float x = 0f;
	private float y = 0f;
	private float currentFollowDistance;
	private List<GameObject> deactivatedObjects = new List<GameObject>();
	private float mousex;
	private float mousey;
	
	void Start()
	{
		Vector3 angles = transform.eulerAngles;
		x = angles.y;
		y = angles.x;
		
		y = OrbitCamera.ClampAngle(y, yMinLimit, yMaxLimit);
		// Starts at 50, but the first Update with a subject clamps it to [minFollowDistance,
		// maxFollowDistance].
		currentFollowDistance = 50f;
	}
	
	void Update()
	{
		for(int i = 0; i < deactivatedObjects.Count; i++)
		{
			deactivatedObjects[i].renderer.enabled = true;
		}
		deactivatedObjects.Clear();
		
		HandleMouseInput();
		
		if(cameraSubject != null)
		{
			// Scrolling forward gives a negative value and moves the camera closer.
			var zoom = -Input.GetAxis("Mouse ScrollWheel") * zoomSpeed;
			y = ClampAngle(y, yMinLimit, yMaxLimit);

			currentFollowDistance = Mathf.Clamp(currentFollowDistance + zoom, minFollowDistance, maxFollowDistance);

			Quaternion rotation = Quaternion.Euler(y, x, 0);

			// Eases in over several frames instead of snapping; at 60 fps each step covers about a
			// sixth of the gap.
			transform.rotation = Quaternion.Slerp(transform.rotation, rotation, Time.deltaTime * 10f);
		}
	}
	
	void LateUpdate()
	{
		if(cameraSubject != null)
		{
			var orbitSubject = cameraSubject.GetComponent<OrbitCameraSubject>();

			// The offset is applied in the camera's current, possibly mid-slerp, rotation.
			Vector3 pos =  transform.rotation * new Vector3(0.0f, 0.0f, -currentFollowDistance) + orbitSubject.orbitNode.transform.position;
			transform.position = pos;
		}
	}

	public bool HandleMouseInput()
	{
		if(cameraSubject != null)
		{
			if(Input.GetMouseButtonDown(0))
			{
				mousex = Input.mousePosition.x - Screen.width/2;
				mousey = Input.mousePosition.y - Screen.height/2;
			}

			if(Input.GetMouseButton(0))
			{
				// The screen-centre offsets cancel, leaving the pixel movement since the last
				// sample.
				float deltaMousex = Input.mousePosition.x - Screen.width/2 - mousex;
				float deltaMousey = Input.mousePosition.y - Screen.height/2 - mousey;
				
				x += deltaMousex * orbitSpeedX * Time.deltaTime;
				// Dragging up lowers the pitch; the right stick adds y with the opposite sign.
				y += -deltaMousey * orbitSpeedY * Time.deltaTime;

				mousex = Input.mousePosition.x - Screen.width/2;
				mousey = Input.mousePosition.y - Screen.height/2;
			}
			
			//gamepad
			GamepadInput.GamepadState padState = GamepadInput.GamePad.GetState(GamepadInput.GamePad.Index.One, false);
			if(padState.rightStickAxis.x != 0f || padState.rightStickAxis.y != 0f)
			{
				x += padState.rightStickAxis.x * gamepadMultiplier * orbitSpeedX * Time.deltaTime;
				y += padState.rightStickAxis.y * gamepadMultiplier * orbitSpeedY * Time.deltaTime;
			}

		}
		// Always returns false; callers get nothing from the result.
		return false;
	}
	
	private static float ClampAngle(float angle, float min, float max)
	{
		// Wraps by 360 once before clamping, so 370 becomes 10 and stays within the default -20 to
		// 80 limits.
		if(angle < -360F)
			angle += 360F;
		if(angle > 360F)
			angle -= 360F;
		return Mathf.Clamp(angle, min, max);
	}
}
