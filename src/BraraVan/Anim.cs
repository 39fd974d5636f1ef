/*
 * A named run of frame textures with a playback rate that Billboard multiplies by its speed.
 */
using UnityEngine;

namespace BraraVan {
	[System.Serializable]
	public class Anim {
		public string name;
		public Texture2D[] frames;
		public float fps = 10;
	}
}
