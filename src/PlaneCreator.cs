/*
 * Builds plane GameObjects from JSON part descriptions. A plane requested by id is instantiated at
 * once from planePrefab and queued. Update finishes it only after PlaneLoader holds config text
 * for that id. A plane given a PlaneConfig is finished immediately. Finishing parses the config's
 * "plane" node and recursively creates fuselage, powerplant, wing and landing gear parts under
 * their parent parts. It then copies flight limits onto the PlaneController and adds attachments,
 * and queued requests are handled one at a time in order.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

public class PlaneCreator : Singleton<PlaneCreator> {
	
	public GameObject planePrefab;
	public GameObject wingNoAileronPrefab;
	public GameObject wingAileronPrefab;
	public GameObject fuselagePrefab;
	public GameObject fuselagePlanePrefab;
	public GameObject powerplantPrefab;
	public GameObject landingGearPrefab;
	public GameObject trailPrefab;
	
	/// <summary>
	/// Template part nodes keyed by template name, read by CreateTrails when a node carries a
	/// "template" key.
	/// </summary>
	Dictionary <string, JSONNode> partsDict = new Dictionary<string, JSONNode>();
	
	
	/// <summary>
	/// Pairs a requested plane id with the already-instantiated shell object that its parts will be
	/// built into.
	/// </summary>
	public class PlaneCreatorConfig
	{
		public string id;
		public GameObject planeObj;
	}
	
	/// <summary>
	/// The request currently waiting on PlaneLoader; null when idle, which is what lets Update take
	/// the next one from createQueue.
	/// </summary>
	PlaneCreatorConfig currentConfig;
	public Queue<PlaneCreatorConfig> createQueue = new Queue<PlaneCreatorConfig>();
	
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
		// Finish the pending plane only once the loader has non-empty config text for it; until
		// then this check repeats every frame.
		if (currentConfig != null)
		{
			string plane = currentConfig.id;
			PlaneConfig config = PlaneLoader.Instance.GetConfig(plane);
			if (config != null && config.config != string.Empty)
			{
				PlaneController controller = currentConfig.planeObj.GetComponent<PlaneController>();
				controller.config = config;
				CreateConfig(currentConfig);
				currentConfig = null;
			}
		}
			
		// Runs in the same frame a plane finishes, so the next request starts loading without a
		// gap. LoadPlanes ignores ids already queued or already loaded, so a plane whose config is
		// already held is finished on the next frame.
		if (currentConfig == null && createQueue.Count > 0)
		{
			currentConfig = createQueue.Dequeue();
			PlaneLoader.Instance.LoadPlanes(currentConfig.id);
		}
	}
	
	// utility function to copy a template into a parts JSON node
	void CopyTemplate(ref JSONNode node, JSONNode template)
	{
		int count = template.Count;
		for (int i = 0; i < count; i++)
		{
			string name = template.AsObject.Key(i);
			// Only keys missing from node are filled, so the node's own values override the
			// template's.
			if (node[name] == null)
			{
				node[name] = template[name];
			}
		}
	}
	
	/// <summary>
	/// Returns the shell at once; its parts appear a frame or more later, after Update builds them.
	/// </summary>
	public GameObject CreatePlane(string id, Vector3 position, Vector3 rotation)
	{
		Debug.Log("PlaneCreator: CreatePlane '" + id + "'");
		GameObject o = Instantiate(planePrefab, position, Quaternion.Euler(rotation)) as GameObject;
		o.name = id;
		
		PlaneCreatorConfig config = new PlaneCreatorConfig();
		config.id = id;
		config.planeObj = o;
		createQueue.Enqueue(config);
		
		PlaneController controller = o.GetComponent<PlaneController>();
		controller.OnEdit(false);
		
		return o;
	}
	
	/// <summary>
	/// Builds synchronously from a config already in hand, so no id is set and nothing is queued.
	/// </summary>
	public GameObject CreatePlane(PlaneConfig config, Vector3 position, Vector3 rotation)
	{
		GameObject o = Instantiate(planePrefab, position, Quaternion.Euler(rotation)) as GameObject;
		o.name = config.name;
		
		PlaneCreatorConfig creatorConfig = new PlaneCreatorConfig();
		creatorConfig.planeObj = o;
		
		PlaneController controller = o.GetComponent<PlaneController>();
		controller.OnEdit(false);
		controller.config = config;
		
		CreateConfig(creatorConfig);
		
		return o;
	}
	
	void CreateConfig(PlaneCreatorConfig config)
	{
		GameObject planeObj = config.planeObj;
		PlaneController controller = planeObj.GetComponent<PlaneController>();
		
		// The stored config text must parse to an object with a "plane" node holding both the part
		// tree and the flight values.
		JSONNode root = JSON.Parse(controller.config.config)["plane"];
		
		// Every part is registered with the controller through CreateCommon before SetupComponents
		// is called.
		CreateChildren(planeObj, planeObj, root);
		controller.SetupComponents();
		
		controller.name = root["name"];
		
		controller.throttleSpeed = root["throttleSpeed"].AsFloat;
		controller.yawSpeed = root["yawSpeed"].AsFloat;
		controller.rollSpeed = root["rollSpeed"].AsFloat;
		controller.pitchSpeed = root["pitchSpeed"].AsFloat;
		controller.maxYaw = root["maxYaw"].AsFloat;
		controller.maxPitch = root["maxPitch"].AsFloat;
		controller.maxRoll = root["maxRoll"].AsFloat;
		controller.currentPitch = -10f; // start off at a downward pitch so plane flies forward and builds up speed
		
		// attachments
		if (root["attachments"] != null)
		{
			GameObject[] objs = new GameObject[root["attachments"].Count];
			for (int i = 0; i < objs.Length; i++)
			{
				Attachment attach = new Attachment();
				// Quotes are stripped from the serialized value, and entries whose config is the
				// literal "new attachment" are skipped entirely.
				attach.planeConfig = root["attachments"][i]["config"].ToString().Replace("\"", string.Empty);
				if (attach.planeConfig != "new attachment")
				{
					attach.position = new Vector3(root["attachments"][i]["localPos"][0].AsFloat,
														root["attachments"][i]["localPos"][1].AsFloat,root["attachments"][i]["localPos"][2].AsFloat);
					attach.rotation = Quaternion.Euler(new Vector3(root["attachments"][i]["localRot"][0].AsFloat,
														root["attachments"][i]["localRot"][1].AsFloat,root["attachments"][i]["localRot"][2].AsFloat));
					
					if (root["attachments"][i]["ftor"] != null && root["attachments"][i]["ftor"].Value != string.Empty)
					{
						// Only the exact string "true" enables this; any other non-empty value
						// gives false.
						attach.fullThrottleOnRelease = root["attachments"][i]["ftor"].Value == "true" ? true : false;
					}
					else
					{
						attach.fullThrottleOnRelease = false; // default value to false for backwards compatibility
					}
					
					if (root["attachments"][i]["sol"] != null && root["attachments"][i]["sol"].Value != string.Empty)
					{
						attach.spawnOnLoad = root["attachments"][i]["sol"].Value == "true" ? true : false;
					}
					else
					{
						attach.spawnOnLoad = true; // default value to true for backwards compatibility
					}
					
					// Every attachment is registered, but only spawn-on-load ones are spawned now.
					controller.AddAttachment(attach);
					
					if (attach.spawnOnLoad)
					{
						controller.SpawnAttachment(attach);
					}
				}
			}
		}
		
		// Called only after parts, flight values and attachments are all in place.
		controller.OnCreationComplete();
	}
	
	/// <summary>
	/// Shared setup for every part: instantiate at the origin, parent it, then apply localPos and
	/// localRot from three-element arrays, so values are relative to the parent part. The component
	/// is registered with the plane's controller and given its centre of gravity, breakability and
	/// mass from the node.
	/// </summary>
	GameObject CreateCommon(GameObject plane, GameObject parent, JSONNode node, GameObject prefab)
	{
		GameObject o = Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
		o.transform.parent = parent.transform;
		o.transform.localPosition = new Vector3(node["localPos"][0].AsFloat, node["localPos"][1].AsFloat, node["localPos"][2].AsFloat);
		o.transform.localRotation = Quaternion.Euler(new Vector3(node["localRot"][0].AsFloat, node["localRot"][1].AsFloat, node["localRot"][2].AsFloat));

		PlaneComponent pc = o.GetComponent<PlaneComponent>();
		
		PlaneController controller = plane.GetComponent<PlaneController>();
		controller.AddComponent(pc);
		
		pc.centerOfGravity.localPosition = new Vector3(node["cog"][0].AsFloat, node["cog"][1].AsFloat, node["cog"][2].AsFloat);
		pc.isBreakable = node["breakable"].AsBool;
		pc.mass = node["mass"].AsFloat;
		
		pc.OnEdit(false);
		
		return o;
	}
	
	void CreateChildren(GameObject plane, GameObject parent, JSONNode node)
	{
		int count = node.Count;
		for (int i = 0; i < count; i++)
		{		
			// Keys are matched by substring in this order, and the type word plus one space is
			// stripped to form the object name, e.g. "wing left" gives a wing named "left". Keys
			// matching none of the four, such as "name" or "localPos", are ignored, which lets
			// part nodes mix plain values with child parts.
			if (node.AsObject.Key(i).Contains("fuselage"))
			{
				CreateFuselage(plane, parent, node[i], node.AsObject.Key(i).Replace("fuselage ", string.Empty));
			}
			else if (node.AsObject.Key(i).Contains("powerplant"))
			{
				CreatePowerplants(plane, parent, node[i], node.AsObject.Key(i).Replace("powerplant ", string.Empty));
			}
			else if (node.AsObject.Key(i).Contains("wing"))
			{
				CreateWings(plane, parent, node[i], node.AsObject.Key(i).Replace("wing ", string.Empty));
			}
			else if (node.AsObject.Key(i).Contains("landingGear"))
			{
				CreateLandingGear(plane, parent, node[i], node.AsObject.Key(i).Replace("landingGear ", string.Empty));
			}
		}
	}
	
	void CreateFuselage(GameObject plane, GameObject parent, JSONNode node, string name)
	{
		GameObject o = null;
		
		if (node["type"].ToString().Replace("\"",string.Empty) == "box")
		{
		}
		else if (node["type"].ToString().Replace("\"",string.Empty) == "cylinder")
		{
			// A "cylinder" type builds a cylindrical fuselage sized by radius and length before
			// its mesh is rebuilt.
			o = CreateCommon(plane, parent, node, fuselagePrefab);
			
			Fuselage f = o.GetComponent<Fuselage>();
			f.type = Fuselage.FuselageType.Cylinder;
			f.radius = node["radius"].AsFloat;
			f.length = node["length"].AsFloat;
			f.RebuildMesh();
			f.isBreakable = node["breakable"].AsBool;
		}
		
		if (o == null)
		{
			return;
		}
		
		o.name = name;
		
		// Children are built under this part, so their local positions are relative to it.
		CreateChildren(plane, o, node);
	}
	
	void CreatePowerplants(GameObject plane, GameObject parent, JSONNode node, string name)
	{
		GameObject o = null;
		
		o = CreateCommon(plane, parent, node, powerplantPrefab);
		o.name = name;
		
		Powerplant f = o.GetComponent<Powerplant>();
		f.radius = node["radius"].AsFloat;
		f.length = node["length"].AsFloat;
		f.thrust = node["thrust"].AsInt;
		// A missing reverseThrust key falls back to the forward thrust value.
		f.reverseThrust = node["reverseThrust"] != null ? node["reverseThrust"].AsInt : f.thrust;
		f.propSize = node["propSize"].AsFloat;
		f.RebuildMesh();
		
		CreateChildren(plane, o, node);
	}
	
	void CreateWings(GameObject plane, GameObject parent, JSONNode node, string name)
	{
		GameObject o = null;

		// Every wing uses the aileron prefab; aileronSize sets the aileron depth.
		o = CreateCommon(plane, parent, node, wingAileronPrefab);
				
		o.name = name;
		
		Wing f = o.GetComponent<Wing>();
		// The stored integer is cast directly to the WingType enum.
		f.wingType = (Wing.WingType) node["type"].AsInt;
		f.width = node["width"].AsFloat;
		f.height = node["height"].AsFloat;
		f.depth = node["depth"].AsFloat;
		f.aileron.depth = node["aileronSize"].AsFloat;
		f.RebuildMesh();
		
		CreateChildren(plane, o, node);
	}
	
	void CreateLandingGear(GameObject plane, GameObject parent, JSONNode node, string name)
	{
		GameObject o = null;
		
		o = CreateCommon(plane, parent, node, landingGearPrefab);
		o.name = name;
		
		LandingGear f = o.GetComponent<LandingGear>();
		f.height = node["height"].AsFloat;
		
		Destroy(f.rigidbody);
		f.RebuildMesh();
		
		CreateChildren(plane, o, node);
	}
	
	void CreateTrails(GameObject plane, GameObject parent, JSONNode root)
	{
		int count = root.Count;
		for (int i = 0; i < count; i++)
		{
			JSONNode node = root[i];
			
			// if node is a template, copy partData
			if (root[i]["template"] != null)
			{
				// The template name has quotes stripped and must exist in partsDict, or the
				// Dictionary indexer throws KeyNotFoundException.
				JSONNode template = partsDict[root[i]["template"].Value.Replace("\"",string.Empty)];
				CopyTemplate(ref node, template);
			}
			
			// One trail object per child node, placed by localPos and localRot relative to parent.
			GameObject o = Instantiate(trailPrefab) as GameObject;
			o.transform.parent = parent.transform;
			o.transform.localPosition = new Vector3(node["localPos"][0].AsFloat, node["localPos"][1].AsFloat, node["localPos"][2].AsFloat);
			o.transform.localRotation = Quaternion.Euler(new Vector3(node["localRot"][0].AsFloat, node["localRot"][1].AsFloat, node["localRot"][2].AsFloat));
		}
	}
}
