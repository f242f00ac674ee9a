/*
 * Exercises flight scenes by starting levels through TestGame, feeding simulated keys, mouse,
 * scroll and single frame steps, then checking plane, HUD, camera, environment and attachment
 * state. The static Flight helper splices extra parts or attachment entries into TestGame.Design,
 * flies carriers whose pod config is registered only after the level has loaded, projects world
 * points to screen coordinates for mouse clicks, and folds Euler angles into a signed range for
 * comparison. Each test begins from a fresh scene. Some seed Random so that random-driven wind and
 * stalls repeat, and the culture test puts the thread culture back in a finally block.
 */
using System.Globalization;
using UnityEngine;
using Xunit;

/// <summary>
/// Helpers for the flight and level tests.
/// </summary>
static class Flight
{
	/// <summary>
	/// A pod of 40 kg with a small engine, for the test design to carry.
	/// </summary>
	const string Pod = @"{""plane"":{""name"":""Pod"",""throttleSpeed"":10,""yawSpeed"":10,""pitchSpeed"":10,""rollSpeed"":10,""maxYaw"":30,""maxPitch"":30,""maxRoll"":30,
		""fuselage pod"":{""type"":""cylinder"",""radius"":0.3,""length"":2,""mass"":30,""cog"":[0,0,0],""localPos"":[0,0,0],""localRot"":[0,0,0],""breakable"":true,
			""powerplant jet"":{""radius"":0.2,""length"":0.5,""thrust"":1000,""propSize"":0.5,""mass"":10,""cog"":[0,0,0],""localPos"":[0,0,1.2],""localRot"":[0,0,0],""breakable"":true}},
		""attachments"":{}}}";

	/// <summary>
	/// The test design with more parts, or its attachments, in place of its empty attachments.
	/// </summary>
	public static string With(string parts)
	{
		// Only the text "attachments":{} is swapped out, and Design holds it once, at plane level
		// beside the fuselage. The argument therefore has to bring its own attachments entry if
		// the plane should keep one, as KeysMoveEngineControlSurfacesAndBrakes does.
		return TestGame.Design.Replace(@"""attachments"":{}", parts);
	}

	/// <summary>
	/// An attachment entry holding the pod, keyed by its position.
	/// </summary>
	public static string Slot(string pos, bool ftor, bool sol)
	{
		// {0} fills both the key and the localPos array, and doubled braces are literal JSON
		// braces. The booleans are written by hand because bool.ToString gives "True", which is
		// not a JSON literal. For example, Slot("0,-1,0", true, false) gives
		// "a0,-1,0":{"config":"pod01","localPos":[0,-1,0],"localRot":[0,0,0],"ftor":true,"sol":false}.
		return string.Format(@"""a{0}"":{{""config"":""pod01"",""localPos"":[{0}],""localRot"":[0,0,0],""ftor"":{1},""sol"":{2}}}", pos, ftor ? "true" : "false", sol ? "true" : "false");
	}

	/// <summary>
	/// Flies the test design with the given attachment entries, the pod's config known to the
	/// loader, run until the pods that spawn on load are built.
	/// </summary>
	public static PlaneController Carrier(params string[] slots)
	{
		// The slots are joined with commas into one attachments object, which replaces the empty
		// one in Design.
		PlaneController carrier = TestGame.Fly("Lift 2 free", With(@"""attachments"":{" + string.Join(",", slots) + "}"));
		// The pod config is set only after Fly's own frames have run, so any pods that need it can
		// only be built in the frames that follow.
		PlaneLoader.Instance.SetConfig("pod01", new PlaneConfig { url = "pod01", name = "Pod", config = Pod });
		// Six frames give the spawn-on-load pods time to exist, so callers can read
		// attachments[i].controller straight away.
		Scenes.Frames(6);
		return carrier;
	}

	/// <summary>
	/// Where a world point shows on the main camera's screen.
	/// </summary>
	public static Vector3 ToScreen(Vector3 point)
	{
		Camera camera = Camera.main;
		// Undoing the camera's rotation after subtracting its position gives the point in camera
		// space, with z as its depth in front of the lens.
		Vector3 local = Quaternion.Inverse(camera.transform.rotation) * (point - camera.transform.position);
		// This is the focal length in pixels, taken from the vertical field of view. For example,
		// a 60° view on a 600-pixel-high screen gives 300 / tan 30° ≈ 519.6.
		float focal = Screen.height / 2f / Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad);
		// The perspective divide by local.z needs the point in front of the camera: at z of 0 it
		// divides by zero, and below 0 the result mirrors through the centre. The returned z is 0
		// because only x and y are used as mouse coordinates.
		return new Vector3(Screen.width / 2f + local.x / local.z * focal, Screen.height / 2f + local.y / local.z * focal, 0f);
	}

	/// <summary>
	/// An angle of 0 to 360 as one of -180 to 180.
	/// </summary>
	public static float Signed(float angle)
	{
		// For example, 270 becomes -90 and 180 stays 180. Values below 0 or above 360 pass through
		// unchanged.
		return angle > 180f ? angle - 360f : angle;
	}

	/// <summary>
	/// Compares after Signed, to two decimal places, so expected must lie in the signed range. For
	/// example, a local x of 351 is read as -9.
	/// </summary>
	public static void Angle(float expected, float actual)
	{
		Assert.Equal(expected, Signed(actual), 2);
	}
}

/// <summary>
/// Each test starts its own scene through TestGame, so state left by one test is only what
/// PlayerPrefs, saved configs and the shared service keep.
/// </summary>
public class FlightTests
{
	[Fact]
	public void SavedPlaneSpawnsAtSavedPoseAndWithoutOneTheMenuReturns()
	{
		// The rotation string "0,90,0" is read as Euler degrees, so the plane should face yaw 90.
		PlaneController plane = TestGame.Fly("Lift 2 free", TestGame.Design, "30,200,-100", "0,90,0");
		Assert.Equal("Tester", plane.name);
		Assert.True(Vector3.Distance(new Vector3(30, 200, -100), plane.transform.position) < 0.1f);
		Flight.Angle(90f, plane.transform.eulerAngles.y);

		// Start alone registers no config with the fresh scene's loader, and two frames later the
		// level has switched to Menu.
		TestGame.Start("Lift 2 free");
		Scenes.Frames(2);
		Assert.Equal("Menu", Application.loadedLevelName);

		// Where the decimal separator is a comma, the pose still reads back, also for the F1 respawn.
		CultureInfo culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
		// With a comma as the decimal separator, a culture-aware parse of "30.5" would read
		// wrongly, so this setup shows whether the pose strings are read independently of culture.
		culture.NumberFormat.NumberDecimalSeparator = ",";
		culture.NumberFormat.NumberGroupSeparator = ".";
		// The culture is process-wide for this thread and the tests share one process, so it must
		// be put back in the finally block.
		CultureInfo before = CultureInfo.CurrentCulture;
		CultureInfo.CurrentCulture = culture;
		try
		{
			// The .5 fractions make a culture-dependent parse visible; whole numbers would read
			// the same either way.
			Vector3 pose = new Vector3(30.5f, 200, -100.5f);
			plane = TestGame.Fly("Lift 2 free", TestGame.Design, "30.5,200,-100.5", "0,90,0");
			Assert.True(Vector3.Distance(pose, plane.transform.position) < 0.1f);
			TestGame.Tap(KeyCode.F1);
			Scenes.Frames(1);
			// The F1 respawn becomes the second controller. After one frame it may have moved a
			// little, hence the looser 0.5 tolerance.
			Assert.True(Vector3.Distance(pose, AirTrafficController.Instance.controllers[1].transform.position) < 0.5f);
		}
		finally
		{
			CultureInfo.CurrentCulture = before;
		}
	}

	[Fact]
	public void KeysMoveEngineControlSurfacesAndBrakes()
	{
		// The test design with an elevator, a rudder fin and a wheel.
		PlaneController plane = TestGame.Fly("Lift 2 free", Flight.With(@"""wing tail"":{""type"":3,""width"":3,""height"":0.2,""depth"":1,""aileronSize"":0.3,""mass"":15,""cog"":[0,0,0],""localPos"":[0,0,-3],""localRot"":[0,0,0],""breakable"":true},
			""wing fin"":{""type"":4,""width"":1.5,""height"":0.2,""depth"":1,""aileronSize"":0.3,""mass"":10,""cog"":[0,0,0],""localPos"":[0,1,-3],""localRot"":[0,0,90],""breakable"":true},
			""landingGear wheel"":{""height"":1,""mass"":20,""cog"":[0,0,0],""localPos"":[0,-0.5,0],""localRot"":[0,0,0],""breakable"":true},""attachments"":{}"));
		// All five keys are held together for five frames. W raises the throttle, the arrows and
		// Comma move the surfaces, and Space applies the brake.
		foreach (KeyCode key in new[] { KeyCode.W, KeyCode.UpArrow, KeyCode.LeftArrow, KeyCode.Comma, KeyCode.Space })
			Engine.PressKey(key);
		Scenes.Frames(5);

		Assert.Equal(1f, plane.powerplants[0].throttle, 4);
		// Pitch starts at -10 and rises by 0.2 a frame; the elevator takes it with the opposite sign.
		Flight.Angle(9f, plane.tailElevator[0].transform.localEulerAngles.x);
		// The roll input has reached 1 after five frames, and the two ailerons take it with
		// opposite signs.
		Flight.Angle(1f, plane.leftAileron[0].transform.localEulerAngles.x);
		Flight.Angle(-1f, plane.rightAileron[0].transform.localEulerAngles.x);
		// The rudder shows the yaw from Comma, also at 1 after five frames.
		Flight.Angle(1f, plane.rudder[0].transform.localEulerAngles.x);
		// Holding Space puts a brake torque of 2000 on the wheel.
		Assert.Equal(2000f, plane.landingGear[0].wheel.brakeTorque);
	}

	[Fact]
	public void AileronsBankThePlane()
	{
		// The engine at the centre of gravity: the plane settles into level flight.
		PlaneController plane = TestGame.Fly("Lift 2 free", TestGame.Design.Replace("[0,0,2.5]", "[0,0,0]"));
		Engine.PressKey(KeyCode.W);
		// A hundred and fifty frames of full throttle let the plane settle, and its roll (Euler z)
		// must then read 0 to two decimals.
		Scenes.Frames(150);
		Flight.Angle(0f, plane.transform.eulerAngles.z);

		Engine.PressKey(KeyCode.LeftArrow);
		Scenes.Frames(50);
		// A positive z after LeftArrow shows the ailerons roll the plane to that side.
		Assert.True(Flight.Signed(plane.transform.eulerAngles.z) > 5f);
	}

	[Fact]
	public void PartForcesCentreOfGravityDensityAndWindActOnTheBody()
	{
		PlaneController plane = TestGame.Fly("Lift 2 free");
		Environment environment = Environment.Instance;
		// A 5 m/s wind along +x is set by hand, so the plane has a known sideways push to show in
		// its velocity.
		environment.windVelocity = new Vector3(5f, 0f, 0f);
		Engine.PressKey(KeyCode.W);
		Scenes.Frames(50);

		// 100 (fuselage) + 40 + 40 (wings) + 80 (engine) = 260 kg.
		Assert.Equal(260f, plane.rigidbody.mass);
		// Only the engine sits off-centre: 80 kg at z 2.5 gives 200 / 260 ≈ 0.769.
		Assert.Equal(200f / 260f, plane.centerOfGravity.localPosition.z, 3);
		// The total weight is mass times -9.81, giving about -2550.6.
		Assert.Equal(-9.81f * 260f, plane.totalWeight.y, 1);
		Powerplant engine = plane.powerplants[0];
		Assert.Equal(3000f * 0.8f * engine.altitudeEfficiency, plane.totalThrust.z, 1);
		Assert.True(plane.totalLift.y > 0f);
		// Each part must sample density and wind at its own position, not at the plane's centre.
		foreach (PlaneComponent part in plane.components)
		{
			Assert.Equal(environment.CalculateAirDensity(part.transform.position), part.airDensity, 3);
			Assert.True(Vector3.Distance(environment.CalculateWindVelocity(part.transform.position), part.windVelocity) < 0.01f);
		}
		// Only the wind's drag pushes the plane sideways.
		Assert.True(plane.velocity.x > 0.05f);

		// A wingless body with its engine at idle, once fast, falls slower than free fall.
		string design = TestGame.Design;
		// Both wings lie between "wing left" and the engine entry. Cutting up to "powerplant"
		// removes the two wings and keeps the fuselage and the engine.
		int wings = design.IndexOf(@"""wing left""");
		plane = TestGame.Fly("Lift 2 free", design.Remove(wings, design.IndexOf(@"""powerplant") - wings), "0,3000,-400");
		// At 0.02 s a frame, 500 frames are ten seconds of falling from 3000, long enough to be
		// fast.
		Scenes.Frames(500);
		float speed = plane.velocity.magnitude;
		Scenes.Frames(50);
		// Over the next second, free fall would add about 9.81 m/s. A gain of 1 to 9.5 shows drag
		// slowing the fall without stopping it.
		Assert.InRange(plane.velocity.magnitude - speed, 1f, 9.5f);
	}

	[Fact]
	public void HudShowsHeightsWindAndStall()
	{
		// Seeding Random makes the wind in this non-free level the same on every run.
		Random.InitState(0);
		PlaneController plane = TestGame.Fly("Lift 2");
		FlightUI ui = TestGame.Find<FlightUI>();
		Engine.PressKey(KeyCode.W);
		bool stalled = false;
		for (int i = 0; i < 60; i++)
		{
			Scenes.Frames(1);
			bool any = plane.components.Exists(c => c.wing != null && c.wing.isStalled);
			// The stall marker must match the wings on every frame, both when it shows and when it
			// is hidden.
			Assert.Equal(any, ui.stallObj.activeSelf);
			stalled |= any;
		}
		Assert.True(stalled);
		// The labels show whole numbers rounded down, so a plane at 119.8 shows "119".
		Assert.Equal(Mathf.FloorToInt(plane.altitudeSea).ToString(), ui.altSeaLabel.text);
		Assert.Equal(Mathf.FloorToInt(plane.altitudeGround).ToString(), ui.altGroundLabel.text);
		Assert.Equal(string.Format("{0:0}", Environment.Instance.CalculateWindVelocity(plane.transform.position).magnitude), ui.windLabel.text);
		// The wind label must show a speed other than 0, so a level with no wind would fail this
		// test.
		Assert.NotEqual("0", ui.windLabel.text);
	}

	[Fact]
	public void FollowCameraTrailsAndCSwitchesToAnOrbitThatZoomsAndTurns()
	{
		PlaneController plane = TestGame.Fly("Lift 2 free");
		AirTrafficController traffic = AirTrafficController.Instance;
		Scenes.Frames(2);
		Assert.Same(traffic.flyCamera.GetComponent<Camera>(), Camera.main);
		// Zero decimal places makes this a check that the follow camera trails at about 50 from
		// the centre of gravity.
		Assert.Equal(50f, Vector3.Distance(traffic.flyCamera.transform.position, plane.centerOfGravity.position), 0);

		TestGame.Tap(KeyCode.C);
		Transform orbit = traffic.orbitCamera.transform;
		Assert.Same(traffic.orbitCamera.GetComponent<Camera>(), Camera.main);
		Assert.Equal(10f, Vector3.Distance(orbit.position, plane.centerOfGravity.position), 3);
		// A scroll of 4 brings the orbit in from 10 to 6.
		Engine.Scroll(4f);
		Scenes.Frames(1);
		Assert.Equal(6f, Vector3.Distance(orbit.position, plane.centerOfGravity.position), 3);
		Quaternion before = orbit.rotation;
		// The mouse is pressed at the start point a frame before it moves, so the 40-pixel drag
		// that follows is measured from there.
		Engine.SetMouse(new Vector3(100, 700, 0));
		Engine.PressKey(KeyCode.Mouse0);
		Scenes.Frames(1);
		Engine.SetMouse(new Vector3(140, 700, 0));
		Scenes.Frames(5);
		Engine.ReleaseKey(KeyCode.Mouse0);
		Assert.True(Quaternion.Angle(before, orbit.rotation) > 20f);

		// A second C switches back to the follow camera.
		TestGame.Tap(KeyCode.C);
		Assert.Same(traffic.flyCamera.GetComponent<Camera>(), Camera.main);
	}

	[Fact]
	public void ShiftDigitSpawnsDigitReleasesAndPAndOHandleAll()
	{
		// The first slot spawns on load and restarts its engine on release; the second does
		// neither, so it starts empty.
		PlaneController carrier = Flight.Carrier(Flight.Slot("0,-1,0", true, true), Flight.Slot("0,-1,-2", false, false));
		Attachment first = carrier.attachments[0], second = carrier.attachments[1];
		Assert.Same(carrier, first.controller.attachedTo);
		// A hanging pod has no rigidbody of its own. Its 40 kg is added to the carrier, giving 260
		// + 40 = 300.
		Assert.Null(first.controller.rigidbody);
		Assert.Equal(300f, carrier.rigidbody.mass);
		Assert.Null(second.controller);

		// Nothing hangs at 2 yet: nothing to release.
		TestGame.Tap(KeyCode.Alpha2);
		Assert.Null(second.controller);
		// Shift held while tapping 2 spawns a pod into the second slot, because digits count slots
		// from 1.
		Engine.PressKey(KeyCode.LeftShift);
		TestGame.Tap(KeyCode.Alpha2);
		Engine.ReleaseKey(KeyCode.LeftShift);
		Scenes.Frames(3);
		Assert.Same(carrier, second.controller.attachedTo);

		PlaneController dropped = first.controller;
		// Tapping 1 releases the first slot. The pod gets its own rigidbody and, with ftor set,
		// full throttle.
		TestGame.Tap(KeyCode.Alpha1);
		Assert.Null(first.controller);
		Assert.Null(dropped.attachedTo);
		Assert.NotNull(dropped.rigidbody);
		Assert.Equal(1f, dropped.currentThrottle);

		PlaneController other = second.controller;
		// O releases every slot. The second pod was set up without ftor, so its throttle stays 0.
		TestGame.Tap(KeyCode.O);
		Assert.NotNull(other.rigidbody);
		Assert.Equal(0f, other.currentThrottle);

		// P respawns all slots, and both are hanging again after six frames.
		TestGame.Tap(KeyCode.P);
		Scenes.Frames(6);
		Assert.Same(carrier, first.controller.attachedTo);
		Assert.Same(carrier, second.controller.attachedTo);
	}

	[Fact]
	public void TabHandsControlOnAndAFlownPodLetsItselfGo()
	{
		// Both slots spawn on load, so the controller list holds the carrier and two pods.
		PlaneController carrier = Flight.Carrier(Flight.Slot("0,-1,0", false, true), Flight.Slot("0,-1,-2", false, true));
		AirTrafficController traffic = AirTrafficController.Instance;
		Assert.Equal(3, traffic.controllers.Count);

		// Tab moves input and the follow camera to the first pod, and the carrier stops taking
		// input.
		TestGame.Tap(KeyCode.Tab);
		PlaneController first = traffic.currentController;
		Assert.Same(carrier.attachments[0].controller, first);
		Assert.True(first.processInput);
		Assert.False(carrier.processInput);
		Assert.Same(first, traffic.flyCamera.controller);
		// Tapping LeftShift while flying the first pod detaches it from the carrier.
		TestGame.Tap(KeyCode.LeftShift);
		Assert.Null(first.attachedTo);

		TestGame.Tap(KeyCode.Tab);
		PlaneController second = traffic.currentController;
		// It carries nothing, so 1 lets the flown pod itself go.
		TestGame.Tap(KeyCode.Alpha1);
		Assert.Null(second.attachedTo);
		Assert.NotNull(second.rigidbody);

		// A third Tab hands control back to the carrier.
		TestGame.Tap(KeyCode.Tab);
		Assert.Same(carrier, traffic.currentController);
	}

	[Fact]
	public void F1RespawnsF11OpensTheEditorEscapeLeavesForTheMenu()
	{
		PlaneController plane = TestGame.Fly("Lift 2 free");
		// Twenty frames without throttle let the first plane sink, so it can be told apart from
		// the respawn at 120.
		Scenes.Frames(20);
		TestGame.Tap(KeyCode.F1);
		Scenes.Frames(3);
		AirTrafficController traffic = AirTrafficController.Instance;
		Assert.Equal(2, traffic.controllers.Count);
		PlaneController respawned = traffic.controllers[1];
		Assert.Equal(4, respawned.components.Count);
		// The respawn appears at the passage pose, (0, 120, -400), with all four parts.
		Assert.True(Vector3.Distance(new Vector3(0, 120, -400), respawned.transform.position) < 0.5f);
		Assert.True(plane.transform.position.y < 119f);

		// F11 opens the editor with the flown design, whose four parts are ready one frame later.
		TestGame.Tap(KeyCode.F11);
		Assert.Equal("Build", Application.loadedLevelName);
		Scenes.Frames(1);
		Assert.Equal(4, BuildController.Instance.planeController.components.Count);

		TestGame.Fly("Lift 2 free");
		TestGame.Tap(KeyCode.Escape);
		Assert.Equal("Menu", Application.loadedLevelName);
	}

	[Fact]
	public void F2HidesTheDebugLines()
	{
		PlaneController plane = TestGame.Fly("Lift 2 free");
		Scenes.Frames(1);
		// The second part carries a wing, and its weight line is shown by default.
		Wing wing = plane.components[1].wing;
		Assert.True(wing.weightRenderer.gameObject.activeSelf);

		TestGame.Tap(KeyCode.F2);
		Assert.False(plane.debugVelocity);
		Assert.False(wing.debugLift);
		Assert.False(wing.weightRenderer.gameObject.activeSelf);
	}

	[Fact]
	public void ClickedPartBreaksOffAndFliesOnAsAWreck()
	{
		PlaneController plane = TestGame.Fly("Lift 2 free");
		Engine.PressKey(KeyCode.W);
		Scenes.Frames(30);
		// A click near the top-left corner hits only sky, so no part breaks.
		Engine.SetMouse(new Vector3(5, Screen.height - 5, 0));
		TestGame.Tap(KeyCode.Mouse0);
		Assert.Equal(4, plane.components.Count);

		PlaneComponent wing = plane.components[1];
		// The click targets a point 1.5 out along the wing's local x, so the ray hits the wing
		// rather than the fuselage.
		Engine.SetMouse(Flight.ToScreen(wing.transform.TransformPoint(new Vector3(-1.5f, 0f, 0f))));
		Vector3 velocity = plane.velocity;
		TestGame.Tap(KeyCode.Mouse0);
		Assert.Equal(3, plane.components.Count);
		Assert.True(wing.isBroken);
		// The broken wing flies on under its own controller, which is kept with the wrecks.
		Assert.Contains(wing.controller, AirTrafficController.Instance.dumbControllers);
		Scenes.Frames(1);
		// The wreck starts with the plane's velocity, within 1 m/s after a frame.
		Assert.True(Vector3.Distance(velocity, wing.controller.rigidbody.velocity) < 1f);
	}

	[Fact]
	public void HoldingHShowsTheControls()
	{
		TestGame.Fly("Lift 2 free");
		ControlsMenu menu = TestGame.Find<ControlsMenu>();
		Engine.PressKey(KeyCode.H);
		Scenes.Frames(1);
		Assert.True(menu.controlsObj.activeSelf);
		Engine.ReleaseKey(KeyCode.H);
		Scenes.Frames(1);
		Assert.False(menu.controlsObj.activeSelf);
	}

	[Fact]
	public void WindTurnsChangesSpeedAndGusts()
	{
		// The seed makes the 300 frames of wind repeat, so the spread, turn and gust checks are
		// stable.
		Random.InitState(0);
		TestGame.Fly("Lift 2");
		Environment environment = Environment.Instance;
		Vector3 start = environment.windVelocity;
		float least = float.MaxValue, most = 0f, turn = 0f;
		bool gust = false;
		for (int i = 0; i < 300; i++)
		{
			Scenes.Frames(1);
			least = Mathf.Min(least, environment.windVelocity.magnitude);
			most = Mathf.Max(most, environment.windVelocity.magnitude);
			// The turn is measured against the starting direction, not from one frame to the next.
			turn = Mathf.Max(turn, Vector3.Angle(start, environment.windVelocity));
			gust |= environment.isGusting;
		}
		Assert.True(most - least > 2f);
		Assert.True(turn > 10f);
		Assert.True(gust);
	}

	[Fact]
	public void EnteringAChunkJoinsItAndMakesItTheOrigin()
	{
		// Spawning at z 470 puts the plane in the fifth chunk.
		PlaneController plane = TestGame.Fly("Lift 2 free", TestGame.Design, "0,120,470");
		ChunkController chunks = ChunkController.Instance;
		Assert.Same(chunks.chunks[4].transform, plane.transform.parent);
		Engine.PressKey(KeyCode.W);
		Scenes.Frames(200);

		// After flying forward, the plane is parented to the eighth chunk, and that chunk becomes
		// the origin.
		Assert.Same(chunks.chunks[7].transform, plane.transform.parent);
		Assert.Same(chunks.chunks[7], chunks.zeroChunk);
		Assert.Equal(Vector3.zero, chunks.chunks[7].transform.position);
		// Positions are now measured from the new origin, so z falls between -500 and -450 rather
		// than beyond 470.
		Assert.InRange(plane.transform.position.z, -500f, -450f);
		// Crossing into the new chunk must break no part.
		Assert.Equal(4, plane.components.Count);
	}

	[Fact]
	public void WheelRestsOnTheGround()
	{
		// The wheel sits at the plane's origin, and the plane is spawned 1.2 above the ground.
		PlaneController plane = TestGame.Fly("Lift 2 free", Flight.With(@"""landingGear wheel"":{""height"":1,""mass"":20,""cog"":[0,0,0],""localPos"":[0,0,0],""localRot"":[0,0,0],""breakable"":true},""attachments"":{}"), "0,1.2,0");
		Scenes.Frames(2);
		LandingGear gear = plane.landingGear[0];
		// The ground's top is at 0: the mesh sits a radius above it, off its own spot by the wheel.
		Assert.Equal(gear.wheel.radius, gear.wheelMesh.transform.position.y, 4);
		// The wheel transform sits lower than the mesh, so the wheel is not resting on its own
		// spot.
		Assert.True(gear.wheel.transform.position.y < gear.wheel.radius);
	}

	[Fact]
	public void ThrottleStopsAtIdleBeforeGoingIntoReverse()
	{
		PlaneController plane = TestGame.Fly("Lift 2 free");
		// Ten frames of PageUp fill the throttle to 1.
		Engine.PressKey(KeyCode.PageUp);
		Scenes.Frames(10);
		Engine.ReleaseKey(KeyCode.PageUp);
		Assert.Equal(1f, plane.currentThrottle);
		// S brings the throttle down to 0 and stops there, not going into reverse even while held.
		Engine.PressKey(KeyCode.S);
		Scenes.Frames(10);
		Assert.Equal(0f, plane.currentThrottle);
		Engine.ReleaseKey(KeyCode.S);
		Scenes.Frames(1);

		// Only PageDown, pressed after S has been released, goes past idle to -1.
		Engine.PressKey(KeyCode.PageDown);
		Scenes.Frames(10);
		Engine.ReleaseKey(KeyCode.PageDown);
		Scenes.Frames(1);
		Assert.Equal(-1f, plane.currentThrottle);
		Assert.True(plane.powerplants[0].power.z < 0f);
		FlightUI ui = TestGame.Find<FlightUI>();
		// The slider shows the size of the throttle, 1. Red marks the throttle as being in
		// reverse.
		Assert.Equal(1f, ui.throttleSlider.value);
		Assert.Equal(Color.red, ui.throttleSprite.color);
	}

	[Fact]
	public void YawAndRollRecentreWhenLetGoWhilePitchHolds()
	{
		PlaneController plane = TestGame.Fly("Lift 2 free");
		KeyCode[] keys = { KeyCode.Period, KeyCode.RightArrow, KeyCode.UpArrow };
		foreach (KeyCode key in keys)
			Engine.PressKey(key);
		// Yaw and roll move by 0.2 a frame, so ten frames give -2. Pitch rises from -10 to -8 at
		// the same rate.
		Scenes.Frames(10);
		Assert.Equal(-2f, plane.currentYaw, 4);
		Assert.Equal(-2f, plane.currentRoll, 4);
		Assert.Equal(-8f, plane.currentPitch, 4);
		foreach (KeyCode key in keys)
			Engine.ReleaseKey(key);
		Scenes.Frames(1);
		// Once let go, yaw returns at 0.4 a frame: -2 becomes -1.6.
		Assert.Equal(-1.6f, plane.currentYaw, 4);
		Scenes.Frames(5);
		// Four more steps of 0.4 reach 0, and the value is clamped there rather than overshooting.
		Assert.Equal(0f, plane.currentYaw);
		Assert.Equal(0f, plane.currentRoll);
		Assert.Equal(-8f, plane.currentPitch, 4);

		Engine.PressKey(KeyCode.Comma);
		// At 0.2 a frame, 160 frames would reach 32, but yaw stops at the design's maxYaw of 30.
		Scenes.Frames(160);
		Assert.Equal(30f, plane.currentYaw);
	}

	[Fact]
	public void BreakChanceIsNoneBelow20AndCertainFrom150()
	{
		PlaneController plane = TestGame.Fly("Lift 2 free");
		PlaneComponent body = plane.components[0];
		// The seed fixes the random draws in Calculate, so the count at 30 repeats from run to
		// run.
		Random.InitState(5);
		Assert.Equal(0, Breaks(body, 19.9f));
		Assert.Equal(200, Breaks(body, 150.5f));
		// At 30 about one in five.
		Assert.InRange(Breaks(body, 30f), 20, 60);
	}

	/// <summary>
	/// How many of 200 velocity samples that change by the given amount start a break.
	/// </summary>
	static int Breaks(PlaneComponent part, float change)
	{
		// A velocity change is faked for each sample: prevPosition sits change × 0.02 behind along
		// z, and Calculate runs with a 0.02 s step. For example, with a change of 30, the offset
		// is 0.6, and 0.6 / 0.02 gives 30.
		int count = 0;
		for (int i = 0; i < 200; i++)
		{
			// The pending flag and local velocity are reset on every sample, so each one starts
			// from rest and is counted on its own.
			part.isBreakPending = false;
			part.localVelocity = Vector3.zero;
			part.prevPosition = part.transform.position - new Vector3(0f, 0f, change * 0.02f);
			part.Calculate(0.02f);
			if (part.isBreakPending)
				count++;
		}
		return count;
	}

	[Fact]
	public void WindIsAQuarterAtTheGroundAndGrowsWithHeightUpTo10000()
	{
		TestGame.Start("Lift 2 free");
		Environment environment = Environment.Instance;
		// With a base wind of 4, the expected speeds fit 4 × (0.25 + 0.75 × h / 1000). Height 0
		// gives 1, 500 gives 2.5, 1000 gives 4 and 10000 gives 31. Heights below 0 are held at the
		// ground value and heights above 10000 at the top value.
		environment.windVelocity = new Vector3(0f, 0f, 4f);
		float[] heights = { -50f, 0f, 500f, 1000f, 10000f, 20000f };
		float[] speeds = { 1f, 1f, 2.5f, 4f, 31f, 31f };
		for (int i = 0; i < heights.Length; i++)
			Assert.Equal(speeds[i], environment.CalculateWindVelocity(new Vector3(0f, heights[i], 0f)).z, 3);
	}

	[Fact]
	public void AirDensityFallsThroughTheTroposphereAndIsOneOutsideIt()
	{
		TestGame.Start("Lift 2 free");
		Environment environment = Environment.Instance;
		// Density falls from 1.225 near the ground to 0.736 at 5000.
		Assert.Equal(1.225f, environment.CalculateAirDensity(new Vector3(0f, 1f, 0f)), 3);
		Assert.Equal(0.736f, environment.CalculateAirDensity(new Vector3(0f, 5000f, 0f)), 3);
		// Heights below 0 and at 12000 both give exactly 1.
		Assert.Equal(1f, environment.CalculateAirDensity(new Vector3(0f, -10f, 0f)));
		Assert.Equal(1f, environment.CalculateAirDensity(new Vector3(0f, 12000f, 0f)));
	}

	[Fact]
	public void ReleasedAttachmentKeepsTheCarriersVelocity()
	{
		PlaneController carrier = Flight.Carrier(Flight.Slot("0,-1,0", false, true));
		Engine.PressKey(KeyCode.W);
		Scenes.Frames(30);
		PlaneController pod = carrier.attachments[0].controller;
		// The release hands the pod the carrier's velocity on the same call, before any frame
		// runs.
		Assert.True(carrier.ReleaseAttachment(0));
		Assert.True(carrier.velocity.magnitude > 5f);
		Assert.Equal(carrier.velocity, pod.rigidbody.velocity);
		Scenes.Frames(1);
		// After a frame the masses split again: the pod is 30 + 10 = 40 kg and the carrier is back
		// to 260.
		Assert.Equal(40f, pod.rigidbody.mass);
		Assert.Equal(260f, carrier.rigidbody.mass);
	}
}
