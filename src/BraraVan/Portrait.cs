/*
 * Cycles a private copy of the material through texes, showing texture i for a random time between
 * waitMin[i] and waitMax[i]. Both wait arrays need at least as many entries as texes; by default
 * the first texture stays 10–20 s and the second 2–4 s.
 */
using System.Collections;
using UnityEngine;

namespace BraraVan {
	public class Portrait : MonoBehaviour {
		public Material mat;
		public Texture2D[] texes;
		public float[] waitMin = { 10, 2 };
		public float[] waitMax = { 20, 4 };

		private IEnumerator Start() {
			mat = Instantiate(mat);
			GetComponent<Renderer>().material = mat;
			int index = 0;
			while (true) {
				mat.mainTexture = texes[index];
				yield return new WaitForSeconds(Random.Range(waitMin[index], waitMax[index]));
				index = (index + 1) % texes.Length;
			}
		}
	}
}
