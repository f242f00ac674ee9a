/*
 * Orbits the camera around the lookAt target. Each frame, Update collects keyboard, right-mouse
 * and gamepad input into a yaw (x) and pitch (y), clamps the pitch and the zoom distance, and
 * eases the rotation toward them. LateUpdate then places the camera currentFollowDistance behind
 * the target along that eased rotation. Nothing moves until lookAt is assigned.
 */
using UnityEngine;
public class BuildCamera : MonoBehaviour
{
	public Transform lookAt;
	public float minFollowDistance = 3.0f;
	public float maxFollowDistance = 10.0f;
	public float orbitSpeedX = 250.0f;
	public float orbitSpeedY = 120.0f;
	public float gamepadMultiplier = 10f;
	public float yMinLimit = -20f;
	public float yMaxLimit = 80f;
	public float zoomSpeed = 1f;

	public float slerpSpeedx = 5f;
	public float slerpSpeedy = 1f;

	
	private float x = 0.0f;
	private float y = 0.0f;
	private float currentFollowDistance = 0.0f;
	
	private float mousex = 0;
	private float mousey = 0;

	private void Start() {
		Vector3 angles = transform.eulerAngles;
		// Euler x is pitch and Euler y is yaw, so the fields are swapped relative to the angle
		// components.
		x = angles.y;
		y = angles.x;
		y = ClampAngle(y, yMinLimit, yMaxLimit);
		// The first Update that has a target clamps this to maxFollowDistance, so with the
		// defaults the camera starts at 10, not 50.
		currentFollowDistance = 50;
	}
	
	private void Update() {
		HandleMouseInput();

		if (lookAt != null) {
			// handle zoom and slerp
			// Negated so scrolling forward shrinks the distance and zooms in.
			float zoom = -Input.GetAxis("Mouse ScrollWheel")*zoomSpeed;
			
			y = ClampAngle(y, yMinLimit, yMaxLimit);

			// Example: distance 5 and a forward scroll of 0.1 with zoomSpeed 1 gives 4.9; the
			// result always stays within [minFollowDistance, maxFollowDistance].
			currentFollowDistance = Mathf.Clamp(currentFollowDistance + zoom, minFollowDistance, maxFollowDistance);
			
			Quaternion rotation = Quaternion.Euler(y, x, 0); //gathering our current x and y values and plugging them in to the Quaternion variable we made - so we can use it to position stuff

			// The factor Time.deltaTime*10 is about 0.17 per frame at 60 fps, so the camera closes
			// most of the gap in a few frames. Slerp clamps t at 1, so any frame longer than 0.1 s
			// snaps straight to the target.
			transform.rotation = Quaternion.Slerp(transform.rotation, rotation, Time.deltaTime*10);
		}
	}

	private void LateUpdate()
	{
		if (lookAt != null) {
			// Rotating (0,0,-d) by the camera's rotation gives the point d units behind its
			// forward axis, offset from the target's position.
			Vector3 position = transform.rotation * new Vector3(0.0f, 0.0f, -currentFollowDistance) + lookAt.position;
			
			//Position camera based on spherical coordinates (radius, polar, elevation (i.e. x, y, z)			
			transform.position = position;
		}
	}
	
	public bool HandleMouseInput() {
		if (lookAt != null) {

			if(Input.GetKey (KeyCode.E)) {
				x += 1 * orbitSpeedX * Time.deltaTime;
			}
			else if(Input.GetKey (KeyCode.Q)) {
				x += -1 * orbitSpeedX * Time.deltaTime;
			}

			if(Input.GetMouseButtonDown(1)) {
				// The press frame records the baseline, so the drag delta starts at zero and the
				// view doesn't jump.
				mousex = Input.mousePosition.x - Screen.width/2;
				mousey = Input.mousePosition.y - Screen.height/2;
			}

			if(Input.GetMouseButton(1))  {
				float distancex = Input.mousePosition.x - Screen.width/2 - mousex;
				float distancey = Input.mousePosition.y - Screen.height/2 - mousey;

				x += distancex * orbitSpeedX * Time.deltaTime;
				// The vertical delta is negated, so dragging the mouse upward lowers the pitch.
				y += -distancey * orbitSpeedY * Time.deltaTime;
				
				// The baseline is moved to the current position, so the next frame applies only
				// new movement rather than the total drag.
				mousex = Input.mousePosition.x - Screen.width/2;
				mousey = Input.mousePosition.y - Screen.height/2;
			}
			
			// perform gamepad rotation input 
			GamepadInput.GamepadState state = GamepadInput.GamePad.GetState(GamepadInput.GamePad.Index.One, false);
		
			if(state.rightStickAxis.x != 0.0f || state.rightStickAxis.y != 0.0f) {
				x += state.rightStickAxis.x * gamepadMultiplier * orbitSpeedX * Time.deltaTime;
				y += state.rightStickAxis.y * gamepadMultiplier * orbitSpeedY * Time.deltaTime;
			}			
		}
		// Always returns false; callers get nothing from the result.
		return false;
	}
					
	/// <summary>
	/// Wraps by a single 360 at most, then clamps. For example, -380 becomes -20 and stays within
	/// [-20, 80]. Yaw is never passed through here, so x grows without bound.
	/// </summary>
	private static float ClampAngle(float angle, float min, float max) {
		if (angle < -360)
			angle += 360;
		if (angle > 360)
			angle -= 360;
		return Mathf.Clamp(angle, min, max);
	}
}
