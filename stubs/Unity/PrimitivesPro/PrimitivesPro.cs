// Stand-in for the PrimitivesPro plug-in: the shape components keep their sizes; there is no
// mesh to make, since nothing is drawn.
using UnityEngine;

namespace PrimitivesPro.GameObjects
{
	public class Cylinder : MonoBehaviour
	{
		public float radius;
		public float height;

		public void GenerateGeometry()
		{
		}
	}

	public class Box : MonoBehaviour
	{
		public float width;
		public float height;
		public float depth;

		public void GenerateGeometry()
		{
		}
	}

	public class Ellipsoid : MonoBehaviour
	{
		public float height;

		public void GenerateGeometry()
		{
		}
	}
}
