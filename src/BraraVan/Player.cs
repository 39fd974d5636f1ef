/*
 * Drives one player from a Rewired input ID: movement, animation, carrying a reagent, punching and
 * its score display. Update reads the axes scaled by moveFactor, asks Main for the nearest reagent
 * and handles the held Action and Punch buttons. While the player is frozen, UpdateFreeze cuts
 * movement and blocks actions. Collectibles and cauldrons call back into CanGetCollectible,
 * SetCauldron and UnsetCauldron to keep curCollectible and curCauldron in sync.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using Rewired;

namespace BraraVan {
	public class Player : MonoBehaviour {
		[Header("Input")]
		public int inputPlayerID;
		
		[Header("Animation")]
		public Billboard billboard;
		public Anim[] anims;
		public TMPro.TextMeshPro scoreBoard;
		public TMPro.TextMeshPro reagentCountBoard;

		public GameObject punchPrefab;
		public GameObject freezeStars;
		public float punchSeconds = 0.75f;

		private Box2Creature crt;
		private Rewired.Player input;
		private Collectible nearCollectible;
		private Collectible curCollectible;
		private float showScore;
		private int realScore;
		private Cauldron curCauldron;
		private float punchTime = 0;
		private float freezeTime;
		private float moveFactor = 1;
		private Dictionary<string, Anim> animsByName = new Dictionary<string, Anim>();
		public Cauldron myCauldron;

		private void Awake() {
			animsByName = new Dictionary<string, Anim>(2);
			for (int i = 0; i < anims.Length; i++) {
				// The "run" and "idle" names must be present, because Update looks both up
				// directly.
				animsByName[anims[i].name] = anims[i];
			}
		}

		private void Start() {
			freezeStars.SetActive(false);
			crt = GetComponent<Box2Creature>();
			input = ReInput.players.GetPlayer(inputPlayerID);
		}

		public bool WasMoved() {
			return new Vector2(crt.rb.velocity.x, crt.rb.velocity.z).magnitude > 0.2f;
		}
		
		private void Update() {
			float vertical = input.GetAxis("Move Ver") * moveFactor;
			float horizontal = input.GetAxis("Move Hor") * moveFactor;
			crt.SetMoveAxes(vertical, horizontal);
			billboard.velocity = crt.rb.velocity;
			// A stick deflection above 0.1 on either axis counts as running.
			if (Mathf.Abs(vertical) > 0.1f || Mathf.Abs(horizontal) > 0.1f) {
				billboard.SetAnim(animsByName["run"], moveFactor);
			} else {
				billboard.SetAnim(animsByName["idle"], 1);
			}
			// The shown score moves toward the real score at 10 points per second, so a +10 reward
			// counts up over one second.
			showScore = Mathf.MoveTowards(showScore, realScore, Time.deltaTime * 10);
			string stars = "";
			for (int i = 0; i < myCauldron.TaskCompleted(); i++) {
				stars += "*";
			}
			reagentCountBoard.SetText(stars);
			scoreBoard.SetText(Mathf.FloorToInt(showScore).ToString());
			if (freezeTime > 0) UpdateFreeze();
			// Tips are only shown while the player's hands are empty.
			nearCollectible = Main.inst.GetNearestReagent(transform, curCollectible == null);
			if (Main.inst.ended) {
				if (input.GetButtonDown("Restart")) Main.inst.Restart();
				return;
			}
			// GetButton is true on every frame the button is held, so the actions repeat. Punching
			// is limited by punchTime.
			if (input.GetButton("Action")) {
				DoAction();
			}
			if (input.GetButton("Punch")) {
				DoPunch();
			}
		}
		
		private void FixedUpdate() {
			if (curCollectible != null) {
				// Each physics step moves the held reagent 20% of the way toward a point 1.5 units
				// above the player.
				curCollectible.transform.position = Vector3.Lerp(curCollectible.transform.position, transform.position + Vector3.up * 1.5f, .2f);
			}
		}

		private void UpdateFreeze() {
			freezeTime -= Time.deltaTime;
			// While freezeTime is 0.1 s or more, movement is 5% of normal. In the last 0.1 s it
			// ramps back up, for example freezeTime 0.05 gives 1 - 0.95*0.5 = 0.525.
			moveFactor = 1 - 0.95f * Mathf.Clamp01(freezeTime / 0.1f);
			freezeStars.transform.Rotate(0, 0, Time.deltaTime * 180, Space.Self);
			if (freezeTime <= 0) {
				freezeStars.SetActive(false);
				moveFactor = 1;
			}
		}

		public void AddScore(int i) {
			realScore += i;
		}
		
		public int GetScore() {
			return realScore;
		}
		
		private void DoAction() {
			if (freezeTime > 0) {
				return;
			}
			// A held reagent is only released if PutIntoCauldron accepts it; otherwise the nearby
			// reagent is offered collection.
			if (curCollectible != null && curCollectible.PutIntoCauldron(curCauldron, this)) {
				curCollectible = null;
			} else if (nearCollectible != null) {
				nearCollectible.CollectBy(this);
			}
		}
		
		private void DoPunch() {
			// While carrying a reagent, the punch button drops it instead of punching and still
			// starts the cooldown.
			if (curCollectible != null) {
				curCollectible.Drop();
				curCollectible = null;
				punchTime = Time.time + punchSeconds;
				return;
			}
			if (punchTime > Time.time || freezeTime > 0) return;
			punchTime = Time.time + punchSeconds;
			Quaternion rotate = Quaternion.FromToRotation(Vector3.forward, crt.targetForward);
			GameObject obj = (GameObject) Instantiate(punchPrefab, transform.position, rotate);
			Punch punch = obj.GetComponent<Punch>();
			punch.Do(crt.rb, this);
		}

		public bool GetPunched(Vector3 force, Player byPlayer, float time) {
			// A player who is already frozen ignores further punches and reports no hit.
			if (freezeTime > 0) return false;
			crt.rb.AddForce(force);
			Freeze(time);
			if (curCollectible != null) {
				curCollectible.Drop();
				curCollectible = null;
			}
			return true;
		}

		public void Freeze(float time) {
			// Keeps the longer of the new and the remaining freeze times, so a short freeze never
			// shortens a longer one.
			freezeTime = Mathf.Max(time, freezeTime);
			freezeStars.SetActive(true);
		}
		
		public bool CanGetCollectible(Collectible collectible) {
			if (curCollectible != null) {
				return false;
			}
			curCollectible = collectible;
			return true;
		}

		public void SetCauldron(Cauldron cauldron) {
			// The first cauldron set is kept until that same cauldron unsets it.
			if (curCauldron == null) curCauldron = cauldron;
		}

		public void UnsetCauldron(Cauldron cauldron) {
			if (curCauldron == cauldron) curCauldron = null;
		}

		public bool CanDropInCauldron(Cauldron cauldron) {
			return curCauldron == cauldron && curCollectible != null;
		}
	}
}
