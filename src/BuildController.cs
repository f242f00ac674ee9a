/*
 * Runs the plane editor scene. Start loads the last saved plane, or a fresh prefab, at the origin
 * and gives it to the camera. Clicks are turned into selections through a sphere cast. The three
 * selection fields are switched by Select, SelectAttachment and SelectPlane, each of which also
 * updates editMenu. BuildConfig serializes the plane to JSON. Test, PublishComplete and Quit
 * re-enable plane-to-plane collisions before loading another scene.
 */
using UnityEngine;
using System.Globalization;
using System.IO;
using System;
using System.Linq;
using SimpleJSON;
public class BuildController : Singleton<BuildController>
{
	public BuildCamera buildCamera;

	public PlaneComponent selectedComponent;
	public PlaneController selectedPlane;
	public Attachment selectedAttachment;
	public Material unselectedMat;
	public Material selectedMat;
	public PlaneController planeController;

	public GameObject planePrefab;

	public UIEditMenu editMenu;
	public UIFileMenu fileMenu;

    // Use this for initialization
	private void Start()
	{
		// Objects on the Plane layer do not collide with each other while editing; every
		// scene-leaving method turns this back on.
		Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Plane"), LayerMask.NameToLayer("Plane"), true);
		GameObject plane = null;
		// A non-empty stored config means a previous plane exists and is rebuilt; otherwise the
		// blank prefab is used.
		if (PlayerPrefs.GetString("lastConfig.config") != string.Empty)
		{
			PlaneConfig config = PlaneConfig.Last();
			plane = PlaneCreator.Instance.CreatePlane(config, Vector3.zero, Vector3.zero);
		}
		else
		{
			plane = Instantiate(planePrefab, Vector3.zero, Quaternion.identity) as GameObject;
			plane.name = "New Plane";
			plane.GetComponent<PlaneController>().config.name = plane.name;
		}

		if (plane != null)
		{
			planeController = plane.GetComponent<PlaneController>();
			// The plane is put into edit mode and reset to the origin, so the camera orbit and the
			// saved local positions share one frame.
			planeController.OnEdit(true);
			planeController.transform.position = Vector3.zero;
			planeController.transform.rotation = Quaternion.identity;
			buildCamera.lookAt = planeController.transform;
			planeController.SpawnAllAttachments();
		}

		// The editor always opens with the whole plane selected.
		SelectPlane();
	}
	
	// Update is called once per frame
	private void Update ()
	{
		UpdateInput();
	}

	#region Input
	private void UpdateInput()
	{
		if (Input.GetMouseButtonUp(0))
		{
			var cameraRay = Camera.main.ScreenPointToRay(Input.mousePosition);
			RaycastHit hit;
			// The 0.1 radius forgives near-misses on thin parts, and the mask limits hits to the
			// Plane layer. The hit collider is expected to carry a ComponentMesh.
			if(Physics.SphereCast(cameraRay, 0.1f, out hit, Mathf.Infinity, 1 << LayerMask.NameToLayer("Plane")))
			{
				ComponentMesh cm = hit.collider.GetComponent<ComponentMesh>();
				PlaneComponent component = cm.component;
				Select(component);
			}
		}
		if (Input.GetKeyDown(KeyCode.Escape) && selectedComponent != null)
		{
			Unselect(selectedComponent);
		}

		if (Input.GetKeyDown(KeyCode.F9))
		{
			Test();
		}
	}
	#endregion
	#region Load/Save
	public void Save(string filename, string config)
	{
		// The path is relative to the working directory; an existing file with the same name is
		// overwritten.
		string path = string.Format("data/planes/{0}.txt", filename);
		File.WriteAllText(path, config);
	}

	public string BuildConfig()
	{
        JSONClass rootJson = new JSONClass();
        JSONClass json = new JSONClass();
		
		json.Add("name", planeController.name);

		// Position and rotation are fixed values, not the plane's transform; they define where the
		// plane is placed when the config is loaded.
		json.Add("position", SimpleJSON.JSON.ToArray(new Vector3(-340,5,-235)));
		json.Add("rotation", SimpleJSON.JSON.ToArray(new Vector3(0,45,0)));

		json.Add("throttleSpeed", new JSONData(planeController.throttleSpeed));

		// flight properties
		json.Add("yawSpeed", new JSONData(planeController.yawSpeed));
		json.Add("pitchSpeed", new JSONData(planeController.pitchSpeed));
		json.Add("rollSpeed", new JSONData(planeController.rollSpeed));
		json.Add("maxYaw", new JSONData(planeController.maxYaw));
		json.Add("maxPitch", new JSONData(planeController.maxPitch));
		json.Add("maxRoll", new JSONData(planeController.maxRoll));
		
		// Each direct child holding a PlaneComponent writes its own entries into the same JSON
		// object.
		Save(planeController.transform, ref json);

		JSONClass attachmentsJson = new JSONClass();
		
		int k = 0;
		for(int i=0;i<planeController.attachments.Count;i++) {

			Attachment a = planeController.attachments[i];
			// Placeholder attachments created by AddAttachment are skipped. Because k counts only
			// written entries, the keys stay contiguous: for [A, placeholder, B] the output is
			// attachment0=A and attachment1=B.
			if(a.planeConfig != "new attachment") {

				JSONClass attachment = new JSONClass();

				// config
				attachment.Add("config", a.planeConfig);

				// local position
				attachment.Add("localPos", SimpleJSON.JSON.ToArray(a.position));

				// local rotation
				attachment.Add("localRot", SimpleJSON.JSON.ToArray(a.rotation.eulerAngles));

				// attachment data
				attachment.Add("ftor", new JSONData(a.fullThrottleOnRelease));
				attachment.Add("sol", new JSONData(a.spawnOnLoad));
			
				// add attachment entry
				attachmentsJson.Add(string.Format("attachment{0}",k), attachment);
				
				k++;
			}
		}
		
		json.Add("attachments",attachmentsJson);
		
		// The result has the shape {"plane": {...}}.
		rootJson.Add("plane", json);
		
		return rootJson.ToString();
	}
	#endregion
	#region Selection
	public void Select (PlaneComponent component)
	{
		if (selectedComponent != null)
		{
			Unselect(selectedComponent);
		}

		// A part that belongs to a plane attached to another plane selects that attachment entry
		// instead. If no entry is found, nothing ends up selected, since the previous selection
		// was already cleared.
		if(component.controller.attachedTo != null) {
			Attachment a = component.controller.attachedTo.GetAttachment(component.controller);
			if(a != null) {
				SelectAttachment(a);
			}
		}
		else {
			component.physicalObj.renderer.material = selectedMat;
			component.centerOfGravity.gameObject.SetActive(true);
			selectedComponent = component;
			selectedAttachment = null;
			selectedPlane = null;
			editMenu.OnComponentSelected(component);
		}
	}

	public void Unselect (PlaneComponent component)
	{
		// A null argument falls back to the current selection, and the attachment, plane and menu
		// are cleared even when nothing was selected.
		if (component == null)
		{
			component = selectedComponent;
		}

		if (component != null)
		{
			component.physicalObj.renderer.material = unselectedMat;

			component.centerOfGravity.gameObject.SetActive(false);
			selectedComponent = null;
		}

		selectedAttachment = null;
		selectedPlane = null;
		editMenu.OnComponentSelected(null);
	}

	public void SelectPlane() {
		// Unselect first tells the menu there is no component; the plane notification then follows
		// it.
		Unselect(selectedComponent);
		selectedAttachment = null;
		selectedPlane = planeController;
		editMenu.OnPlaneSelected(planeController);
	}
	#endregion
	#region CRUD
	public void AddComponent(GameObject prefab) {
		GameObject component = Instantiate(prefab) as GameObject;
		// New parts nest under the selected part, or under the plane root when none is selected.
		GameObject parent = selectedComponent==null ? planeController.gameObject : selectedComponent.gameObject;
		component.transform.parent = parent.transform;
		component.transform.localPosition = Vector3.zero;
		component.transform.localRotation = Quaternion.identity;
		PlaneComponent planeComponent = component.GetComponent<PlaneComponent>();
		// Random.Range with integers excludes the maximum, so the suffix is 0 to 999; names can
		// repeat.
		component.name = planeComponent.GetType().ToString() + UnityEngine.Random.Range(0,1000).ToString();

		planeComponent.RebuildMesh();
		planeController.AddComponent(planeComponent);
		planeComponent.OnEdit(true);
		Select(planeComponent);
	}
	
	public void Save(Transform parent, ref JSONClass json) {
		int count = parent.childCount;
		for(int i=0;i<count;i++) {
			Transform t = parent.GetChild(i);
			PlaneComponent pc = t.GetComponent<PlaneComponent>();
			if(pc != null) {
				pc.ToJSON (ref json);
			}
		}
	}

	public void OnDeleteClicked()
	{
		if (selectedComponent != null)
		{
			// The result includes the selected component itself and all its descendants, so each
			// one is unregistered before the object is destroyed.
			PlaneComponent[] toDelete = selectedComponent.GetComponentsInChildren<PlaneComponent>();
			
			foreach (PlaneComponent c in toDelete)
			{
				planeController.RemoveComponent(c);
			}

			Destroy(selectedComponent.gameObject);

			// Unity defers Destroy to the end of the frame, so the component is still usable here.
			// Every branch ends with the plane selected.
			Unselect(selectedComponent);
		}
		else if(selectedAttachment != null) {
			planeController.DestroyAttachment(selectedAttachment);
			SelectPlane();
		}

		SelectPlane();
	}

	public void OnCloneClicked()
	{
		if (selectedComponent != null)
		{
			GameObject component = Instantiate(selectedComponent.gameObject, selectedComponent.transform.position, selectedComponent.transform.rotation) as GameObject;
			component.transform.parent = selectedComponent.transform.parent;
			component.transform.localPosition = selectedComponent.transform.localPosition;
			component.transform.localRotation = selectedComponent.transform.localRotation;
			// The copy is not the selection, so it loses the selected look.
			PlaneComponent copy = component.GetComponent<PlaneComponent>();
			copy.physicalObj.renderer.material = unselectedMat;
			copy.centerOfGravity.gameObject.SetActive(false);

			// Instantiate copies the whole subtree, so every component in the copy, including its
			// root, is registered and put into edit mode. The selection stays on the original.
			PlaneComponent[] toClone = component.GetComponentsInChildren<PlaneComponent>();
			foreach(PlaneComponent c in toClone) {
				planeController.AddComponent(c);
				c.OnEdit(true);
			}

		}
	}

	#endregion

	#region Attachments
	public void SelectAttachment(Attachment attachment) {

		Unselect(selectedComponent);
		selectedPlane = null;
		selectedAttachment = attachment;
		editMenu.OnAttachmentSelected(attachment);
	}

	public void AddAttachment() {
		// At most 10 attachments; the new one stays out of BuildConfig until its planeConfig is
		// changed from the placeholder.
		if(planeController.attachments.Count < 10) {
			Attachment a = new Attachment();
			a.planeConfig = "new attachment";
			planeController.AddAttachment(a);
			SelectAttachment(a);
		}
	}
	#endregion
	#region Editor Menu
	public void Test()
	{
		Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Plane"), LayerMask.NameToLayer("Plane"), false);

		string config = BuildConfig();
		planeController.config.config = config;
		planeController.config.Save();

		if (planeController.config.url != string.Empty)
		{
			// Only configs with a url are handed to PlaneLoader.
			PlaneLoader.Instance.SetConfig(planeController.config.url, planeController.config);
		}
		

		Logger.LogPlay("___BUILD TEST___");

		SpawnPoint spawnPoint = PlaneLoader.Instance.GetSpawnPoint("passage");
		// The invariant culture forces '.' as the decimal separator, so a spawn point such as
		// (1.5, 2, 3) is always stored as "1.5,2,3", whatever the locale.
		PlayerPrefs.SetString("lastConfig.position", string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}",spawnPoint.position.x,spawnPoint.position.y,spawnPoint.position.z));
		PlayerPrefs.SetString("lastConfig.rotation", string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}",spawnPoint.euler.x,spawnPoint.euler.y,spawnPoint.euler.z));
		Application.LoadLevel("Lift 2");
	}

	public void PublishComplete()
	{
		// Set Config
		Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Plane"), LayerMask.NameToLayer("Plane"), false);

		string config = BuildConfig();
		planeController.config.config = config;
		planeController.config.Save();

		if (planeController.config.url != string.Empty)
		{
			PlaneLoader.Instance.SetConfig(planeController.config.url, planeController.config);
		}

		Application.LoadLevel("Menu");
	}

	public void Quit()
	{
		Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Plane"), LayerMask.NameToLayer("Plane"), false);
		// A freshly constructed config is saved here, not the edited plane's.
		PlaneConfig pc = new PlaneConfig();
		pc.Save();

		Logger.LogPlay("___BUILD QUIT___");
		Application.LoadLevel("Menu");
	}

	public void SaveChange()
	{

	}

	public void Undo()
	{

	}

	public void Redo()
	{

	}
#endregion
}
