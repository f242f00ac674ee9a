/*
 * Builds the game's world in code. Start resets the engine, defines the Plane and Ground layers,
 * makes the prefabs and registers four scene builders that the engine runs when a scene loads.
 * Each builder calls Common for the plane loader, plane creator and environment, then adds its own
 * cameras, controllers and UI. Widgets fills a script's empty UI fields with child objects. The
 * prefabs live in static fields that the builders and Prefab read, so MakePrefabs has to run
 * before any scene loads. Frames advances the engine, holding each frame while web replies are
 * pending.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine;
using PrimitivesPro.GameObjects;

/// <summary>
/// The engine's part of loading: the project's layers, the prefabs the scripts ask for, and the
/// four scenes, built in code as the engine would load them.
/// </summary>
public static class Scenes
{
	/// <summary>
	/// Data files (spawn points, flight log) are read from a data folder beside the program.
	/// </summary>
	public static string DataPath = Path.Combine(AppContext.BaseDirectory, "data");

	public static GameObject linePrefab, bulletTrailPrefab, planePrefab, wingPrefab, fuselagePrefab, powerplantPrefab, landingGearPrefab;
	public static GameObject hierarchyLabelPrefab, attachmentLabelPrefab, partsLabelPrefab;
	/// <summary>
	/// The unselected material goes on every part mesh; both materials are handed to the build
	/// editor.
	/// </summary>
	static Material unselectedMat, selectedMat;

	/// <summary>
	/// These are the field types that Widgets fills. GameObject stands for a plain child object
	/// with no component.
	/// </summary>
	static readonly Type[] widgetTypes = { typeof(UILabel), typeof(UIInput), typeof(UIToggle), typeof(UISlider), typeof(UISprite), typeof(UIWidget), typeof(UIPanel), typeof(ScrollList), typeof(GameObject) };

	/// <summary>
	/// A fresh engine with the layers, prefabs and scenes, then the named scene loaded.
	/// </summary>
	public static void Start(string scene)
	{
		Engine.Reset();
		// The layers are defined before the prefabs, since Mesh and Lift look them up by name with
		// LayerMask.NameToLayer.
		Engine.DefineLayer("Plane", 8);
		Engine.DefineLayer("Ground", 9);
		MakePrefabs();
		// Scenes are registered as builders, so each load builds its objects anew. The two Lift
		// entries differ only in wind and level content.
		Engine.RegisterScene("Menu", Menu);
		Engine.RegisterScene("Build", Build);
		Engine.RegisterScene("Lift 2", () => Lift(true));
		Engine.RegisterScene("Lift 2 free", () => Lift(false));
		Engine.LoadScene(scene);
	}

	/// <summary>
	/// Runs frames. A web reply in flight is waited for (5 s at most) before the next frame, as if
	/// it arrived within one frame's time.
	/// </summary>
	public static void Frames(int count)
	{
		for (int i = 0; i < count; i++)
		{
			Stopwatch watch = Stopwatch.StartNew();
			// Polls every millisecond. After 5000 ms the frame runs anyway, with the reply still
			// out.
			while (WWW.AnyPending && watch.ElapsedMilliseconds < 5000)
				Thread.Sleep(1);
			Engine.Frame();
		}
	}

	public static GameObject Prefab(string name)
	{
		// Searches the ten prefabs by object name and returns the first match, or null when none
		// matches; Program.Send then sends the text itself.
		foreach (GameObject prefab in new[] { linePrefab, bulletTrailPrefab, planePrefab, wingPrefab, fuselagePrefab, powerplantPrefab, landingGearPrefab, hierarchyLabelPrefab, attachmentLabelPrefab, partsLabelPrefab })
		{
			if (prefab.name == name)
				return prefab;
		}
		return null;
	}

	#region Prefabs
	static void MakePrefabs()
	{
		unselectedMat = new Material("unselected");
		selectedMat = new Material("selected");
		linePrefab = Engine.Prefab(new GameObject("LineRenderer"));
		linePrefab.AddComponent<LineRenderer>();
		bulletTrailPrefab = Engine.Prefab(new GameObject("BulletTrail"));
		bulletTrailPrefab.AddComponent<LineRenderer>();

		planePrefab = Engine.Prefab(new GameObject("Plane"));
		planePrefab.AddComponent<Rigidbody>().useGravity = false;
		PlaneController plane = planePrefab.AddComponent<PlaneController>();
		// A new design carries the game's mark for a new plane, so the editor's test flight registers and flies it.
		plane.config.url = "12345";
		plane.centerOfGravity = Child("centerOfGravity", planePrefab.transform).transform;
		plane.velocityRendererPrefab = linePrefab;
		// The orbit camera circles the same marker that holds the plane's centre of gravity.
		planePrefab.AddComponent<OrbitCameraSubject>().orbitNode = plane.centerOfGravity;
		planePrefab.AddComponent<BoxCollider>();

		// Part supplies the mesh child, the hidden centre marker and the debug line prefabs; the
		// wing then adds its edges and aileron.
		Wing wing = Part<Wing>("Wing", 40f);
		wing.physicalObj.AddComponent<Box>();
		wing.physicalObj.AddComponent<BoxCollider>();
		wing.leadingEdge = Child("leadingEdge", wing.transform).transform;
		wing.aileron = Child("aileron", wing.transform).AddComponent<Aileron>();
		// The trailing edge rides on the aileron, so a deflected aileron turns the chord.
		wing.trailingEdge = Child("trailingEdge", wing.aileron.transform).transform;
		wing.aileron.depth = 0.4f;
		// The aileron gets its own mesh on layer Plane whose ComponentMesh points to the wing, so
		// a hit on the aileron finds the wing.
		wing.aileron.physicalObj = Mesh(wing.aileron.transform, wing);
		wing.aileron.physicalObj.AddComponent<Box>();
		wing.aileron.physicalObj.AddComponent<BoxCollider>();
		wing.width = 6f;
		wing.height = 0.2f;
		wing.depth = 1.5f;
		wing.liftRendererPrefab = linePrefab;
		wing.normalMaterial = unselectedMat;
		wing.stallMaterial = new Material("stall");
		// Lift about 0.3 with the chord along the airflow, peaking near 15 degrees, then falling.
		wing.liftCoefficientCurve = new AnimationCurve(new Keyframe(-1f, 0f), new Keyframe(-0.5f, -0.5f), new Keyframe(-0.17f, -0.9f), new Keyframe(0f, 0.3f), new Keyframe(0.17f, 1.4f), new Keyframe(0.5f, 0.6f), new Keyframe(1f, 0f));
		// Drag is symmetric: least at 0.01 with the chord along the airflow, 0.1 at ±0.17 and 1.2
		// at ±1.
		wing.dragCoefficientCurve = new AnimationCurve(new Keyframe(-1f, 1.2f), new Keyframe(-0.17f, 0.1f), new Keyframe(0f, 0.01f), new Keyframe(0.17f, 0.1f), new Keyframe(1f, 1.2f));
		wingPrefab = wing.gameObject;

		Fuselage fuselage = Part<Fuselage>("Fuselage", 100f);
		fuselage.physicalObj.AddComponent<Cylinder>();
		// Direction 2 lays the capsule along local z.
		fuselage.physicalObj.AddComponent<CapsuleCollider>().direction = 2;
		fuselage.radius = 0.5f;
		fuselage.length = 4f;
		fuselage.dragCoefficient = 0.5f;
		fuselage.dragFrontalArea = 0.8f;
		fuselagePrefab = fuselage.gameObject;

		Powerplant powerplant = Part<Powerplant>("Powerplant", 80f);
		powerplant.physicalObj.AddComponent<Cylinder>();
		powerplant.physicalObj.AddComponent<CapsuleCollider>().direction = 2;
		powerplant.prop = Child("prop", powerplant.transform);
		// Two blades 90 degrees apart in roll form a cross under prop, which Powerplant holds as
		// prop, prop1 and prop2.
		powerplant.prop1 = Blade("blade1", powerplant.prop.transform, 0f);
		powerplant.prop2 = Blade("blade2", powerplant.prop.transform, 90f);
		powerplant.thrustRendererPrefab = linePrefab;
		powerplant.radius = 0.3f;
		powerplant.length = 1f;
		powerplant.thrust = 3000f;
		powerplant.reverseThrust = 1000f;
		powerplant.propSize = 1f;
		powerplant.dragCoefficient = 0.5f;
		powerplant.dragFrontalArea = 0.3f;
		powerplantPrefab = powerplant.gameObject;

		LandingGear gear = Part<LandingGear>("LandingGear", 20f);
		gear.physicalObj.AddComponent<Cylinder>();
		gear.physicalObj.AddComponent<CapsuleCollider>();
		gear.supportRoot = Child("support", gear.transform);
		gear.wheel = Child("wheel", gear.transform).AddComponent<WheelCollider>();
		// The wheel and its mesh both sit 1 unit below the gear's origin, the same as the gear's
		// height of 1.
		gear.wheel.transform.localPosition = new Vector3(0f, -1f, 0f);
		gear.wheel.radius = 0.3f;
		gear.wheelMesh = Child("wheelMesh", gear.transform);
		gear.wheelMesh.transform.localPosition = new Vector3(0f, -1f, 0f);
		gear.height = 1f;
		gear.dragCoefficient = 1f;
		gear.dragFrontalArea = 0.3f;
		landingGearPrefab = gear.gameObject;

		hierarchyLabelPrefab = Engine.Prefab(new GameObject("HierarchyLabel"));
		// Each label prefab's script is given the UILabel on its own object, since Widgets is only
		// run on scene objects.
		hierarchyLabelPrefab.AddComponent<UIHierarchyLabel>().label = hierarchyLabelPrefab.AddComponent<UILabel>();
		attachmentLabelPrefab = Engine.Prefab(new GameObject("AttachmentLabel"));
		attachmentLabelPrefab.AddComponent<UIAttachmentLabel>().label = attachmentLabelPrefab.AddComponent<UILabel>();
		partsLabelPrefab = Engine.Prefab(new GameObject("PartsLabel"));
		partsLabelPrefab.AddComponent<UIPartsLabel>().label = partsLabelPrefab.AddComponent<UILabel>();
	}

	/// <summary>
	/// A part: its mesh object on layer "Plane", a hidden centre of gravity marker and the debug
	/// line renderers.
	/// </summary>
	static T Part<T>(string name, float mass) where T : PlaneComponent
	{
		// T must be a PlaneComponent, so the mass, mesh, centre and renderer fields set here exist
		// on every part type.
		T part = Engine.Prefab(new GameObject(name)).AddComponent<T>();
		part.mass = mass;
		part.physicalObj = Mesh(part.transform, part);
		part.centerOfGravity = Child("centerOfGravity", part.transform).transform;
		// Because it is inactive, Program's show skips the marker along with its subtree.
		part.centerOfGravity.gameObject.SetActive(false);
		part.weightRendererPrefab = linePrefab;
		part.dragRendererPrefab = linePrefab;
		return part;
	}

	static GameObject Mesh(Transform parent, PlaneComponent part)
	{
		GameObject mesh = Child("mesh", parent);
		// Layer Plane is defined by Start as 8 before any prefab is made.
		mesh.layer = LayerMask.NameToLayer("Plane");
		mesh.AddComponent<MeshRenderer>().material = unselectedMat;
		// The link back to the part is what ComponentMesh carries, for code that starts from the
		// mesh.
		mesh.AddComponent<ComponentMesh>().component = part;
		return mesh;
	}

	static GameObject Blade(string name, Transform prop, float roll)
	{
		GameObject blade = Child(name, prop);
		// The roll turns the blade about the prop's local z axis.
		blade.transform.localEulerAngles = new Vector3(0f, 0f, roll);
		blade.AddComponent<Ellipsoid>();
		blade.AddComponent<CapsuleCollider>();
		return blade;
	}
	#endregion

	#region Scenes
	static GameObject Child(string name, Transform parent)
	{
		GameObject go = new GameObject(name);
		// A null parent leaves the object at the scene's root, which Add relies on for top-level
		// objects.
		go.transform.parent = parent;
		return go;
	}

	static T Add<T>(string name, Transform parent = null) where T : Component
	{
		return Child(name, parent).AddComponent<T>();
	}

	/// <summary>
	/// Gives each unassigned public widget field a child object named after the field; arrays get
	/// three, named field0 to field2.
	/// </summary>
	static T Widgets<T>(T script) where T : MonoBehaviour
	{
		foreach (FieldInfo f in script.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			// An array field counts by its element type, so UILabel[] is filled like UILabel.
			Type type = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType;
			if (Array.IndexOf(widgetTypes, type) < 0)
				continue;
			object value = f.GetValue(script);
			// An empty array gets three new children. An empty UILabel[] field named labels gets
			// labels0, labels1 and labels2, each with a UILabel, while an array that already has
			// entries is kept.
			if (f.FieldType.IsArray && ((Array)value).Length == 0)
			{
				Array widgets = Array.CreateInstance(type, 3);
				for (int i = 0; i < 3; i++)
					widgets.SetValue(Widget(f.Name + i, type, script.transform), i);
				f.SetValue(script, widgets);
			}
			else if (!f.FieldType.IsArray && (UnityEngine.Object)value == null)
				f.SetValue(script, Widget(f.Name, type, script.transform));
		}
		return script;
	}

	static object Widget(string name, Type type, Transform parent)
	{
		GameObject go = Child(name, parent);
		// GameObject is not a component, so for it the child itself is the widget.
		return type == typeof(GameObject) ? (object)go : go.AddComponent(type);
	}

	static GameObject MakeCamera(string name, Vector3 position, Vector3 lookAt)
	{
		GameObject camera = new GameObject(name);
		camera.AddComponent<Camera>();
		camera.transform.position = position;
		camera.transform.LookAt(lookAt);
		return camera;
	}

	/// <summary>
	/// What every scene holds: the plane loader, the plane creator and the environment.
	/// </summary>
	static Environment Common()
	{
		PlaneLoader loader = Add<PlaneLoader>("PlaneLoader");
		// The spawn file is read again at each scene load, and a missing file makes
		// File.ReadAllText throw out of the load.
		loader.spawnText = new TextAsset(File.ReadAllText(Path.Combine(DataPath, "spawnpoints.json")));
		PlaneCreator creator = Add<PlaneCreator>("PlaneCreator");
		creator.planePrefab = planePrefab;
		// One wing prefab fills both wing slots, and one fuselage prefab fills both fuselage
		// slots.
		creator.wingNoAileronPrefab = wingPrefab;
		creator.wingAileronPrefab = wingPrefab;
		creator.fuselagePrefab = fuselagePrefab;
		creator.fuselagePlanePrefab = fuselagePrefab;
		creator.powerplantPrefab = powerplantPrefab;
		creator.landingGearPrefab = landingGearPrefab;
		creator.trailPrefab = linePrefab;

		Environment environment = Add<Environment>("Environment");
		environment.windDirection = Child("windDirection", environment.transform).transform;
		environment.windMinDirection = Child("windMinDirection", environment.windDirection).transform;
		// The wind's direction range runs from -30 to 60 degrees of yaw around windDirection.
		environment.windMinDirection.localEulerAngles = new Vector3(0f, -30f, 0f);
		environment.windMaxDirection = Child("windMaxDirection", environment.windDirection).transform;
		environment.windMaxDirection.localEulerAngles = new Vector3(0f, 60f, 0f);
		environment.windMinSpeed = 2f;
		environment.windMaxSpeed = 8f;
		environment.windMinGust = 10f;
		environment.windMaxGust = 15f;
		environment.windMinGustDuration = 1f;
		environment.windMaxGustDuration = 3f;
		environment.windMinGustChance = 10f;
		environment.windMaxGustChance = 30f;
		environment.windMinGustSpeedRate = 0.5f;
		environment.windMaxGustSpeedRate = 1f;
		environment.windMinUpdateTime = 3f;
		environment.windMaxUpdateTime = 6f;
		environment.windMinSpeedRate = 0.2f;
		environment.windMaxSpeedRate = 0.5f;
		return environment;
	}

	static void Menu()
	{
		Common();
		// The menu camera stands 14 units back and 2 up, facing the origin.
		MakeCamera("Camera", new Vector3(0f, 2f, -14f), Vector3.zero);
		Add<AirTrafficController>("AirTrafficController");
		MainMenuController menu = Add<MainMenuController>("MainMenuController");
		menu.spawnPoint = Child("spawnPoint", menu.transform).transform;
		// Widgets runs after spawnPoint is set and fills only the menu's widget fields that are
		// still empty.
		Widgets(menu);
	}

	static void Build()
	{
		Common();
		// The build camera looks at the origin from 10 units behind it on z.
		BuildCamera buildCamera = MakeCamera("BuildCamera", new Vector3(0f, 0f, -10f), Vector3.zero).AddComponent<BuildCamera>();

		// The editor starts before its UI, which then hides every menu but the hierarchy and file menus.
		BuildController build = Add<BuildController>("BuildController");
		BuildUI ui = Add<BuildUI>("BuildUI");
		UIHierarchyMenu hierarchy = Add<UIHierarchyMenu>("UIHierarchyMenu", ui.transform);
		hierarchy.hierarchyLabelPrefab = hierarchyLabelPrefab;
		hierarchy.attachmentLabelPrefab = attachmentLabelPrefab;
		// planeLabel is a UIPlaneLabel, which is not a widget type, so it and its UILabel are made
		// by hand before Widgets fills the rest.
		hierarchy.planeLabel = Add<UIPlaneLabel>("planeLabel", hierarchy.transform);
		hierarchy.planeLabel.label = hierarchy.planeLabel.gameObject.AddComponent<UILabel>();
		ui.hierarchyMenu = Widgets(hierarchy);
		UIPartsMenu parts = Add<UIPartsMenu>("UIPartsMenu", ui.transform);
		parts.partsLabelPrefab = partsLabelPrefab;
		ui.partsMenu = Widgets(parts);
		ui.editMenu = Widgets(Add<UIEditMenu>("UIEditMenu", ui.transform));
		ui.simMenu = Widgets(Add<UISimulationMenu>("UISimulationMenu", ui.transform));
		ui.publishMenu = Widgets(Add<UIPublishMenu>("UIPublishMenu", ui.transform));
		ui.saveMenu = Widgets(Add<UISaveMenu>("UISaveMenu", ui.transform));
		// The publish and save menus are made first, because the file menu holds references to
		// both.
		UIFileMenu file = Add<UIFileMenu>("UIFileMenu", ui.transform);
		file.publishMenu = ui.publishMenu;
		file.saveMenu = ui.saveMenu;
		ui.fileMenu = Widgets(file);

		// The editor takes the edit and file menus from ui, so this wiring comes after those menus
		// exist.
		build.buildCamera = buildCamera;
		build.planePrefab = planePrefab;
		build.unselectedMat = unselectedMat;
		build.selectedMat = selectedMat;
		build.editMenu = ui.editMenu;
		build.fileMenu = ui.fileMenu;
		Add<PlaneUploader>("PlaneUploader");
	}

	static void Lift(bool level)
	{
		Environment environment = Common();
		// Wind blows only in "Lift 2"; "Lift 2 free" has no wind and none of the level's objects.
		environment.isWindy = level;
		Add<MapController>("MapController");
		FlyCamera fly = MakeCamera("FlyCamera", Vector3.zero, Vector3.forward).AddComponent<FlyCamera>();
		fly.lookTransform = new GameObject("lookTransform").transform;
		OrbitCamera orbit = MakeCamera("OrbitCamera", Vector3.zero, Vector3.forward).AddComponent<OrbitCamera>();
		// Only the fly camera is active at start, while the traffic controller holds both cameras.
		orbit.gameObject.SetActive(false);
		AirTrafficController traffic = Add<AirTrafficController>("AirTrafficController");
		traffic.flyCamera = fly;
		traffic.orbitCamera = orbit;
		Add<InputController>("InputController");
		Widgets(Add<FlightUI>("FlightUI"));
		Widgets(Add<ControlsMenu>("ControlsMenu"));

		GameObject ground = new GameObject("Ground");
		ground.layer = LayerMask.NameToLayer("Ground");
		// A 20000 by 20000 slab 10 units thick, centred at y -5, so its top is at y 0.
		ground.AddComponent<BoxCollider>().size = new Vector3(20000f, 10f, 20000f);
		ground.transform.position = new Vector3(0f, -5f, 0f);

		ChunkController chunks = Add<ChunkController>("ChunkController");
		chunks.chunks = new Chunk[9];
		for (int i = 0; i < 9; i++)
		{
			Chunk chunk = Add<Chunk>(string.Format("Chunk{0}", i));
			// i picks a cell in a 3 by 3 grid of 1000-unit squares: i 0 sits at (-1000, 0, -1000),
			// i 4 at the origin and i 8 at (1000, 0, 1000).
			chunk.transform.position = new Vector3((i % 3 - 1) * 1000f, 0f, (i / 3 - 1) * 1000f);
			BoxCollider trigger = chunk.gameObject.AddComponent<BoxCollider>();
			trigger.isTrigger = true;
			// Triggers as wide as the grid spacing tile the 3000 by 3000 area without gaps, and
			// reach 2000 above and below each chunk's centre.
			trigger.size = new Vector3(1000f, 4000f, 1000f);
			chunks.chunks[i] = chunk;
		}
		// Chunk 4 is the centre cell, at the origin.
		chunks.zeroChunk = chunks.chunks[4];

		if (level)
		{
			// The level's content stands in the chunk that holds its place, so it moves with the world.
			Transform centre = chunks.chunks[4].transform;
			Magnet magnet = Add<Magnet>("Magnet", centre);
			// These are world positions, and since the centre chunk is at the origin they equal
			// the local ones.
			magnet.transform.position = new Vector3(0f, 120f, 200f);
			magnet.pullRadius = 200f;
			magnet.pullStrength = 2000f;

			Gun gun = Add<Gun>("Gun", centre);
			gun.transform.position = new Vector3(100f, 0f, -300f);
			gun.gameObject.AddComponent<MeshRenderer>();
			gun.bulletTrailPrefab = bulletTrailPrefab;
			gun.fireRadius = 300f;
			gun.firePower = 2000f;

			PlaneSpawner spawner = Add<PlaneSpawner>("PlaneSpawner", centre);
			spawner.transform.position = new Vector3(-100f, 0f, 200f);
			spawner.spawnPoint = Child("spawnPoint", spawner.transform).transform;
			spawner.spawnPoint.localPosition = new Vector3(0f, 5f, 0f);
			spawner.lineRenderer = Add<LineRenderer>("lineRenderer", spawner.transform);
			// The spawner's plane is the value stored under the key "lastConfig.url".
			spawner.planeUrl = PlayerPrefs.GetString("lastConfig.url");

			ProximityTrap trap = Add<ProximityTrap>("ProximityTrap", centre);
			trap.transform.position = new Vector3(0f, 300f, 0f);
			trap.gameObject.AddComponent<Rigidbody>().isKinematic = true;
			trap.radius = 200f;

			PlaneTrain train = Add<PlaneTrain>("PlaneTrain", centre);
			train.transform.position = new Vector3(200f, 50f, -400f);
			train.speed = new Vector3(0f, 0f, 20f);
			train.isMoving = true;

			// Playback is added at the scene's root rather than in the centre chunk, so its line
			// is not in the chunk's subtree.
			FlightLogPlayback playback = Add<FlightLogPlayback>("FlightLogPlayback");
			playback.playbackLineRenderer = Add<LineRenderer>("playbackLine", playback.transform);
			// log.txt from the data folder is read each time the level is built.
			playback.logAsset = new TextAsset(File.ReadAllText(Path.Combine(DataPath, "log.txt")));
		}
	}
	#endregion
}
