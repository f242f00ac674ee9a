/*
 * Landing-gear part that adds a support height to the saved JSON, keeps its visual wheel sitting
 * on the ground and manages its WheelCollider through break and edit transitions.
 */
using UnityEngine;
using SimpleJSON;


public class LandingGear : PlaneComponent
{
	public WheelCollider wheel;
	public GameObject supportRoot, wheelMesh;

	public float height;

	[SerializeField]
	public float rpm;

	public override void ToJSON(ref JSONClass json)
	{
		// Height and base-class fields go into a nested object stored under "landingGear " plus
		// the object name.
		JSONClass baseObj = new JSONClass();
		baseObj.Add("height", new JSONData(height));

		base.ToJSON(ref baseObj);
		string key = "landingGear " + name;
		json.Add(key, baseObj);
	}

	public override void Start()
	{
		base.Start();
	}

	void Update()
	{
		if(wheel != null)
		{
		rpm = wheel.rpm;

		WheelHit hit;
		// While touching ground, the wheel mesh is raised to the contact point plus the wheel
		// radius, so it rests on the surface.
		if(wheel.GetGroundHit(out hit))
		{
			Vector3 pos = wheelMesh.transform.position;
			pos.y = hit.point.y + wheel.radius;
			wheelMesh.transform.position = pos;
		}
		}
	}

	protected override void Break()
	{
		// The collider object is destroyed before base breaking.
		if(wheel != null)
		Destroy(wheel.gameObject);

		base.Break();
	}
	
	public override void RebuildMesh()
	{
		Vector3 v3Scale = supportRoot.transform.localScale;
		// Only the y scale follows height, so the support stretches vertically.
		v3Scale.y = height;
		supportRoot.transform.localScale = v3Scale;

		physicalObj.transform.localEulerAngles = new Vector3(0f, 0f, 90);
		wheel.gameObject.transform.localRotation = Quaternion.identity;

		extents = new Vector3(0.1f, 0.1f, 0.1f);

		base.RebuildMesh();
	}

	public override void OnEdit(bool edit)
	{
		// The collider is inactive while editing and returns when editing ends.
		wheel.gameObject.SetActive(!edit);

		base.OnEdit(edit);
	}
}
