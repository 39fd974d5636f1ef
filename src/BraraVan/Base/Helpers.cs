using UnityEngine;
using System.Collections.Generic;

namespace BraraVan.Base.Helpers {
	public static class Math {
		public static Vector3 Rotate(Vector3 v, Vector3 axis, float degrees) {
			return Quaternion.AngleAxis(degrees, axis) * v;
		}
	}

	public static class ListExtensions {
		/// <summary>
		/// A random element, or the default value of T when the list is empty.
		/// </summary>
		public static T GetRandomElement<T>(this List<T> list) {
			return list.Count == 0 ? default(T) : list[Random.Range(0, list.Count)];
		}
	}
}
