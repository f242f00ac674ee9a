/*
 * Global static values: a version string and a physics scale factor.
 */
using UnityEngine;

public class Constants {

	public static string version = "0.1.2";

	public static float physicsScale = 1f;

}
