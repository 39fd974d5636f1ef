// Stand-in for Rewired: only the members that src/ calls, with host-only setters for the axes and
// one-frame button presses.
using System.Collections.Generic;
using UnityEngine;

namespace Rewired {
	public static class ReInput {
		public static PlayerHelper players { get; } = new PlayerHelper();

		public class PlayerHelper {
			Dictionary<int, Player> players = new Dictionary<int, Player>();

			public Player GetPlayer(int playerId) {
				if (!players.ContainsKey(playerId)) players[playerId] = new Player();
				return players[playerId];
			}
		}
	}

	public class Player {
		Dictionary<string, float> axes = new Dictionary<string, float>();
		Dictionary<string, int> pressed = new Dictionary<string, int>();

		public float GetAxis(string actionName) { return axes.TryGetValue(actionName, out float value) ? value : 0; }

		/// <summary>
		/// A button is held only during the frame it is pressed.
		/// </summary>
		public bool GetButton(string actionName) { return GetButtonDown(actionName); }

		public bool GetButtonDown(string actionName) { return pressed.TryGetValue(actionName, out int frame) && frame == Time.frameCount; }

		/// <summary>
		/// Host-only: holds the axis at value until it is set again.
		/// </summary>
		public void SetAxis(string actionName, float value) { axes[actionName] = value; }

		/// <summary>
		/// Host-only: presses the button during the next frame.
		/// </summary>
		public void Press(string actionName) { pressed[actionName] = Time.frameCount + 1; }
	}
}
