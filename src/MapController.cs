/*
 * On the first frames of a level, restores the last saved plane at the position and rotation that
 * the menu stored, or returns to the menu if no config was saved.
 */
using UnityEngine;
using System.Globalization;

public class MapController : MonoBehaviour
{
	bool isLoaded;

	void Start()
	{
	}

	void Update()
	{
		if(!isLoaded)
		{
			// isLoaded is set only after a spawn, and an empty key sends the player back to
			// "Menu".
			if(PlayerPrefs.GetString("lastConfig.config") != string.Empty)
			{
				PlaneConfig restoreConfig = PlaneConfig.Last();
				string[] position = PlayerPrefs.GetString("lastConfig.position").Split(new char[]{','});
				string[] rotation = PlayerPrefs.GetString("lastConfig.rotation").Split(new char[]{','});
				Vector3 pos = new Vector3(float.Parse(position[0], CultureInfo.InvariantCulture), float.Parse(position[1], CultureInfo.InvariantCulture), float.Parse(position[2], CultureInfo.InvariantCulture));
				Vector3 rot = new Vector3(float.Parse(rotation[0], CultureInfo.InvariantCulture), float.Parse(rotation[1], CultureInfo.InvariantCulture), float.Parse(rotation[2], CultureInfo.InvariantCulture));

				Singleton<AirTrafficController>.Instance.Create(restoreConfig, pos, rot);

				isLoaded = true;
			}
			else
			{
				Application.LoadLevel("Menu");
			}
		}
	}
}
