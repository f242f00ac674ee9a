/*
 * Drives the plane editor end to end through xunit facts. Each test starts the "Build" scene,
 * advances frames with Scenes.Frames so queued updates and web replies can land, then acts on
 * BuildController.Instance or the UI menus and asserts on the plane, its parts and the labels.
 * OpenEditor is the shared way in. Labels reads only the hierarchy rows that are switched on, so
 * counts match what is on screen. AssertSameConfig walks two parsed JSON configs side by side, so
 * a design built in the editor can be checked after a round trip through PlaneCreator. Tests that
 * need a saved design get one from WebTests.SaveNewDesign and its save menu.
 */
using System.Linq;
using SimpleJSON;
using UnityEngine;
using Xunit;

public class BuildTests
{
	/// <summary>
	/// Starts the Build scene, runs one frame, then returns the hierarchy menu found in it; many
	/// callers ignore the returned menu and use BuildController.Instance instead.
	/// </summary>
	static UIHierarchyMenu OpenEditor()
	{
		TestGame.Start("Build");
		Scenes.Frames(1);
		return TestGame.Find<UIHierarchyMenu>();
	}

	static string[] Labels(UIHierarchyMenu menu)
	{
		// Keeps list order and skips labels whose objects are switched off, so the length is the
		// number of rows shown, not the number of labels.
		return menu.hierarchyLabels.Where(l => l.gameObject.activeSelf).Select(l => l.label.text).ToArray();
	}

	[Fact]
	public void AddedPartIsListedInHierarchy()
	{
		UIHierarchyMenu menu = OpenEditor();
		BuildController.Instance.AddComponent(Scenes.wingPrefab);
		Scenes.Frames(2);

		// Single throws unless the plane holds exactly one Wing, so this also checks that one add
		// made one part.
		Wing wing = BuildController.Instance.planeController.GetComponentsInChildren<Wing>().Single();
		// A top-level part's row is one leading space, its name, then its type in brackets; for a
		// wing named Wing1 that is " Wing1 (Wing)".
		Assert.Equal(new[] { string.Format(" {0} (Wing)", wing.name) }, Labels(menu));
		Assert.Equal("New Plane", menu.planeLabel.label.text);
	}

	[Fact]
	public void EditorOpensANewPlaneOrTheLastConfigWithHierarchyAndFileMenusShown()
	{
		OpenEditor();
		BuildUI ui = TestGame.Find<BuildUI>();
		Assert.Equal("New Plane", BuildController.Instance.planeController.name);
		Assert.True(BuildController.Instance.planeController.inEditMode);
		// Only the hierarchy and file menus start open; the other five menus have their root
		// panels switched off.
		Assert.All(new UIBuildMenu[] { ui.hierarchyMenu, ui.fileMenu }, m => Assert.True(m.rootPanel.gameObject.activeSelf));
		Assert.All(new UIBuildMenu[] { ui.partsMenu, ui.editMenu, ui.simMenu, ui.publishMenu, ui.saveMenu }, m => Assert.False(m.rootPanel.gameObject.activeSelf));

		// The scene restarts and a config is saved before its first frame runs, so the editor
		// opens that design: the name "Tester" and the four parts of TestGame.Design.
		TestGame.Start("Build");
		new PlaneConfig { url = "tst01", name = "Tester", config = TestGame.Design }.Save();
		Scenes.Frames(1);
		Assert.Equal("Tester", BuildController.Instance.planeController.name);
		Assert.Equal(4, BuildController.Instance.planeController.components.Count);
	}

	[Fact]
	public void PartsNestUnderTheSelectedPartOrThePlane()
	{
		OpenEditor();
		BuildController build = BuildController.Instance;
		build.AddComponent(Scenes.fuselagePrefab);
		PlaneComponent fuselage = build.selectedComponent;
		build.AddComponent(Scenes.wingPrefab);
		PlaneComponent wing = build.selectedComponent;
		// SelectPlane clears the part selection, so the powerplant added next goes under the plane
		// and not under the wing.
		build.SelectPlane();
		build.AddComponent(Scenes.powerplantPrefab);

		Assert.Same(build.planeController.transform, fuselage.transform.parent);
		Assert.Same(fuselage.transform, wing.transform.parent);
		Assert.Same(build.planeController.transform, build.selectedComponent.transform.parent);
		// components keeps the order in which parts were added, not their depth in the tree.
		Assert.Equal(new[] { fuselage, wing, build.selectedComponent }, build.planeController.components);
	}

	[Fact]
	public void LabelsSelectPartPlaneAndAttachmentWithHighlightAndEscapeUnselects()
	{
		UIHierarchyMenu menu = OpenEditor();
		BuildController build = BuildController.Instance;
		build.AddComponent(Scenes.wingPrefab);
		PlaneComponent wing = build.selectedComponent;
		build.AddAttachment();
		// One frame lets the new attachment's label appear before it is clicked below.
		Scenes.Frames(1);

		// Clicks go through SendMessage("OnClick") as from the UI; row 0 is the wing, the only
		// part.
		menu.hierarchyLabels[0].SendMessage("OnClick");
		Scenes.Frames(1);
		Assert.Same(wing, build.selectedComponent);
		// Selecting a part gives its renderer the shared selected material, shows its
		// centre-of-gravity marker and turns its row green.
		Assert.Same(build.selectedMat, wing.physicalObj.renderer.material);
		Assert.True(wing.centerOfGravity.gameObject.activeSelf);
		Assert.Equal(Color.green, menu.hierarchyLabels[0].label.color);

		// No frame passes here: the plane label click takes effect at once, clearing the part and
		// restoring the unselected material.
		menu.planeLabel.SendMessage("OnClick");
		Assert.Same(build.planeController, build.selectedPlane);
		Assert.Null(build.selectedComponent);
		Assert.Same(build.unselectedMat, wing.physicalObj.renderer.material);

		menu.attachmentLabels[0].SendMessage("OnClick");
		Assert.Same(build.planeController.attachments[0], build.selectedAttachment);

		build.Select(wing);
		// Escape clears the part selection and hides the marker again.
		TestGame.Tap(KeyCode.Escape);
		Assert.Null(build.selectedComponent);
		Assert.False(wing.centerOfGravity.gameObject.activeSelf);
	}

	[Fact]
	public void HierarchyIndentsByDepthAndTheWheelScrollsIt()
	{
		UIHierarchyMenu menu = OpenEditor();
		BuildController build = BuildController.Instance;
		build.AddComponent(Scenes.fuselagePrefab);
		build.AddComponent(Scenes.wingPrefab);
		// Twenty gears, each added with the plane selected, plus the fuselage and wing make 22
		// parts.
		for (int i = 0; i < 20; i++)
		{
			build.SelectPlane();
			build.AddComponent(Scenes.landingGearPrefab);
		}
		Scenes.Frames(1);
		string[] labels = Labels(menu);
		// 22 parts but 20 rows: the menu shows a window onto the list.
		Assert.Equal(20, labels.Length);
		// Depth shows as leading spaces: the fuselage under the plane gets one, the wing under the
		// fuselage gets two.
		Assert.StartsWith(" Fuselage", labels[0]);
		Assert.StartsWith("  Wing", labels[1]);

		// After this scroll the wing heads the list, so the window has moved down by exactly one
		// row.
		menu.hierarchyLabels[0].SendMessage("OnScroll", 5f);
		Scenes.Frames(1);
		Assert.StartsWith("  Wing", Labels(menu)[0]);
		menu.OnScroll(1f);
		menu.OnScroll(1f);
		Scenes.Frames(1);
		// Two more scrolls still leave 20 rows, and a third row of offset would leave only 19, so
		// the offset stops at 2, that is 22 parts minus 20 rows.
		Assert.StartsWith(" LandingGear", Labels(menu)[0]);
		Assert.Equal(20, Labels(menu).Length);
	}

	[Fact]
	public void CommonEditsApplyAndAFractionalMassIsKept()
	{
		OpenEditor();
		BuildController build = BuildController.Instance;
		build.AddComponent(Scenes.wingPrefab);
		PlaneComponent wing = build.selectedComponent;
		UIEditMenu edit = build.editMenu;
		// A new wing shows a mass of 40 in the edit field.
		Assert.Equal("40", edit.massInput.value);
		edit.nameInput.value = "tail";
		// Nine values fill position, rotation and centre of gravity in that order, three axes
		// each: rotation (0, 90, 0) and centre of gravity (0, 0.5, 0).
		string[] values = { "1", "2", "3", "0", "90", "0", "0", "0.5", "0" };
		UIInput[] inputs = edit.posInput.Concat(edit.rotInput).Concat(edit.cogInput).ToArray();
		for (int i = 0; i < 9; i++)
			inputs[i].value = values[i];
		// ToString uses the current culture, so the field holds that culture's decimal separator
		// for 12.5.
		edit.massInput.value = (12.5f).ToString();
		edit.breakableToggle.value = false;
		edit.OnCommonChanged();

		Assert.Equal("tail", wing.name);
		Assert.Equal(new Vector3(1, 2, 3), wing.transform.localPosition);
		// Euler angles are compared to three decimals, since they are read back through a
		// quaternion.
		Assert.Equal(90f, wing.transform.localEulerAngles.y, 3);
		Assert.Equal(new Vector3(0, 0.5f, 0), wing.centerOfGravity.localPosition);
		Assert.Equal(12.5f, wing.mass);
		Assert.False(wing.isBreakable);

		edit.massInput.value = "heavy";
		// Sent through SendMessage, the FormatException from "heavy" lands in Engine.Exceptions
		// rather than failing the test, and the mass keeps 12.5.
		edit.SendMessage("OnCommonChanged");
		Assert.IsType<System.FormatException>(Assert.Single(Engine.Exceptions));
		Assert.Equal(12.5f, wing.mass);
	}

	[Fact]
	public void TypeEditsRebuildEachPartsMesh()
	{
		OpenEditor();
		BuildController build = BuildController.Instance;
		UIEditMenu edit = build.editMenu;
		build.AddComponent(Scenes.fuselagePrefab);
		Fuselage fuselage = (Fuselage)build.selectedComponent;
		edit.fuselageRadiusInput.value = "1";
		edit.fuselageLengthInput.value = "6";
		edit.OnFuselageChanged();
		// Radius 1 becomes the capsule collider's radius, and the extents read (radius, radius,
		// length) = (1, 1, 6).
		Assert.Equal(1f, ((CapsuleCollider)fuselage.physicalObj.collider).radius);
		Assert.Equal(new Vector3(1, 1, 6), fuselage.extents);

		build.AddComponent(Scenes.wingPrefab);
		Wing wing = (Wing)build.selectedComponent;
		edit.wingWidthInput.value = "8";
		edit.wingDepthInput.value = "2";
		edit.aileronSizeInput.value = "0";
		edit.aileronElevatorToggle.value = true;
		edit.OnWingChanged();
		Assert.Equal(Wing.WingType.Elevator, wing.wingType);
		// Width 8 and depth 2 give a box collider of 8 by 0.2 by 2; the leading edge sits at z =
		// 1, half the depth; aileron size 0 hides the aileron; and the toggle makes the wing an
		// elevator.
		Assert.Equal(new Vector3(8, 0.2f, 2), ((BoxCollider)wing.physicalObj.collider).size);
		Assert.Equal(1f, wing.leadingEdge.localPosition.z);
		Assert.False(wing.aileron.gameObject.activeSelf);

		build.AddComponent(Scenes.powerplantPrefab);
		Powerplant engine = (Powerplant)build.selectedComponent;
		edit.powerplantRadiusInput.value = "0.5";
		edit.powerplantLengthInput.value = "2";
		edit.powerplantThrustInput.value = "5000";
		edit.powerplantPropSizeInput.value = "0";
		edit.OnPowerplantChanged();
		Assert.Equal(5000f, engine.thrust);
		// Length 2 puts the prop at z = 1.25, and prop size 0 hides it.
		Assert.Equal(1.25f, engine.prop.transform.localPosition.z);
		Assert.False(engine.prop.activeSelf);

		build.AddComponent(Scenes.landingGearPrefab);
		LandingGear gear = (LandingGear)build.selectedComponent;
		edit.landingGearHeightInput.value = "2";
		edit.OnLandingGearChanged();
		// A gear height of 2 shows as the support root's y scale.
		Assert.Equal(2f, gear.supportRoot.transform.localScale.y);
	}

	[Fact]
	public void PlaneEditsApplyAndTypingTheNameRenamesThePlane()
	{
		OpenEditor();
		UIEditMenu edit = BuildController.Instance.editMenu;
		edit.planeNameInput.value = "Swift";
		// The name reaches the plane after one frame without OnPlaneChanged being called; throttle
		// and roll below are applied through that call.
		Scenes.Frames(1);
		Assert.Equal("Swift", BuildController.Instance.planeController.name);

		edit.planeThrottleInput.value = "15";
		edit.planeMaxRollInput.value = "45";
		edit.OnPlaneChanged();
		Assert.Equal(15f, BuildController.Instance.planeController.throttleSpeed);
		Assert.Equal(45f, BuildController.Instance.planeController.maxRoll);
	}

	[Fact]
	public void DeleteRemovesThePartWithItsChildrenOrTheAttachmentAndCloneCopiesTheBranch()
	{
		OpenEditor();
		BuildController build = BuildController.Instance;
		PlaneController plane = build.planeController;
		build.AddComponent(Scenes.fuselagePrefab);
		PlaneComponent fuselage = build.selectedComponent;
		build.AddComponent(Scenes.wingPrefab);
		build.Select(fuselage);
		// Cloning the selected fuselage copies the wing under it too: 4 parts, yet only 3 children
		// of the plane, as each wing sits under its own fuselage.
		build.OnCloneClicked();
		Assert.Equal(4, plane.components.Count);
		Assert.Equal(3, plane.transform.childCount);

		// Deleting the original fuselage takes its wing with it, leaving the two cloned parts, and
		// selects the plane.
		build.OnDeleteClicked();
		Scenes.Frames(1);
		Assert.Equal(2, plane.components.Count);
		// The == null form holds for a destroyed Unity object even though the reference is still
		// set; the frame above lets the destroy happen.
		Assert.True(fuselage == null);
		Assert.Same(plane, build.selectedPlane);

		build.AddAttachment();
		// With an attachment just added, delete removes the attachment instead of a part.
		build.OnDeleteClicked();
		Assert.Empty(plane.attachments);
	}

	[Fact]
	public void AttachmentsAreCappedEditedAndSpawnTheChosenPlane()
	{
		OpenEditor();
		BuildController build = BuildController.Instance;
		PlaneController plane = build.planeController;
		// Registers a config under the key "drone" so that the plane list offers it.
		PlaneLoader.Instance.SetConfig("drone", new PlaneConfig { url = "drone", name = "Drone", config = TestGame.Design });
		for (int i = 0; i < 11; i++)
			build.AddAttachment();
		// Eleven adds leave ten attachments: the editor refuses the eleventh.
		Assert.Equal(10, plane.attachments.Count);
		// A loaded design can bring more than the ten labels; the parts are listed all the same.
		plane.AddAttachment(new Attachment());
		build.AddComponent(Scenes.fuselagePrefab);
		Scenes.Frames(1);
		UIHierarchyMenu menu = TestGame.Find<UIHierarchyMenu>();
		Assert.Equal(10, menu.attachmentLabels.Count(l => l.gameObject.activeSelf));
		Assert.Single(Labels(menu));

		Attachment attachment = plane.attachments[0];
		build.SelectAttachment(attachment);
		UIEditMenu edit = build.editMenu;
		edit.OnAttachmentSelectPlaneClicked();
		// A list entry is the plane name followed by its key in brackets.
		Assert.Equal(new[] { "Drone (drone)" }, edit.attachmentPlaneList.texts);
		edit.OnAttachmentPlaneListSelectClicked();
		// Two frames let the chosen design spawn as a plane attached to this one, built with the
		// four parts of TestGame.Design.
		Scenes.Frames(2);
		Assert.Equal("drone", attachment.planeConfig);
		Assert.Same(plane, attachment.controller.attachedTo);
		Assert.Equal(4, attachment.controller.components.Count);

		// Position input 1 is y and rotation input 2 is z.
		edit.attachmentPosInput[1].value = "-2";
		edit.attachmentRotInput[2].value = "10";
		edit.OnAttachmentChanged();
		edit.ftorToggle.value = true;
		edit.OnAttachmentFTORChanged();
		edit.solToggle.value = false;
		edit.OnAttachmentSOLChanged();
		Scenes.Frames(1);
		// Position is read from the spawned plane's transform and rotation from the attachment
		// record.
		Assert.Equal(new Vector3(0, -2, 0), attachment.controller.transform.localPosition);
		Assert.Equal(10f, attachment.rotation.eulerAngles.z, 3);
		Assert.True(attachment.fullThrottleOnRelease);
		Assert.False(attachment.spawnOnLoad);
	}

	[Fact]
	public void SimulationGivesTotalsAtTheTestSpeedAndIgnoresUnparsableInput()
	{
		OpenEditor();
		BuildController build = BuildController.Instance;
		build.AddComponent(Scenes.wingPrefab);
		UISimulationMenu sim = TestGame.Find<UISimulationMenu>();
		sim.Show();
		sim.velocityInput.value = "40";
		sim.OnSimChanged();
		Scenes.Frames(3);
		PlaneController plane = build.planeController;
		Assert.True(plane.totalLift.magnitude > 0f);
		Assert.Equal(plane.totalLift.magnitude.ToString(), sim.totalLiftLabel.text);
		// The 40 here is the wing's default mass, not the test speed: weight is mass times 9.81,
		// shown as that float's ToString.
		Assert.Equal((40f * 9.81f).ToString(), sim.totalWeightLabel.text);

		sim.velocityInput.value = "fast";
		sim.OnSimChanged();
		// An unparsable speed leaves simVelocity at the last good value, 40.
		Assert.Equal(40f, sim.simVelocity);
	}

	[Fact]
	public void SaveAsNewGetsANewLinkAndSavingOverAPublishedPlaneFails()
	{
		UISaveMenu saveMenu;
		PlaneController plane = WebTests.SaveNewDesign(out saveMenu);
		string first = plane.config.url;
		plane.name = "Heron";
		// Renaming and saving as new must give a second link, and both designs then appear in the
		// attachment plane list as "name (link)".
		BuildController.Instance.fileMenu.OnSaveNewClicked();
		Scenes.Frames(3);
		Assert.NotEqual(first, plane.config.url);
		Assert.StartsWith("Save successful.", saveMenu.responseLabel.text);
		UIEditMenu edit = TestGame.Find<UIEditMenu>();
		edit.OnAttachmentSelectPlaneClicked();
		Assert.Contains("New Plane (" + first + ")", edit.attachmentPlaneList.texts);
		Assert.Contains("Heron (" + plane.config.url + ")", edit.attachmentPlaneList.texts);

		TestGame.Find<UIPublishMenu>().OnPublishClicked();
		Scenes.Frames(3);
		// Once the plane is published, a plain save is refused: the done button stays hidden while
		// the request runs, then "Saving failed." shows and the button comes back.
		BuildController.Instance.fileMenu.OnSaveClicked();
		Assert.False(saveMenu.doneButton.activeSelf);
		Scenes.Frames(3);
		Assert.Equal("Saving failed.", saveMenu.responseLabel.text);
		Assert.True(saveMenu.doneButton.activeSelf);
	}

	[Fact]
	public void PublishUploadsAsPublicHidesPublishAndSaveAndDoneReturnsToTheMenu()
	{
		OpenEditor();
		BuildController build = BuildController.Instance;
		build.AddComponent(Scenes.fuselagePrefab);
		UIPublishMenu publish = TestGame.Find<UIPublishMenu>();
		build.fileMenu.OnPublishClicked();
		Assert.True(publish.publishRoot.activeSelf);
		publish.authorInput.value = "Ann";
		publish.commentInput.value = "hi";
		publish.OnPublishClicked();
		// "Uploading..." shows at once, before any frame runs.
		Assert.Equal("Uploading...", publish.responseLabel.text);
		Scenes.Frames(3);

		PlaneConfig config = build.planeController.config;
		Assert.True(config.isPublished);
		Assert.Equal("Ann", config.author);
		Assert.Equal("Publishing successful. Link copied to clipboard:\n\nhttp://www.planes.example/lift/" + config.url, publish.responseLabel.text);
		// After publishing, both the publish and save buttons of the file menu are hidden.
		Assert.False(build.fileMenu.publishButton.activeSelf);
		Assert.False(build.fileMenu.saveButton.activeSelf);

		string url = config.url;
		// A second publish fails and leaves the link as it was.
		publish.OnPublishClicked();
		Scenes.Frames(3);
		Assert.Equal("Publishing failed.", publish.responseLabel.text);
		Assert.Equal(url, config.url);

		publish.OnDoneClicked();
		Scenes.Frames(1);
		Assert.Equal("Menu", Application.loadedLevelName);
		// Done loads the Menu scene, and the published design is stored as the last config.
		Assert.Equal(config.url, PlaneConfig.Last().url);
	}

	[Fact]
	public void F9FliesTheSavedDesignFromThePassageAndANewOneBeforeItIsSaved()
	{
		UISaveMenu saveMenu;
		string url = WebTests.SaveNewDesign(out saveMenu).config.url;
		// F9 on a saved design loads "Lift 2", turns collisions within layer 8 back on and spawns
		// the design within 5 units of (0, 120, -400).
		TestGame.Tap(KeyCode.F9);
		Scenes.Frames(2);
		Assert.Equal("Lift 2", Application.loadedLevelName);
		Assert.False(Physics.GetIgnoreLayerCollision(8, 8));
		PlaneController plane = AirTrafficController.Instance.currentController;
		Assert.Equal(url, plane.config.url);
		Assert.True(Vector3.Distance(new Vector3(0, 120, -400), plane.transform.position) < 5f);

		OpenEditor();
		BuildController.Instance.AddComponent(Scenes.fuselagePrefab);
		// A design that was added to but never saved flies with the config key "12345".
		TestGame.Tap(KeyCode.F9);
		Scenes.Frames(2);
		Assert.Equal("12345", AirTrafficController.Instance.currentController.config.url);
	}

	[Fact]
	public void QuitReturnsToTheMenuWithoutTheDesign()
	{
		OpenEditor();
		// The editor ignores collisions within layer 8; quitting restores them and clears the
		// stored last config.
		Assert.True(Physics.GetIgnoreLayerCollision(8, 8));
		BuildController.Instance.AddComponent(Scenes.wingPrefab);
		BuildController.Instance.fileMenu.OnQuitClicked();
		Scenes.Frames(1);
		Assert.Equal("Menu", Application.loadedLevelName);
		Assert.Equal(string.Empty, PlayerPrefs.GetString("lastConfig.config"));
		Assert.False(Physics.GetIgnoreLayerCollision(8, 8));
	}

	[Fact]
	public void CameraOrbitsWithKeysAndDragAndTheWheelZooms()
	{
		OpenEditor();
		Transform camera = BuildController.Instance.buildCamera.transform;
		// Holding E for ten frames orbits the camera toward negative x while keeping it 10 units
		// from the origin.
		Engine.PressKey(KeyCode.E);
		Scenes.Frames(10);
		Engine.ReleaseKey(KeyCode.E);
		Assert.True(camera.position.x < -1f);
		Assert.Equal(10f, camera.position.magnitude, 3);

		Engine.SetMouse(new Vector3(500, 400, 0));
		// A right-button drag of 20 pixels down lifts the camera above y = 1.
		Engine.PressKey(KeyCode.Mouse1);
		Scenes.Frames(1);
		Engine.SetMouse(new Vector3(500, 380, 0));
		Scenes.Frames(5);
		Assert.True(camera.position.y > 1f);

		// A scroll of 3 brings the camera's distance from 10 to 7.
		Engine.Scroll(3f);
		Scenes.Frames(1);
		Assert.Equal(7f, camera.position.magnitude, 3);
	}

	/// <summary>
	/// Compares two configs key by key, numbers to a thousandth (angles whole turns apart are equal).
	/// </summary>
	static void AssertSameConfig(JSONNode expected, JSONNode actual, string path)
	{
		// Counts must match at every level, so an extra key in actual fails here even though the
		// loop below walks only expected's keys.
		Assert.True(expected.Count == actual.Count, path);
		if (expected.AsObject != null)
		{
			for (int i = 0; i < expected.Count; i++)
				AssertSameConfig(expected[i], actual[expected.AsObject.Key(i)], path + "/" + expected.AsObject.Key(i));
		}
		else if (expected.AsArray != null)
		{
			for (int i = 0; i < expected.Count; i++)
				AssertSameConfig(expected[i], actual[i], path + "/" + i);
		}
		else
		{
			float a, b;
			if (float.TryParse(expected.Value, out a) && float.TryParse(actual.Value, out b))
			{
				// Values 10 and 370 differ by 360, which is 0 after mod; 359.9995 against 0 leaves
				// 359.9995, and 360 minus that is 0.0005, under 1e-3, so both pairs pass.
				float difference = Mathf.Abs(a - b) % 360f;
				Assert.True(difference < 1e-3f || 360f - difference < 1e-3f, path);
			}
			else
				Assert.Equal(expected.Value, actual.Value);
		}
	}

	[Fact]
	public void BuildConfigAndPlaneCreatorAgreeOnEveryKeyAndAttachmentFlags()
	{
		OpenEditor();
		BuildController build = BuildController.Instance;
		PlaneController plane = build.planeController;
		// Each flight setting gets a different value, so a value written under the wrong key shows
		// up as a mismatch.
		plane.throttleSpeed = 7;
		plane.yawSpeed = 8;
		plane.pitchSpeed = 9;
		plane.rollSpeed = 11;
		plane.maxYaw = 21;
		plane.maxPitch = 22;
		plane.maxRoll = 23;
		build.AddComponent(Scenes.fuselagePrefab);
		PlaneComponent fuselage = build.selectedComponent;
		fuselage.transform.localPosition = new Vector3(0, 1, 0);
		fuselage.transform.localEulerAngles = new Vector3(0, 0, 10);
		fuselage.centerOfGravity.localPosition = new Vector3(0, 0.2f, 0);
		fuselage.mass = 90.5f;
		fuselage.isBreakable = false;
		build.AddComponent(Scenes.wingPrefab);
		((Wing)build.selectedComponent).wingType = Wing.WingType.Rudder;
		build.SelectPlane();
		build.AddComponent(Scenes.powerplantPrefab);
		build.SelectPlane();
		build.AddComponent(Scenes.landingGearPrefab);
		((LandingGear)build.selectedComponent).height = 1.5f;
		build.AddAttachment();
		// Both flags are set away from what a config without them yields: full throttle on release
		// on, spawn on load off.
		plane.AddAttachment(new Attachment { planeConfig = "drone", position = new Vector3(1, 2, 3), rotation = Quaternion.Euler(0, 90, 0), fullThrottleOnRelease = true, spawnOnLoad = false });

		string config = build.BuildConfig();
		PlaneController copy = PlaneCreator.Instance.CreatePlane(new PlaneConfig { config = config }, Vector3.zero, Vector3.zero).GetComponent<PlaneController>();
		build.planeController = copy;
		// The editor's config is rebuilt by PlaneCreator; pointing the editor at the copy and
		// building again gives the config as read back, which is then compared key by key.
		AssertSameConfig(JSON.Parse(config), JSON.Parse(build.BuildConfig()), "plane");
		// The copy's powerplant has a reverse thrust of 1000, though the test never sets one.
		Assert.Equal(1000f, copy.GetComponentsInChildren<Powerplant>().Single().reverseThrust);
		Attachment attachment = Assert.Single(copy.attachments);
		Assert.True(attachment.fullThrottleOnRelease);
		Assert.False(attachment.spawnOnLoad);

		// A config whose attachment has an empty "ftor" and no spawn-on-load key: the empty flag
		// reads as false and the missing one as true.
		string noFlags = @"{""plane"":{""attachments"":{""attachment0"":{""config"":""drone"",""localPos"":[0,0,0],""localRot"":[0,0,0],""ftor"":""""}}}}";
		attachment = PlaneCreator.Instance.CreatePlane(new PlaneConfig { config = noFlags }, Vector3.zero, Vector3.zero).GetComponent<PlaneController>().attachments[0];
		Assert.False(attachment.fullThrottleOnRelease);
		Assert.True(attachment.spawnOnLoad);
	}
}
