using UnityEngine;

namespace BraraVan.Base {
	/// <summary>
	/// A sound effect that plays one of its clips at random.
	/// </summary>
	[System.Serializable]
	public class Sound {
		public AudioClip[] clips;
		public float volume = 1;

		public void Play() {
			Play(Vector3.zero);
		}

		public void Play(Vector3 position) {
			if (clips.Length == 0) return;
			AudioSource.PlayClipAtPoint(clips[Random.Range(0, clips.Length)], position, volume);
		}
	}
}
