using UnityEngine;
using Xunit;

public class LevelTests
{
	[Fact]
	public void MagnetPullsPlanesInsideItsRadius()
	{
		PlaneController plane = TestGame.Fly("Lift 2");
		Environment.Instance.isWindy = false;
		Magnet magnet = TestGame.Find<Magnet>();
		magnet.transform.position = plane.centerOfGravity.position + new Vector3(100f, 0f, 0f);
		Scenes.Frames(11);
		// Half the strength at half the radius: 1000 on 260 kg, for ten steps of 0.02 s.
		Assert.Equal(1000f / 260f * 0.2f, plane.rigidbody.velocity.x, 2);

		// Beyond the radius; the last frame's pull still acts in the next step.
		magnet.transform.position += new Vector3(200f, 0f, 0f);
		Scenes.Frames(1);
		float speed = plane.rigidbody.velocity.x;
		Scenes.Frames(10);
		Assert.True(plane.rigidbody.velocity.x <= speed);
	}

	[Fact]
	public void GunFiresAtThePlaneInRangeAndPushesThePartItHits()
	{
		Random.InitState(1);
		PlaneController plane = TestGame.Fly("Lift 2", TestGame.Design, "0,100,-300");
		Environment.Instance.isWindy = false;
		Gun gun = TestGame.Find<Gun>();
		gun.firePower = 100000f;
		Scenes.Frames(60);
		Assert.True(gun.renderer.enabled);
		// The gun stands at (100, 0, -300): a hit pushes the plane away from it, towards -x.
		Assert.True(plane.velocity.x < -1f);
	}

	[Fact]
	public void SpawnerHoldsItsPlaneUntilTheTargetIsCloseThenLaunchesIt()
	{
		PlaneController plane = TestGame.Fly("Lift 2");
		PlaneSpawner spawner = TestGame.Find<PlaneSpawner>();
		// The scene took the last url before the test saved one.
		spawner.planeUrl = "tst01";
		Scenes.Frames(3);
		PlaneController own = spawner.planeObj.GetComponent<PlaneController>();
		Assert.NotSame(plane, own);
		Assert.True(own.inEditMode);
		Assert.Equal(spawner.spawnPoint.position, own.transform.position);
		Assert.False(spawner.lineRenderer.gameObject.activeSelf);

		// The plane is about 612 away; now that counts as close.
		spawner.fireDist = 700f;
		Scenes.Frames(1);
		Assert.False(own.inEditMode);
		Assert.Equal(1f, own.currentThrottle);
		Assert.True(spawner.lineRenderer.gameObject.activeSelf);
		Scenes.Frames(30);
		Assert.True(Vector3.Distance(spawner.spawnPoint.position, own.transform.position) > 1f);
		Assert.Equal(4, own.components.Count);
	}

	[Fact]
	public void SpawnerLeadsItsAimBySpeedAndRaisesItWithDistance()
	{
		PlaneController plane = TestGame.Fly("Lift 2");
		Engine.PressKey(KeyCode.W);
		Scenes.Frames(30);
		PlaneSpawner spawner = TestGame.Find<PlaneSpawner>();
		Vector3 velocity = plane.velocity;
		Assert.Equal(velocity.magnitude * 1.25f, spawner.leadDist, 3);
		Vector3 target = plane.centerOfGravity.position + velocity * 1.25f;
		target.y += (target - spawner.transform.position).magnitude * 0.035f;
		Assert.True(Vector3.Angle(target - spawner.transform.position, spawner.transform.forward) < 0.1f);
	}

	[Fact]
	public void TrapDropsItsBodyWhenAPlaneComesNear()
	{
		TestGame.Fly("Lift 2");
		ProximityTrap trap = TestGame.Find<ProximityTrap>();
		Scenes.Frames(5);
		Assert.True(trap.rigidbody.isKinematic);
		Assert.Equal(new Vector3(0f, 300f, 0f), trap.transform.position);

		// 130 above the plane at the passage.
		trap.transform.position = new Vector3(0f, 250f, -400f);
		Scenes.Frames(25);
		Assert.False(trap.rigidbody.isKinematic);
		Assert.True(trap.transform.position.y < 249f);
	}

	[Fact]
	public void TrainMovesAtItsSpeed()
	{
		TestGame.Fly("Lift 2");
		PlaneTrain train = TestGame.Find<PlaneTrain>();
		Vector3 start = train.transform.position;
		Scenes.Frames(50);
		Assert.True(Vector3.Distance(start + new Vector3(0f, 0f, 20f), train.transform.position) < 0.01f);
	}

	[Fact]
	public void LoggedFlightIsPlayedBackAPointASecond()
	{
		TestGame.Fly("Lift 2");
		LineRenderer line = TestGame.Find<FlightLogPlayback>().playbackLineRenderer;
		Scenes.Frames(52);
		// The rest of the line holds the latest point.
		Assert.Equal(new Vector3(0f, 120f, -400f), line.GetPosition(0));
		Assert.Equal(new Vector3(0f, 120f, -400f), line.GetPosition(5));

		Scenes.Frames(260);
		Vector3[] log = { new Vector3(0, 120, -400), new Vector3(0, 122, -350), new Vector3(0, 125, -300), new Vector3(20, 128, -250), new Vector3(40, 130, -200), new Vector3(60, 130, -150) };
		for (int i = 0; i < log.Length; i++)
			Assert.Equal(log[i], line.GetPosition(i));
	}
}
