/*
 * Serializable record placing an attached plane: its pose, its config, and its spawn and throttle
 * flags.
 */
using UnityEngine;

[System.Serializable]
public class Attachment
{
	public Vector3 position;
	public Quaternion rotation;
	public bool fullThrottleOnRelease = false;
	public string planeConfig = string.Empty;
	public bool spawnOnLoad = true;
	public PlaneController controller;
}
