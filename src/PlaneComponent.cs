using System;
using SimpleJSON;
using UnityEngine;


/*
 * class PlaneComponent
 * anything that goes on a plane will be subclassed from this
 * including the wings, fuselage, etc.
 */
public class PlaneComponent : MonoBehaviour {
	public PlaneController controller;

	public GameObject physicalObj;
	public Vector3 extents;

	[ComponentEditableAttribute]
	public Transform centerOfGravity;	// position relative to plane
	[ComponentEditableAttribute]
	public float mass = 0.0f;

	public Vector3 weight = Vector3.zero;

	public Vector3 drag = Vector3.zero;
	public float dragCoefficient = 0.0f;
	public float dragFrontalArea = 0.0f;

	public float airDensity = 1.0f;
	
	public Vector3 prevPosition = Vector3.zero;
	
	public Vector3 localVelocity = Vector3.zero;

	public Vector3 windVelocity = Vector3.zero;

	public float structuralIntegrity = 1.0f;

	public float breakSpeed = 0.0f;
	public bool debugDrag = true;
	public bool debugWeight = true;

	public float breakG = 5.0f;

	// break stuff a bit
	public bool isBreakPending = false;
	public bool isBroken = false;
	public Vector3 breakVelocity = Vector3.zero;

	public bool isBreakable = true;
	public bool immuneToBreak = false;

	public GameObject weightRendererPrefab;
	public GameObject dragRendererPrefab;
	public LineRenderer weightRenderer;
	LineRenderer dragRenderer;

	private Wing _wing;
	public Wing wing {
		get {
			if (_wing == null) {
				_wing = GetComponent<Wing>();
			}
			return _wing;
		}
	}

	private Fuselage _fuselage;
	public Fuselage fuselage {
		get {
			if (_fuselage == null) {
				_fuselage = GetComponent<Fuselage>();
			}
			return _fuselage;
		}
	}

	private Powerplant _powerplant;
	public Powerplant powerplant {
		get {
			if (_powerplant == null) {
				_powerplant = GetComponent<Powerplant>();
			}
			return _powerplant;
		}
	}

	private LandingGear _landingGear;
	public LandingGear landingGear {
		get {
			if (_landingGear == null) {
				_landingGear = GetComponent<LandingGear>();
			}
			return _landingGear;
		}
	}

	public bool inEditMode = false;

	public MeshRenderer cogRenderer = null;

	public virtual void OnDestroy() {
		if (weightRenderer != null) {
			Destroy(weightRenderer.gameObject);
		}
		if (dragRenderer != null) {
			Destroy(dragRenderer.gameObject);
		}
	}

	public virtual void Start() {
		// DrawDebug needs both renderers. OnDestroy removes them because they are separate
		// objects.
		var go = Instantiate(weightRendererPrefab) as GameObject;
		weightRenderer = go.GetComponent<LineRenderer>();
		go = Instantiate(dragRendererPrefab) as GameObject;
		dragRenderer = go.GetComponent<LineRenderer>();
		prevPosition = transform.position;
	}

	public virtual void CalculateInertia (ref Vector3 inertia) {
		// Without a physical object the caller's inertia is left as it was.
		if (physicalObj != null) {
			Vector3 myInertia = Vector3.zero;
			// Treats the part as a solid box whose sides are the extents: I = m(b²+c²)/12. For
			// mass 12 and extents (1,2,3), x = 4+9 = 13, y = 1+9 = 10 and z = 1+4 = 5.
			myInertia.x = (1.0f/12.0f) * mass * (Mathf.Pow(extents.y, 2) + Mathf.Pow(extents.z, 2));
			myInertia.y = (1.0f/12.0f) * mass * (Mathf.Pow(extents.x, 2) + Mathf.Pow(extents.z, 2));
			myInertia.z = (1.0f/12.0f) * mass * (Mathf.Pow(extents.x, 2) + Mathf.Pow(extents.y, 2));
			inertia = myInertia;
		}
	}

	void FixedUpdate() {
	}

	void LateUpdate() {
		DrawDebug();
		// Breaking waits until LateUpdate and needs a controller. It is skipped while this object
		// has its own rigidbody.
		if (isBreakPending && controller != null && rigidbody == null) {
			Break();
			isBreakPending = false;
		}
	}

	public virtual void AttachTo(PlaneController pc)
	{
		controller = pc;
	}

	public virtual void ToggleDebug()
	{
		debugWeight = !debugWeight;
		debugDrag = !debugDrag;
	}

	public virtual void DrawDebug()
	{
		// Debug lines are scaled so that 1000 units of force draw one unit long.
		float forceRatio = 0.001f;
		if (debugWeight)
		{
			weightRenderer.gameObject.SetActive(true);
			weightRenderer.SetPosition(0, transform.position + transform.rotation * centerOfGravity.localPosition);
			weightRenderer.SetPosition(1, transform.position + transform.rotation * centerOfGravity.localPosition + weight * forceRatio);
		}
		else
		{
			weightRenderer.gameObject.SetActive(false);
		}
		if (debugDrag)
		{
			dragRenderer.gameObject.SetActive(true);
			dragRenderer.SetPosition(0, transform.position + transform.rotation * centerOfGravity.localPosition);
			// Same direction as the applied drag, but without physicsScale.
			dragRenderer.SetPosition(1, transform.position + transform.rotation * centerOfGravity.localPosition +
				((-windVelocity + localVelocity).normalized * -drag.magnitude) * forceRatio);
		}
		else
		{
			dragRenderer.gameObject.SetActive(false);
		}
	}

	/*
	 * Calculate
	 * figure out all the forces for this certain PlaneComponent
	 */
	public virtual void Calculate (float timestep) {
		// Gravity's y is negative, so weight points down.
		weight = new Vector3(0, Physics.gravity.y * mass, 0);
		airDensity = Singleton<Environment>.Instance.CalculateAirDensity(transform.position);
		windVelocity = Singleton<Environment>.Instance.CalculateWindVelocity(transform.position);
		if (!inEditMode) {
			// Immunity skips exactly one velocity sample. The position is still recorded below, so
			// the next sample starts from the current position.
			if (immuneToBreak) {
				immuneToBreak = false;
			}
			else {
				// grab current local velocity
				Vector3 prevLocalVelocity = localVelocity;

				// needed for mostly inifinetly thin objects like flexible wings (they kind of ignore local velocities)
				localVelocity = (transform.position - prevPosition) / timestep;

				// hack for breaking apart due to speeding in the other direction
				if (isBreakable && !isBreakPending && !controller.inEditMode) {
					// Chance to break grows with the change in velocity since the last step. Below
					// 20 it never breaks, at 30 the chance is about 20%, and from 150 up it always
					// breaks.
					float dg = ((localVelocity - prevLocalVelocity)).magnitude;
					if (dg >= 20.0f) {
						float r = UnityEngine.Random.Range(0.0f, 150.0f);
						if (r <= dg) {
							// this is neccesary because the localVelocity changes storing this value
							// causes it to use the same velocity as when it broke. Or something.
							breakVelocity = prevLocalVelocity;
							isBreakPending = true;
						}
					}
				}
			}
			// This is updated even on immune steps. Otherwise the next sample would span two
			// steps.
			prevPosition = transform.position;
		}
		CalculateDrag(timestep);
	}

	// drag calculation
	public virtual void CalculateDrag (float timestep) {
		float dragCoef = dragCoefficient;

		float density = airDensity;

		// wind
		float velocity = (-windVelocity + localVelocity).magnitude;

		float area = dragFrontalArea;

		// Drag equation ½ρv²AC. With density 1, speed 10, area 2 and coefficient 0.5, this gives
		// 50.
		float d = 0.5f * density * Mathf.Pow(velocity, 2) * area * dragCoef;

		// The multiplier is never below 0.1, so an intact part gets a tenth of d (5 in the
		// example) and a damaged one gets more. Only the magnitude is used later.
		drag = Mathf.Max(1.0f - structuralIntegrity, 0.10f) * new Vector3(0.0f, 0.0f, d);
	}

	/*
	 * ApplyForces
	 * applies all the forces relating to itself
	 */
	public virtual void ApplyForces (Rigidbody rb) {
		ApplyWeight(rb);
		ApplyDrag(rb);
	}

	public virtual void ApplyWeight (Rigidbody rb) {
		Vector3 force = weight;
		ApplyForce(rb, force);
	}

	public virtual void ApplyDrag (Rigidbody rb) {
		if (drag.magnitude > 0.0f) {
			// Drag points against the air-relative velocity.
			Vector3 force = Constants.physicsScale * ((-windVelocity + localVelocity).normalized * -drag.magnitude);
			ApplyForce(rb, force);
		}
	}

	public virtual void ApplyForce (Rigidbody rb, Vector3 force) {
		rb.AddForceAtPosition(force,
				transform.position + transform.rotation * centerOfGravity.localPosition);
	}

	protected virtual void Break()
	{
		// The controller is told about a break at most once.
		if (!isBroken) {
			controller.OnBreak(this);
			isBroken = true;
		}
	}

	public virtual void StartBreak()
	{
		breakVelocity = localVelocity;
		isBreakPending = true;
	}

	public virtual void RebuildMesh()
	{
	}

	public virtual void OnEdit(bool edit)
	{
		inEditMode = edit;
	}

	public virtual void ToJSON(ref JSONClass json)
	{
		json.Add("mass", new JSONData(mass));
		json.Add("cog", JSON.ToArray(centerOfGravity.localPosition));
		json.Add("localPos", JSON.ToArray(transform.localPosition));
		json.Add("localRot", JSON.ToArray(transform.localEulerAngles));
		json.Add("breakable", new JSONData(isBreakable));

		int childCount = transform.childCount;
		for (int i = 0; i < childCount; i++) {
			PlaneComponent pc = transform.GetChild(i).GetComponent<PlaneComponent>();
			if (pc != null) {
				// Children add their fields to the same object rather than a nested one.
				pc.ToJSON(ref json);
			}
		}
	}
}

/*
 * Some classes for storing state
 */
[Serializable]
public class PlaneConfig { //relevant properties of our plane configuration.
	public int dbid;			// -1 if new
	public string config;
	public string name;
	public string url;			// only used for "save as" operation
	public bool isPublished;	// only used for "save as" operation
	public string author;
	public string notes;

	public PlaneConfig(){
		dbid			= -1; //assume a new plane until we hear from the server otherwise. If the user is not logged in, it should remain a new plane.
		config			= string.Empty;
		name			= string.Empty;
		url				= string.Empty;
		isPublished 	= false;
		author			= string.Empty;
		notes		    = string.Empty;
	}

	// save
	public void Save() {
		PlayerPrefs.SetInt("lastConfig.dbid", dbid);
		PlayerPrefs.SetString("lastConfig.config", config);
		PlayerPrefs.SetString("lastConfig.name", name);
		PlayerPrefs.SetString("lastConfig.url", url);
		// Stored as 1 or 0.
		PlayerPrefs.SetInt("lastConfig.isPublished", isPublished ? 1 : 0);
		PlayerPrefs.SetString("lastConfig.author", author);
		PlayerPrefs.SetString("lastConfig.notes", notes);
	}

	// get
	public static PlaneConfig Last() {
		// If nothing was saved, the defaults give dbid -1 and empty strings.
		return new PlaneConfig {
			dbid			= PlayerPrefs.GetInt("lastConfig.dbid", -1),
			config			= PlayerPrefs.GetString("lastConfig.config"),
			name			= PlayerPrefs.GetString("lastConfig.name"),
			url				= PlayerPrefs.GetString("lastConfig.url"),
			isPublished 	= PlayerPrefs.GetInt("lastConfig.isPublished") == 1 ? true : false,
			author			= PlayerPrefs.GetString("lastConfig.author"),
			notes			= PlayerPrefs.GetString("lastConfig.notes")
		};
	}
}

[Serializable]
public class SpawnPoint { // a named place and heading to start a flight from.
	public Vector3 position;
	public Vector3 euler;
}
