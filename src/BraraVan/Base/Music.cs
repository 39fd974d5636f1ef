using UnityEngine;
using DG.Tweening;

namespace BraraVan.Base {
	/// <summary>
	/// One looping music source; a new clip takes over with a fade.
	/// </summary>
	public static class Music {
		private static AudioSource source;

		/// <summary>
		/// Fades to clip at volume over fadeSeconds: a playing clip fades out in the first half and
		/// the new one in over the rest. A null clip fades to silence.
		/// </summary>
		public static void Play(AudioClip clip, float volume, float fadeSeconds) {
			if (source == null) {
				source = new GameObject("Music").AddComponent<AudioSource>();
				source.loop = true;
				source.volume = 0;
			}
			if (source.clip == clip) {
				Fade(volume, fadeSeconds);
				return;
			}
			float outSeconds = source.clip == null ? 0 : (clip == null ? fadeSeconds : fadeSeconds / 2);
			Fade(0, outSeconds).OnComplete(() => {
				source.clip = clip;
				if (clip == null) return;
				source.Play();
				Fade(volume, fadeSeconds - outSeconds);
			});
		}

		private static Tweener Fade(float volume, float seconds) {
			return DOTween.To(() => source.volume, val => source.volume = val, volume, seconds);
		}
	}
}
