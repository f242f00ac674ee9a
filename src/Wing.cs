/*
 * Models one lifting surface of a plane. Each step, Calculate derives planform area and aspect
 * ratio from extents, measures the angle of attack against the chord between the edge transforms,
 * and computes lift and drag magnitudes from air speed relative to the wind. ApplyForces and
 * ApplyDrag turn those magnitudes into world forces at the center of lift. RebuildMesh resizes the
 * geometry and colliders and sets the extents and center of lift that these calculations read.
 * DrawDebug shows the scaled lift with a line renderer created in Start.
 */
using UnityEngine;
using PrimitivesPro.GameObjects;

// Wing, tail, etc
// LIFT = 1/2 * p * v^2 * area of wing * coefficient of lift
public class Wing : PlaneComponent {
	public enum WingType { Normal, LeftAileron, RightAileron, Elevator, Rudder }
	public WingType wingType = WingType.Normal;
	public Transform leadingEdge;
	public Transform trailingEdge;
	public Aileron aileron;
	public float angleOfAttack;
	public float inducedDragCoefficient;
	public float inducedDrag;
	public float parasiticDrag;
	public float speed;
	public GameObject liftRendererPrefab;
	private LineRenderer liftRenderer;
	public float width;
	public float height;
	public float depth;

	public Vector3 centerOfLift = Vector3.zero;
	public float planformArea = 100f;
	public float wingAspectRatio = 5.8f;
	public float oswaldEfficiency = 0.75f;
	public float liftCoefficient = 1f;
	public float liftCoefficientDrag = 1f;
	public Vector3 lift = Vector3.zero;

	private bool log = false;
	public AnimationCurve liftCoefficientCurve;
	public AnimationCurve dragCoefficientCurve;

	public Material normalMaterial;
	public Material stallMaterial;
	public bool isStalled;


	public bool debugLift = true;

	public Wing() {
	}
	/// <summary>
	/// Nests the wing's size, type and aileron depth with the base data under the key "wing " plus
	/// the object name, so aileron must be assigned.
	/// </summary>
	public override void ToJSON(ref SimpleJSON.JSONClass json) {
		
		SimpleJSON.JSONClass data = new SimpleJSON.JSONClass();
		data.Add("type", 			new SimpleJSON.JSONData((int)wingType));
		data.Add("width", 			new SimpleJSON.JSONData(width));
		data.Add("height", 			new SimpleJSON.JSONData(height));
		data.Add("depth", 			new SimpleJSON.JSONData(depth));
		data.Add("aileronSize", 	new SimpleJSON.JSONData(aileron.depth));

		

		base.ToJSON(ref data);

		string name = "wing " + this.name;
		json.Add(name, data);
	}

	public override void OnDestroy() {
		if(liftRenderer != null) {
			GameObject.Destroy(liftRenderer.gameObject);
		}

		base.OnDestroy ();
	}

	public override void Start() {
		base.Start ();

		// The instantiated renderer is not made a child of the wing, so OnDestroy removes it
		// explicitly.
		GameObject liftRendererObj = Object.Instantiate(liftRendererPrefab) as GameObject;
		liftRenderer = liftRendererObj.GetComponent<LineRenderer>();
	}

	public override void RebuildMesh() {
		Box box = physicalObj.GetComponent<Box>();
		box.width = this.width;
		box.height = this.height;
		box.depth = this.depth;
		box.GenerateGeometry();
		
		BoxCollider collider = (BoxCollider) physicalObj.collider;
		collider.size = new Vector3(width, height, depth);
		
		// Leading edge sits at the front face. The aileron hinges at the back face, and its box is
		// shifted back by half its own depth so it hangs behind. Example: depth 2 and aileron
		// depth 0.5 give a leading edge at z=1, the aileron at z=-1 and its box centre at -0.25.
		leadingEdge.transform.localPosition = new Vector3(0f, 0f, depth / 2f);

		if(aileron.depth > 0) {
			aileron.gameObject.SetActive(true);
			box = aileron.physicalObj.GetComponent<Box>();
			box.width = this.width;
			box.height = this.height;
			box.depth = aileron.depth;
			box.GenerateGeometry();
			
			collider = (BoxCollider) aileron.physicalObj.collider;
			collider.size = new Vector3(width, height, aileron.depth);
		} else {
			aileron.gameObject.SetActive(false);
		}

		aileron.transform.localPosition = new Vector3(0f, 0f, -depth / 2f);
		aileron.physicalObj.transform.localPosition = new Vector3(0f, 0f, -aileron.depth / 2f);
		trailingEdge.transform.localPosition = new Vector3(aileron.transform.localPosition.x, aileron.transform.localPosition.y, -aileron.depth);

		// Extents include the aileron. For example, width 10, depth 2 and aileron depth 0.5 give
		// z=2.5, so the area becomes 25 and the aspect ratio 4.
		extents = new Vector3(width, height, depth + aileron.depth);

		centerOfLift = centerOfGravity.localPosition;

		base.RebuildMesh ();
	}

	public override void ToggleDebug() {
		base.ToggleDebug ();
		debugLift = !debugLift;
	}

	public override void DrawDebug() {
		base.DrawDebug ();
		float forceRenderScale = 0.001f;

		// lift
		if(debugLift) {
			liftRenderer.gameObject.SetActive(true);
			Vector3 absVel = -windVelocity + localVelocity;
			// With no relative airflow LookRotation has no direction, so the line keeps its
			// previous end points.
			if(Mathf.Approximately(absVel.normalized.sqrMagnitude, 0f)) { return; }
			// Forward is the airflow and up is perpendicular to both the flow and the wing's right
			// axis. Rotating lift (0, magnitude, 0) therefore points it across the airflow.
			Quaternion velRot = Quaternion.LookRotation(absVel.normalized, Vector3.Cross(absVel.normalized, transform.right));
			liftRenderer.SetPosition(0, transform.position + transform.rotation * centerOfLift);
			liftRenderer.SetPosition(1, transform.position + transform.rotation * centerOfLift + velRot * lift  * forceRenderScale);		 
		} else {
			liftRenderer.gameObject.SetActive(false);
		}
	}

	public override void Calculate(float timestep) {
		base.Calculate (timestep);

		// Runs before the active check, so area and aspect ratio stay current even for a disabled
		// wing.
		CalculateWingProperties();

		if(!gameObject.activeSelf) { return; }

		speed = localVelocity.magnitude;
		CalculateAngleOfAttack();
		CalculateLift();
		CalculateDrag();

		if(log) { Debug.Log(string.Format("{0}: lift: {1}, drag: {2}, vel: {3}", name, lift, drag, localVelocity)); }
	}


	public override void ApplyForces(Rigidbody rb) {
		ApplyLift(rb);
		
		base.ApplyForces (rb);
	}

	private void ApplyLift(Rigidbody rb) {
		Vector3 absVel = -windVelocity + localVelocity;
		// Below a relative speed of about 0.32 (0.1 squared), no lift is applied.
		if(absVel.sqrMagnitude > 0.1f) {
			Quaternion velRot = Quaternion.LookRotation(absVel.normalized, Vector3.Cross(absVel.normalized, transform.right));
			Vector3 outputLift = Constants.physicsScale * (velRot * lift);
			
			rb.AddForceAtPosition(outputLift, transform.position + transform.rotation * centerOfLift);
		}
	}

	public override void ApplyDrag(Rigidbody rb) {
		Vector3 absVel = -windVelocity + localVelocity;
		if(absVel.sqrMagnitude > 0.1f) {
			// Only the drag magnitude is used, so the force always opposes the relative airflow.
			Vector3 outputDrag = Constants.physicsScale * (absVel.normalized * -this.drag.magnitude);
			rb.AddForceAtPosition (outputDrag, transform.position + transform.rotation * centerOfLift);
		}
	}




	/** Calculations **/
	private void CalculateWingProperties() {
		Vector3 wingSize = this.extents;
		// Longer side over shorter side, so the ratio is at least 1 whichever axis is the span.
		wingAspectRatio = wingSize.x > wingSize.z ? wingSize.x / wingSize.z : wingSize.z / wingSize.x;
		planformArea = wingSize.x * wingSize.z;
	}


	private void CalculateAngleOfAttack() {
		Vector3 chordLine = leadingEdge.position - trailingEdge.position;
		Vector3 absVel = -windVelocity + localVelocity;
		// Angle between the airflow and the wing normal (chord crossed with right), minus 90. Flow
		// along the chord gives 0, and the result lies in -90..90.
		angleOfAttack = Vector3.Angle(absVel, Vector3.Cross(chordLine, transform.right)) - 90f;
	}

	private void CalculateLift() {
		Vector3 absVel = -windVelocity + localVelocity;

		// angle of attack clamped from [ -1 - 1 ]
		float attackClamped = Mathf.Clamp(angleOfAttack / 90, -1f, 1f);
		// For example, 45 degrees evaluates both curves at 0.5.
		liftCoefficient = liftCoefficientCurve.Evaluate(attackClamped);
		liftCoefficientDrag = dragCoefficientCurve.Evaluate(attackClamped);

		isStalled = false;
		// The flag only records the state; lift below still follows the curve unchanged.
		if(absVel.magnitude > 10f && Mathf.Abs(angleOfAttack) >= 15f) {
			isStalled = true;
		}




		// Example: density 1.225, speed 20, area 25 and coefficient 1 give 0.5*1.225*400*25 =
		// 6125.
		float magnitude = 0.5f * airDensity * Mathf.Pow(absVel.magnitude, 2) * planformArea * liftCoefficient;
		this.lift = new Vector3(0f, magnitude, 0f);
	
		if(isBroken) {
			// Caps the magnitude at 10000 while keeping the direction.
			float liftDamaged = Mathf.Clamp(lift.magnitude, -10000f, 10000f);
			this.lift = lift.normalized * liftDamaged;
		}

	}

	public void CalculateDrag() {
		// Order matters: the coefficient must exist before parasitic drag. Induced drag reads
		// lift, so CalculateLift must run first, as Calculate does.
		CalculateDragCoefficient();
		CalculateInducedDrag();
		CalculateParasiticDrag();

		// A scalar sum stored on z; ApplyDrag uses only its magnitude.
		drag = new Vector3(0f, 0f, parasiticDrag + inducedDrag);
			
		if(isBroken) {
			float dragDamaged = Mathf.Clamp(drag.magnitude, -10000f, 10000f);
			drag = drag.normalized * dragDamaged;
		}

	}

	private void CalculateDragCoefficient() {
		// parasitic drag coefficient by example.
		float parasiticCoefficient = 0.02f;
		float liftCoefficient = this.liftCoefficientDrag;
		float e = oswaldEfficiency;
		float ar = wingAspectRatio;

		// 0.02 plus the squared drag-curve value over pi*e*AR. Example: curve value 0.4, e 0.75
		// and AR 4 give 0.02 + 0.16/9.42 ≈ 0.037.
		inducedDragCoefficient = parasiticCoefficient + Mathf.Pow (liftCoefficient, 2) / (Mathf.PI * e * ar);
		// The curve value plus the same parasitic term.
		dragCoefficient = liftCoefficientDrag + parasiticCoefficient;
	}

	private void CalculateParasiticDrag() {
		float dragCoefficient = this.dragCoefficient;
		float airDensity = this.airDensity;
		float airSpeed = (-windVelocity + localVelocity).magnitude;
		float wingArea = this.planformArea;
		parasiticDrag = 0.5f * airDensity * Mathf.Pow (airSpeed, 2) * dragCoefficient * wingArea;	
	}

	private void CalculateInducedDrag() {
		float aspectRatio = wingAspectRatio;
		float efficiency = oswaldEfficiency;
		float weight = lift.magnitude;
		float wingArea = planformArea;
		float relativeVel = (-windVelocity + localVelocity).magnitude;
		float standardAirDensity = 1.225f;
		// Scaling by the square root of the density ratio makes 0.5*1.225*equivVel² equal
		// 0.5*airDensity*relativeVel². The result is therefore lift² over dynamic pressure times
		// area*pi*e*AR, and zero at zero speed.
		float equivVel = relativeVel * Mathf.Sqrt (airDensity / standardAirDensity);

		inducedDrag = (relativeVel > 0) ? 
			Mathf.Pow (weight, 2) / (0.5f * standardAirDensity * Mathf.Pow (equivVel, 2) * wingArea * Mathf.PI * efficiency * aspectRatio) : 0f;
	}

}
