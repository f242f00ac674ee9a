/*
 * Fuselage plane component. For the cylinder type, RebuildMesh resizes the PrimitivesPro cylinder
 * and its capsule collider, sets extents, and then lets the base class finish. ToJSON writes the
 * shape fields plus the base fields under a name-based key.
 */
using UnityEngine;
using SimpleJSON;

public class Fuselage : PlaneComponent {

	public enum FuselageType
	{
		Cylinder,
		Box
	}

	public FuselageType type = FuselageType.Cylinder;
	public float radius;
	public float length;

	public float width;
	public float height;

	public override void RebuildMesh ()
	{
		if(type == FuselageType.Cylinder)
		{
			physicalObj.GetComponent<PrimitivesPro.GameObjects.Cylinder>().radius = radius;
			physicalObj.GetComponent<PrimitivesPro.GameObjects.Cylinder>().height = length;

			physicalObj.GetComponent<PrimitivesPro.GameObjects.Cylinder>().GenerateGeometry();

			// The cast throws an InvalidCastException if the physical object's collider is not a
			// CapsuleCollider.
			CapsuleCollider physicalCollider = (CapsuleCollider)physicalObj.collider;
			physicalCollider.radius = radius;
			physicalCollider.height = length;

			extents = new Vector3(radius, radius, length);
		}

		base.RebuildMesh();
	}

	public override void ToJSON (ref JSONClass json)
	{
		JSONClass data = new JSONClass();
		
		data.Add("type", new JSONData("cylinder"));
		data.Add("radius", new JSONData(radius));
		data.Add("length", new JSONData(length));
		data.Add("width", new JSONData(width));
		data.Add("height", new JSONData(height));
		
		// Base fields go into the same data object before it is attached to the parent json.
		base.ToJSON(ref data);
		
		string name = "fuselage " + this.name;
		
		json.Add(name, data);
	}
}
