using UnityEngine;

public class ControlsMenu : MonoBehaviour
{
	public GameObject controlsObj;

	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
		// The controls overlay shows only while H is held.
		if(Input.GetKey(KeyCode.H))
		{
			controlsObj.SetActive(true);
		}
		else
		{
			controlsObj.SetActive(false);
		}
	}
}
