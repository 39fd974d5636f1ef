using UnityEngine;

namespace BraraVan {
	/// <summary>
	/// A message shown above its messenger; display follows the messenger at height.
	/// </summary>
	public class Tip {
		public Transform messenger;
		public string message;
		public Transform display;
		public float height;
	}
}
