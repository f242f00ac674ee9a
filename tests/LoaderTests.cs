/*
 * Checks that PlaneLoader reads its spawn points from the JSON file beside the test binaries when
 * it wakes, and that an unknown name gives null.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class LoaderTests
{
	[Fact]
	public void PlaneLoaderReadsSpawnPointsInAwake()
	{
		Engine.Reset();
		GameObject go = new GameObject("PlaneLoader");
		// The object is inactive when the component is added, so spawnText can be set before Awake
		// runs on SetActive(true).
		go.SetActive(false);
		PlaneLoader loader = go.AddComponent<PlaneLoader>();
		loader.spawnText = new TextAsset(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data/spawnpoints.json")));
		go.SetActive(true);

		SpawnPoint passage = loader.GetSpawnPoint("passage");
		Assert.Equal(new Vector3(0, 120, -400), passage.position);
		Assert.Equal(new Vector3(0, 0, 0), passage.euler);
		Assert.Null(loader.GetSpawnPoint("nowhere"));
	}
}
