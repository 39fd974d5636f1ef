/*
 * A short-lived punch object: it drifts forward, checks once for hits, fades out and destroys
 * itself. Do applies a force and a freeze to other players within the sphere, marks teacher hits
 * and reports severity 6 for hitting the teacher or 4 otherwise to Main.PlayerDidBad.
 */
using UnityEngine;
using DG.Tweening;

namespace BraraVan {
	public class Punch : MonoBehaviour {
		public SphereCollider sphere;
		public float duration = 0.25f;
		public float speed = 8;
		public float freezeTime = 2;
		public float force = 20;
		private Vector3 velocity = Vector3.zero;

		private void Update() {
			// The punch moves along its facing plus 20% of the puncher's velocity, so it keeps up
			// with a running player.
			transform.Translate((transform.forward + velocity) * Time.deltaTime * speed, Space.World);
		}

		public void Do(Rigidbody puncher, Player byPlayer) {
			Renderer r = gameObject.GetComponentInChildren<Renderer>();
			Color fromColor = r.material.color;
			fromColor.a = 0;
			DOTween.To(() => r.material.color, val => r.material.color = val, fromColor, duration).SetEase(Ease.InQuad).OnComplete(() => Destroy(gameObject));
			velocity = puncher.velocity * 0.2f;
			bool hit = false;
			bool hitTeacher = false;
			foreach (Collider col in Physics.OverlapSphere(sphere.transform.position, sphere.radius)) {
				Rigidbody body = col.attachedRigidbody;
				// The puncher's own body is skipped. A player that is already frozen returns false
				// from GetPunched, so a second collider on the same body does not count again.
				if (body != null && body != puncher) {
					Player player = body.GetComponent<Player>();
					if (player != null) {
						if (player.GetPunched(transform.forward * force, puncher.GetComponent<Player>(), freezeTime)) {
							hit = true;
						}
					} else if (body.GetComponent<Teacher>() != null) {
						hitTeacher = true;
						hit = true;
					}
				}
			}
			if (hit) {
				Main.inst.sndHitOuch.Play();
				Main.inst.PlayerDidBad(byPlayer, hitTeacher ? 6 : 4);
			} else {
				Main.inst.sndHitFail.Play();
			}
		}
	}
}
