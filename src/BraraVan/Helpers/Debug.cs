using UnityEngine;

namespace BraraVan.Helpers {
	public static class Debug {
		/// <summary>
		/// Writes a screenshot into folder, named by name and the date and time.
		/// </summary>
		public static void CreateScreenshot(string name, string folder) {
			System.IO.Directory.CreateDirectory(folder);
			Application.CaptureScreenshot(System.IO.Path.Combine(folder, name + System.DateTime.Now.ToString("_yyyy-MM-dd_HH-mm-ss-fff") + ".png"));
		}
	}
}
