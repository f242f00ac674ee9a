using UnityEngine;

/// <summary>
/// Sits on a part's physicalObj, so a ray that hits the mesh finds its part.
/// </summary>
public class ComponentMesh : MonoBehaviour
{
	public PlaneComponent component;
}
