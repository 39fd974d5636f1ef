using UnityEngine;
using System.Collections.Generic;
using BraraVan.Base;

namespace BraraVan {
	/// <summary>
	/// A player's cauldron. It keeps the reagents that the task needs; the first cauldron that
	/// holds the whole task makes the potion and ends the round.
	/// </summary>
	public class Cauldron : MonoBehaviour {
		private List<int> kept = new List<int>();

		private void OnTriggerEnter(Collider other) {
			Player player = other.GetComponent<Player>();
			if (player != null) player.SetCauldron(this);
		}

		private void OnTriggerExit(Collider other) {
			Player player = other.GetComponent<Player>();
			if (player != null) player.UnsetCauldron(this);
		}

		public int TaskCompleted() {
			return kept.Count;
		}

		public void Take(Collectible coll, Player byPlayer) {
			Main main = Main.inst;
			Player owner = System.Array.Find(main.players, p => p.myCauldron == this);
			if (coll.type == Collectible.Type.Bomb) {
				byPlayer.AddScore(owner == byPlayer ? main.pointsPlantBombAtSelf : main.pointsPlantBombAtOther);
				Effect(main.effectPrefabCauldronBomb, main.sndBomb);
				foreach (int index in kept) {
					main.SpawnIngredient(index, transform, PopMode.Cauldron);
				}
				kept.Clear();
			} else if (IsNeeded(coll.prefabIndex)) {
				kept.Add(coll.prefabIndex);
				if (owner == byPlayer) {
					owner.AddScore(main.pointsAddCorrectAtSelf);
				} else {
					byPlayer.AddScore(main.pointsAddCorrectAtOther);
				}
				Effect(main.effectPrefabCauldronGood, main.sndIngredientRight);
			} else {
				owner.AddScore(owner == byPlayer ? main.pointsAddWrongAtSelf : main.pointsAddWrongByOther);
				Effect(main.effectPrefabCauldronBad, main.sndIngredientFail);
			}
			Destroy(coll.gameObject);
			if (TaskCompleted() == main.taskCount) {
				main.sndPotionMade.Play(transform.position);
				main.End();
			}
		}

		private bool IsNeeded(int prefabIndex) {
			// A reagent is needed while the task lists it more often than the cauldron holds it.
			return Main.inst.curTask.FindAll(i => i == prefabIndex).Count > kept.FindAll(i => i == prefabIndex).Count;
		}

		private void Effect(GameObject prefab, Sound snd) {
			Instantiate(prefab, transform.position, transform.rotation);
			snd.Play(transform.position);
		}
	}
}
