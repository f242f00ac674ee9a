/*
 * Turns keyboard, mouse and first-gamepad input into commands for the planes managed by the
 * AirTrafficController singleton. Each Update first reads the gamepad into padState, then handles
 * one-shot actions such as debug, attachments, switching plane or camera, restoring the last
 * config and leaving the scene. The GetThrottle, GetYaw, GetPitch, GetRoll and GetBrakes methods
 * read that cached padState, so their gamepad part reflects the most recent Update. FixedUpdate
 * separately breaks a clicked plane part.
 */
using UnityEngine;
using System.Globalization;

public class InputController : Singleton<InputController>
{
	public GamepadInput.GamepadState padState;

	public Chunk zeroChunk;

	void Start()
	{
	}
	
	void Update()
	{
		// Cached for the whole frame; the axis getters below read this field rather than polling
		// the pad again.
		padState = GamepadInput.GamePad.GetState(GamepadInput.GamePad.Index.One, false);
		
		if(Input.GetKeyDown(KeyCode.F2) || padState.UpClicked)
		{
			Singleton<AirTrafficController>.Instance.currentController.ToggleDebug();
		}

		// While Shift is held, digit keys spawn attachments: Alpha1 to Alpha9 map to indices 0 to
		// 8, and Alpha0 maps to 9.
		if(Input.GetKey(KeyCode.LeftShift))
		{
			if(Input.GetKeyDown(KeyCode.Alpha1))
			{
				Singleton<AirTrafficController>.Instance.currentController.SpawnAttachment(0);
			}
			if(Input.GetKeyDown(KeyCode.Alpha2))
			{
				Singleton<AirTrafficController>.Instance.currentController.SpawnAttachment(1);
			}
			if(Input.GetKeyDown(KeyCode.Alpha3))
			{
				Singleton<AirTrafficController>.Instance.currentController.SpawnAttachment(2);
			}
			if(Input.GetKeyDown(KeyCode.Alpha4))
			{
				Singleton<AirTrafficController>.Instance.currentController.SpawnAttachment(3);
			}
			if(Input.GetKeyDown(KeyCode.Alpha5))
			{
				Singleton<AirTrafficController>.Instance.currentController.SpawnAttachment(4);
			}
			if(Input.GetKeyDown(KeyCode.Alpha6))
			{
				Singleton<AirTrafficController>.Instance.currentController.SpawnAttachment(5);
			}
			if(Input.GetKeyDown(KeyCode.Alpha7))
			{
				Singleton<AirTrafficController>.Instance.currentController.SpawnAttachment(6);
			}
			if(Input.GetKeyDown(KeyCode.Alpha8))
			{
				Singleton<AirTrafficController>.Instance.currentController.SpawnAttachment(7);
			}
			if(Input.GetKeyDown(KeyCode.Alpha9))
			{
				Singleton<AirTrafficController>.Instance.currentController.SpawnAttachment(8);
			}
			if(Input.GetKeyDown(KeyCode.Alpha0))
			{
				Singleton<AirTrafficController>.Instance.currentController.SpawnAttachment(9);
			}
		}
		else
		{
			// Without Shift the same digits release attachments; only Alpha1 falls back to
			// ReleaseSelf when ReleaseAttachment(0) reports false.
			if(Input.GetKeyDown(KeyCode.Alpha1))
			{
				var succes = Singleton<AirTrafficController>.Instance.currentController.ReleaseAttachment(0);
				if(!succes)
				{
					Singleton<AirTrafficController>.Instance.currentController.ReleaseSelf();
				}
			}
			if(Input.GetKeyDown(KeyCode.Alpha2))
			{
				Singleton<AirTrafficController>.Instance.currentController.ReleaseAttachment(1);
			}
			if(Input.GetKeyDown(KeyCode.Alpha3))
			{
				Singleton<AirTrafficController>.Instance.currentController.ReleaseAttachment(2);
			}
			if(Input.GetKeyDown(KeyCode.Alpha4))
			{
				Singleton<AirTrafficController>.Instance.currentController.ReleaseAttachment(3);
			}
			if(Input.GetKeyDown(KeyCode.Alpha5))
			{
				Singleton<AirTrafficController>.Instance.currentController.ReleaseAttachment(4);
			}
			if(Input.GetKeyDown(KeyCode.Alpha6))
			{
				Singleton<AirTrafficController>.Instance.currentController.ReleaseAttachment(5);
			}
			if(Input.GetKeyDown(KeyCode.Alpha7))
			{
				Singleton<AirTrafficController>.Instance.currentController.ReleaseAttachment(6);
			}
			if(Input.GetKeyDown(KeyCode.Alpha8))
			{
				Singleton<AirTrafficController>.Instance.currentController.ReleaseAttachment(7);
			}
			if(Input.GetKeyDown(KeyCode.Alpha9))
			{
				Singleton<AirTrafficController>.Instance.currentController.ReleaseAttachment(8);
			}
			if(Input.GetKeyDown(KeyCode.Alpha0))
			{
				Singleton<AirTrafficController>.Instance.currentController.ReleaseAttachment(9);
			}
		}

		
		// Tab or pad B cycles AirTrafficController to its next plane, and later commands go to
		// that plane.
		if(Input.GetKeyDown(KeyCode.Tab) || padState.BClicked)
		{
			Singleton<AirTrafficController>.Instance.NextController();
		}

		if(Input.GetKeyDown(KeyCode.F1) || padState.BackClicked)
		{
			// Expects "x,y,z" strings as written by MainMenuController. float.Parse throws on a
			// missing or malformed part, and both sides use the invariant culture.
			PlaneConfig restoreConfig = PlaneConfig.Last();
			string[] position = PlayerPrefs.GetString("lastConfig.position").Split(new char[]{','});
			string[] rotation = PlayerPrefs.GetString("lastConfig.rotation").Split(new char[]{','});
			Vector3 pos = new Vector3(float.Parse(position[0], CultureInfo.InvariantCulture), float.Parse(position[1], CultureInfo.InvariantCulture), float.Parse(position[2], CultureInfo.InvariantCulture));
			Vector3 rot = new Vector3(float.Parse(rotation[0], CultureInfo.InvariantCulture), float.Parse(rotation[1], CultureInfo.InvariantCulture), float.Parse(rotation[2], CultureInfo.InvariantCulture));

			// Creates a plane from the last saved config at the stored spawn pose.
			Singleton<AirTrafficController>.Instance.Create(restoreConfig, pos, rot);
		}

		if(Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Q) || padState.StartClicked)
		{
			Application.LoadLevel("Menu");
		}

		if(Input.GetKeyDown(KeyCode.C) || padState.DownClicked)
		{
			Singleton<AirTrafficController>.Instance.SwitchCamera();
		}

		// This fires on the frame Shift goes down, so starting a Shift+digit spawn also triggers
		// ReleaseSelf on that frame.
		if(Input.GetKeyDown(KeyCode.LeftShift) || padState.YClicked)
		{
			Singleton<AirTrafficController>.Instance.currentController.ReleaseSelf();
		}


		if(Input.GetKeyDown(KeyCode.P))
		{
			Singleton<AirTrafficController>.Instance.currentController.SpawnAllAttachments();
		}
		if(Input.GetKeyDown(KeyCode.O))
		{
			Singleton<AirTrafficController>.Instance.currentController.ReleaseAllAttachments();
		}

		if(Input.GetKeyDown(KeyCode.F11))
		{
			Application.LoadLevel("Build");
		}
	}

	void FixedUpdate()
	{
		if(Input.GetMouseButtonUp(0))
		{
			var mray = Camera.main.ScreenPointToRay(Input.mousePosition);
			RaycastHit hit;
			// A 0.1-radius sphere cast rather than a thin ray, limited to the "Plane" layer, so
			// small parts are easier to hit.
			if(Physics.SphereCast(mray, 0.1f, out hit, Mathf.Infinity, 1<<LayerMask.NameToLayer("Plane")))
			{
				ComponentMesh mesh = hit.collider.gameObject.GetComponent<ComponentMesh>();

				// Colliders on that layer without a ComponentMesh are ignored.
				if(mesh != null)
				{
					mesh.component.StartBreak();
				}
				
			}
		}
	}

	/// <summary>
	/// Triggers give right minus left, so right 0.8 and left 0.3 give 0.5. Any keyboard key
	/// replaces that with ±1, and W/S win over PageUp/PageDown because they are checked last.
	/// </summary>
	public float GetThrottle()
	{
		float throttle = 0f;
		throttle += padState.RightTrigger;
		throttle -= padState.LeftTrigger;
		
		if(Input.GetKey(KeyCode.PageUp))
			throttle = 1f;
		else if(Input.GetKey(KeyCode.PageDown))
			throttle = -1f;
		
		if(Input.GetKey(KeyCode.W))
			throttle = 1f;
		else if(Input.GetKey(KeyCode.S))
			throttle = -1f;

		return throttle;
	}

	/// <summary>
	/// Shoulders give ±1, with the right shoulder winning; Period or Comma then override the pad,
	/// Period taking priority.
	/// </summary>
	public float GetYaw()
	{
		float yaw = 0f;

		if(padState.RightShoulder)
		{
			yaw = -1f;
		}
		else if(padState.LeftShoulder)
		{
			yaw = 1f;
		}

		if(Input.GetKey(KeyCode.Period))
			yaw = -1f;
		else if(Input.GetKey(KeyCode.Comma))
			yaw = 1f;

		return yaw;
	}

	/// <summary>
	/// Uses the analog left stick y directly; Up/Down arrows replace it with ±1.
	/// </summary>
	public float GetPitch()
	{
		float pitch = 0f;

		pitch = padState.LeftStickAxis.y;
		
		if(Input.GetKey(KeyCode.UpArrow))
			pitch = 1f;
		else if(Input.GetKey(KeyCode.DownArrow))
			pitch = -1f;

		return pitch;
	}

	public float GetRoll()
	{
		float roll = 0f;

		// The stick x is negated so pushing right gives -1, matching RightArrow.
		roll = -padState.LeftStickAxis.x;
		
		if(Input.GetKey(KeyCode.LeftArrow))
			roll = 1f;
		else if(Input.GetKey(KeyCode.RightArrow))
			roll = -1f;

		return roll;
	}

	public float GetBrakes()
	{
		float brake = 0f;

		// Binary: full braking while pad X or Space is held, otherwise 0.
		if(padState.X || Input.GetKey(KeyCode.Space))
			brake = 1f;

		return brake;
	}
}
