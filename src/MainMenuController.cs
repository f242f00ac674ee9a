/*
 * Runs the main menu. Once PlaneLoader is ready, each frame lists the planes whose published flag
 * matches the toggle, and respawns a preview plane when the list selection changes. Button
 * handlers save a config, log the action through Logger and load another scene.
 */
using UnityEngine;
using System.Globalization;
using System.Collections.Generic;

public class MainMenuController : MonoBehaviour
{
	public Transform spawnPoint;
	public ScrollList planeList;
	private AsyncOperation loaderAsyncOp;
	public bool ready;
	public PlaneConfig selectedConfig;
	public PlaneController currentController;
	public UIToggle publishedToggle;

	public GameObject editButton, cloneButton, detailsObj;
	public UILabel authorLabel, notesLabel;

	void Start()
	{
		ready = true;
		// An empty id asks the service for the list of planes.
		Singleton<PlaneLoader>.Instance.LoadPlanes(string.Empty);
	}

	void Update()
	{
		// The list is rebuilt on every ready frame, so toggling published just needs to clear the
		// current state.
		if(Singleton<PlaneLoader>.Instance.isReady)
		{
			//ui
			string[] planeFiles = new string[Singleton<PlaneLoader>.Instance.configDict.Count];

			int i = 0;
			foreach(KeyValuePair<string, PlaneConfig> entry in Singleton<PlaneLoader>.Instance.configDict)
			{
				if(publishedToggle.value == entry.Value.isPublished)
				{
					planeFiles[i] = string.Format("{0} ({1})", entry.Value.name, entry.Value.url);
					i++;
				}
			}

			if(i > 0)
			{
				planeList.SetTexts(planeFiles);

				string selectedPlane = planeList.GetSelection();
				// Takes the five characters inside the trailing parentheses: "Glider (12345)" has
				// length 14, so Substring(8, 5) gives "12345"; ids of other lengths do not fit.
				selectedPlane = selectedPlane.Substring(selectedPlane.Length - 6, 5);
				PlaneConfig newSelection = Singleton<PlaneLoader>.Instance.GetConfig(selectedPlane);

				// The preview plane is only rebuilt on a change, and its input is off so it sits
				// still.
				if(newSelection != selectedConfig)
				{
					Singleton<AirTrafficController>.Instance.ClearExisting();
					selectedConfig = newSelection;
					Singleton<AirTrafficController>.Instance.Create(selectedConfig, spawnPoint.position, spawnPoint.eulerAngles);

					if(Singleton<AirTrafficController>.Instance.currentController != null)
					{
						currentController = Singleton<AirTrafficController>.Instance.currentController;
						currentController.ToggleInput(false);
						currentController.ToggleDebug();
					}
				}

				// Published planes can only be cloned; unpublished ones can be edited.
				cloneButton.SetActive(newSelection.isPublished);
				editButton.SetActive(!newSelection.isPublished);
			}
			else
			{

			}
		}

		UpdateInput();

		//details
		if(selectedConfig != null)
		{
			authorLabel.text = selectedConfig.author;
			notesLabel.text = selectedConfig.notes;
		}
		else
		{
			authorLabel.text = string.Empty;
			notesLabel.text = string.Empty;
		}
	}

	void UpdateInput()
	{
		if(Input.GetMouseButtonUp(0))
		{
			var mray = Camera.main.ScreenPointToRay(Input.mousePosition);
			RaycastHit hit;
			if(Physics.SphereCast(mray, 0.1f, out hit, Mathf.Infinity, 1<<LayerMask.NameToLayer("Plane")))
			{
				Debug.Log(hit.collider.name);
				ComponentMesh mesh = hit.collider.gameObject.GetComponent<ComponentMesh>();
				mesh.component.StartBreak();
			}
		}
	}

	public void OnStartClicked()
	{
		Start("Lift 2 free");
	}
	public void OnStart2Clicked()
	{
		Start("Lift 2");
	}
	/// <summary>
	/// Spawn pose comes from the "passage" point whatever level is chosen.
	/// </summary>
	private void Start(string level)
	{	
		selectedConfig.Save();

		SpawnPoint sp = Singleton<PlaneLoader>.Instance.GetSpawnPoint("passage");
		// Written as "x,y,z" in the invariant culture and parsed back by MapController and the F1
		// restore. The spawn is always "passage".
		PlayerPrefs.SetString("lastConfig.position", string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", sp.position.x, sp.position.y, sp.position.z));
		PlayerPrefs.SetString("lastConfig.rotation", string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", sp.euler.x, sp.euler.y, sp.euler.z));
	

		Logger.LogPlay(selectedConfig.url);
		Application.LoadLevel(level);
	}
	public void OnCreateClicked()
	{
		new PlaneConfig(){url = "12345"}.Save();
		Logger.LogPlay("___CREATE NEW___");
		Application.LoadLevel("Build");
	}

	public void OnEditClicked()
	{
		selectedConfig.Save();
		Logger.LogPlay(string.Format("___EDIT {0}___", selectedConfig.url));
		Application.LoadLevel("Build");
	}

	public void OnCloneClicked()
	{
		Logger.LogPlay(string.Format("___CLONE {0}___", selectedConfig.url));

		// The clone copies config and name under the fixed url, and author and notes are not
		// carried over.
		new PlaneConfig(){config = selectedConfig.config, name = selectedConfig.name, url="12345"}.Save();
		Application.LoadLevel("Build");
	}

	public void OnPublishedToggleChanged()
	{
		// With selectedConfig null, the next Update sees a new selection and spawns its plane.
		Singleton<AirTrafficController>.Instance.ClearExisting();
		
		planeList.Clear();
		selectedConfig = null;
		authorLabel.text = string.Empty;
		notesLabel.text = string.Empty;
	}
}
