/*
 * Checks that a flown plane gains speed along its nose and shows it on the HUD, and that clicks in
 * the editor select the part under the pointer.
 */
using UnityEngine;
using Xunit;

public class PhysicsTests
{
	[Fact]
	public void FullThrottleGainsSpeedAlongTheNose()
	{
		PlaneController plane = TestGame.Fly("Lift 2 free");
		Assert.Equal(4, plane.components.Count);
		Engine.PressKey(KeyCode.W);
		Scenes.Frames(100);

		Assert.Equal(1f, plane.currentThrottle);
		// A hundred frames of full throttle must give more than 15 m/s along the nose.
		Assert.True(Vector3.Dot(plane.velocity, plane.transform.forward) > 15f);
		FlightUI ui = (FlightUI)Object.FindObjectOfType(typeof(FlightUI));
		Assert.Equal(Mathf.FloorToInt(plane.velocity.magnitude).ToString(), ui.speedLabel.text);
	}

	[Fact]
	public void ClickSelectsThePartUnderThePointerAndSkyLeavesIt()
	{
		TestGame.Start("Build");
		Scenes.Frames(1);
		BuildController build = BuildController.Instance;
		build.AddComponent(Scenes.fuselagePrefab);
		PlaneComponent fuselage = build.selectedComponent;
		TestGame.Tap(KeyCode.Escape);
		// Escape clears the selection, so the next click must reselect the part.
		Assert.Null(build.selectedComponent);

		Engine.SetMouse(new Vector3(Screen.width / 2, Screen.height / 2, 0));
		TestGame.Tap(KeyCode.Mouse0);
		Assert.Same(fuselage, build.selectedComponent);

		build.AddComponent(Scenes.wingPrefab);
		// The corner click lands on the newly added wing, so the selection is a Wing.
		Engine.SetMouse(new Vector3(5, Screen.height - 5, 0));
		TestGame.Tap(KeyCode.Mouse0);
		Assert.IsType<Wing>(build.selectedComponent);
	}
}
