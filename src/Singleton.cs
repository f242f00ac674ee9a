using UnityEngine;

/// <summary>
/// One live instance of T: the one stored while it is alive, else the active T of the scene, else
/// null.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	protected static T instance;

	public static T Instance
	{
		get
		{
			if (instance == null)
			{
				instance = (T)FindObjectOfType(typeof(T));
			}
			return instance;
		}
	}
}
