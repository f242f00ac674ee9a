/*
 * Engine part that turns throttle into a forward force along its local z axis. Calculate updates
 * throttle decay when broken, power and propeller speed, and ApplyForces rotates power into world
 * space and applies it to the plane's rigidbody. RebuildMesh resizes the cylinder body, capsule
 * collider and optional propeller from radius, length and propSize. ToJSON writes those values
 * back under a "powerplant <name>" key, the prefix PlaneCreator matches when rebuilding.
 */
using UnityEngine;
using PrimitivesPro.GameObjects;
using SimpleJSON;

public class Powerplant : PlaneComponent {

	public float thrust;
	public float reverseThrust;
	public float altitudeEfficiency;
	public float propellerEfficiency = 0.8f;
	public Vector3 power = Vector3.zero;
	
	public GameObject prop;
	public GameObject prop1;
	public GameObject prop2;
	public float propSpeed;
	public float throttle;
	
	public GameObject thrustRendererPrefab;
	LineRenderer thrustRenderer;
	
	public float radius;
	public float length;
	public float propSize;
	public bool debugThrust = true;
	
	public override void ToJSON (ref JSONClass json)
	{
		JSONClass j = new JSONClass();
		j.Add("radius", new JSONData(radius));
		j.Add("length", new JSONData(length));
		j.Add("thrust", new JSONData(thrust));
		j.Add("reverseThrust", new JSONData(reverseThrust));
		j.Add("propSize", new JSONData(propSize));
		
		base.ToJSON(ref j);

		string name = "powerplant " + base.name;
		json.Add(name, j);
	}
	
	public override void OnDestroy ()
	{
		if (thrustRenderer != null)
		{
			Destroy(thrustRenderer.gameObject);
		}
		
		base.OnDestroy();
	}
	
	// Use this for initialization
	public override void Start () {
		base.Start();
		
		// The thrust line renderer is instantiated without a parent, so OnDestroy removes it
		// explicitly.
		GameObject o = Instantiate(thrustRendererPrefab) as GameObject;
		thrustRenderer = o.GetComponent<LineRenderer>();
	}
	
	public override void RebuildMesh ()
	{
		physicalObj.GetComponent<Cylinder>().radius = radius;
		
		physicalObj.GetComponent<Cylinder>().height = length;
		physicalObj.GetComponent<Cylinder>().GenerateGeometry();
		
		CapsuleCollider cap = physicalObj.collider as CapsuleCollider;
		cap.radius = radius;
		cap.height = length;
		
		extents = new Vector3(radius, radius, length);
		
		// The propeller sits 0.25 beyond the front end: length 2 places it at z 1.25.
		prop.transform.localPosition = new Vector3(0f,0f,length / 2f + 0.25f);
		
		if (propSize > 0f)
		{
			prop.SetActive(true);
			
			// Blade length is 1.5 times propSize, e.g. 2 gives 3.
			prop1.GetComponent<Ellipsoid>().height = propSize * 1.5f;
			prop1.GetComponent<Ellipsoid>().GenerateGeometry();
			cap = prop1.collider as CapsuleCollider;
			cap.height = propSize * 1.5f;
			
			prop2.GetComponent<Ellipsoid>().height = propSize * 1.5f;
			prop2.GetComponent<Ellipsoid>().GenerateGeometry();
			cap = prop2.collider as CapsuleCollider;
			cap.height = propSize * 1.5f;
		}
		else
		{
			prop.SetActive(false);
		}
		
		base.RebuildMesh ();
	}
	
	public override void ToggleDebug ()
	{
		base.ToggleDebug ();
		debugThrust = !debugThrust;
	}
	
	public override void DrawDebug ()
	{
		base.DrawDebug ();
		
		float mag = 0.001f;
		if (debugThrust)
		{
			thrustRenderer.gameObject.SetActive(true);
			thrustRenderer.SetPosition(0, transform.position);
			// Power is scaled by 0.001 for display, so 800 draws a 0.8-unit line.
			thrustRenderer.SetPosition(1, transform.position + (transform.rotation * power * mag));
		}
		else
		{
			thrustRenderer.gameObject.SetActive(false);
		}
	}
	
	// Update is called once per frame
	void Update () {
		if (prop != null)
		{
			prop.transform.Rotate(0f,-propSpeed * Time.deltaTime,0f);
		}
	}
	
	public override void Calculate(float timestep)
	{
		base.Calculate(timestep);
		if (isBroken)
		{
			// A broken engine spools down by one throttle unit per second, clamped to 0..1.
			throttle -= Time.deltaTime;
			throttle = Mathf.Clamp01(throttle);
		}
		
		CalculatePower ();
		
		if (prop != null)
		{
			CalculatePropSpeed ();
		}
	}
	
	public override void ApplyForces (Rigidbody rb)
	{
		base.ApplyForces (rb);
		
		Vector3 powerWs = transform.rotation * power * Constants.physicsScale;
		ApplyForce(rb, powerWs);
	}
	
	void CalculatePower()
	{
		float alt = transform.position.y;
		// Efficiency falls linearly with height: 1 at sea level, 0.725 at 16000, floored at zero
		// from about 58182 upward.
		altitudeEfficiency = Mathf.Max(1f - (alt / 32000f) * 0.55f, 0f);
		// Negative throttle uses reverseThrust, so a positive reverseThrust yields backward force.
		// At throttle 1, thrust 1000 and sea level, power is 800.
		float theThrust = throttle >= 0f ? thrust : reverseThrust;
		power = new Vector3(0f,0f,throttle * theThrust * altitudeEfficiency * propellerEfficiency);
	}
	
	void CalculatePropSpeed()
	{
		// Spin in degrees per second, applied about local y in Update.
		propSpeed = throttle * 1000f;
	}
}
