using UnityEngine;

namespace BraraVan {
	/// <summary>
	/// Shows the frames of an Anim on its Renderer and faces left or right by velocity.x.
	/// </summary>
	public class Billboard : MonoBehaviour {
		public Vector3 velocity;
		private Anim anim;
		private float speed;
		private float frame;
		private Renderer rend;

		private void Awake() {
			rend = GetComponent<Renderer>();
		}

		public void SetAnim(Anim anim, float speed) {
			// Another anim starts at its first frame; the same anim keeps running.
			if (this.anim != anim) {
				this.anim = anim;
				frame = 0;
			}
			this.speed = speed;
		}

		private void Update() {
			if (anim == null || anim.frames.Length == 0) return;
			rend.material.mainTexture = anim.frames[Mathf.FloorToInt(frame) % anim.frames.Length];
			frame += Time.deltaTime * anim.fps * speed;
			if (Mathf.Abs(velocity.x) > 0.1f) {
				Vector3 scale = transform.localScale;
				scale.x = velocity.x > 0 ? Mathf.Abs(scale.x) : -Mathf.Abs(scale.x);
				transform.localScale = scale;
			}
		}
	}
}
