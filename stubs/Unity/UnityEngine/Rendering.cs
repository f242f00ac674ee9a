// Stand-in for Unity's engine (UnityEngine): renderers, materials, text assets and cameras.
// Nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		bool isEnabled = true;
		public Material material;

		public bool enabled
		{
			get { return isEnabled; }
			set { isEnabled = value; }
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class Material : Object
	{
		public Material(string name)
		{
			this.name = name;
		}
	}

	/// <summary>
	/// Keeps its points so they can be read back; two at first, as in Unity.
	/// </summary>
	public class LineRenderer : Renderer
	{
		Vector3[] positions = new Vector3[2];

		public void SetVertexCount(int count)
		{
			Array.Resize(ref positions, Math.Max(count, 0));
		}

		public void SetPosition(int index, Vector3 position)
		{
			if (index < 0 || index >= positions.Length)
				Debug.LogError("LineRenderer.SetPosition index out of bounds");
			else
				positions[index] = position;
		}

		public Vector3 GetPosition(int index)
		{
			return positions[index];
		}

		public int positionCount
		{
			get { return positions.Length; }
		}
	}

	public class TextAsset : Object
	{
		string content;

		public TextAsset(string text)
		{
			content = text;
		}

		public string text
		{
			get { return content; }
		}
	}

	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;

		/// <summary>
		/// The first enabled camera of an active scene object.
		/// </summary>
		public static Camera main
		{
			get
			{
				foreach (GameObject go in Engine.SceneObjects())
				{
					Camera camera = go.GetComponent<Camera>();
					if (camera != null && camera.enabled && go.activeInHierarchy)
						return camera;
				}
				return null;
			}
		}

		/// <summary>
		/// The perspective ray from the camera through a screen point (pixels, origin bottom left).
		/// </summary>
		public Ray ScreenPointToRay(Vector3 position)
		{
			float tan = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			float aspect = (float)Screen.width / Screen.height;
			Vector3 local = new Vector3((2f * position.x / Screen.width - 1f) * tan * aspect, (2f * position.y / Screen.height - 1f) * tan, 1f);
			return new Ray(transform.position, transform.rotation * local);
		}
	}
}
