// Stand-in for the NGUI plug-in: the widgets the game reads and writes, with nothing drawn.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public Color color = Color.white;
}

public class UILabel : UIWidget
{
	public string text;
}

public class UISprite : UIWidget
{
}

public class UIInput : MonoBehaviour
{
	public string value;
}

public class UIToggle : MonoBehaviour
{
	public bool value;
}

public class UISlider : MonoBehaviour
{
	public float value;
}

public class UIPanel : MonoBehaviour
{
	/// <summary>
	/// Nothing to redraw here.
	/// </summary>
	public void Refresh()
	{
	}
}

public class UIPopupList : MonoBehaviour
{
}

public static class NGUITools
{
	/// <summary>
	/// A copy of the prefab under the parent, its local pose reset, on the parent's layer.
	/// </summary>
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = Object.Instantiate(prefab) as GameObject;
		go.transform.parent = parent.transform;
		go.transform.localPosition = Vector3.zero;
		go.transform.localRotation = Quaternion.identity;
		go.transform.localScale = Vector3.one;
		go.layer = parent.layer;
		return go;
	}
}
