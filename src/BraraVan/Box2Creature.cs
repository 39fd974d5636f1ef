using UnityEngine;

namespace BraraVan {
	/// <summary>
	/// Moves its Rigidbody on the floor plane by two input axes.
	/// </summary>
	public class Box2Creature : MonoBehaviour {
		public float speed = 5;
		public float steering = 0.2f;
		public Rigidbody rb;
		public Vector3 targetForward = Vector3.forward;
		private Vector3 move;

		private void Awake() {
			rb = GetComponent<Rigidbody>();
		}

		public void SetMoveAxes(float vertical, float horizontal) {
			move = new Vector3(horizontal, 0, vertical);
			if (move.sqrMagnitude > 0.0001f) targetForward = move.normalized;
		}

		private void FixedUpdate() {
			// Steers toward the wanted velocity instead of setting it, so a punch's force still
			// shows for a moment.
			Vector3 velocity = Vector3.Lerp(rb.velocity, move * speed, steering);
			velocity.y = rb.velocity.y;
			rb.velocity = velocity;
		}
	}
}
