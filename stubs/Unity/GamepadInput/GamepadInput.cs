// Stand-in for the GamepadInput plug-in: no pad is attached here, so every state is a pad at
// rest.
using System;
using UnityEngine;

namespace GamepadInput
{
	[Serializable]
	public class GamepadState
	{
		public Vector2 rightStickAxis;
		public Vector2 LeftStickAxis;
		public float RightTrigger, LeftTrigger;
		public bool RightShoulder, LeftShoulder, X;
		public bool UpClicked, DownClicked, BClicked, YClicked, BackClicked, StartClicked;
	}

	public static class GamePad
	{
		public enum Index
		{
			Any, One, Two, Three, Four
		}

		/// <summary>
		/// Sticks and triggers at zero, every button up.
		/// </summary>
		public static GamepadState GetState(Index controlIndex, bool raw)
		{
			return new GamepadState();
		}
	}
}
