/*
 * Reports an action by starting a web request whose query carries the game version and a plane
 * label.
 */
using UnityEngine;

public class Logger
{
	public const string LOG_PLAY = "http://www.lift-stats.example/lift/{0}/log_play.php?plane={1}";

	public static void LogPlay(string plane)
	{
		var www = new WWW(string.Format(LOG_PLAY, Constants.version, plane));
	}
}
