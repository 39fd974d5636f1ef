using UnityEngine;
using DG.Tweening;

namespace BraraVan {
	/// <summary>
	/// A reagent or bomb that lies on a spawner or the floor, is carried by one player at a time and
	/// ends in a cauldron.
	/// </summary>
	public class Collectible : MonoBehaviour {
		public enum Type {
			Normal,
			Bomb
		}
		public Type type;
		public string desc;
		public float height = 0.5f;
		public int prefabIndex;
		// -1 when the collectible does not hold a spawner slot.
		public int spawnerIndex = -1;

		public void PutOutOfSnape() {
			transform.DOScale(.0001f, .3f).From().SetEase(Ease.OutBounce);
		}

		public void PutOutOfCauldron(Vector3 position) {
			transform.position = position;
			PutOutOfSnape();
		}

		public void CollectBy(Player player) {
			if (!player.CanGetCollectible(this)) return;
			Main.inst.Despawn(this);
			Main.inst.RegisterFreeSpawner(spawnerIndex);
			spawnerIndex = -1;
			Main.inst.sndIngredientTake.Play();
		}

		public void Drop() {
			RaycastHit hit;
			if (Physics.Raycast(transform.position, Vector3.down, out hit, 100, 1 << LayerMask.NameToLayer("Floor"))) {
				transform.position = hit.point + Vector3.up * height;
			}
			Main.inst.ReturnToCollectibles(this);
		}

		public bool PutIntoCauldron(Cauldron cauldron, Player player) {
			if (cauldron == null || !player.CanDropInCauldron(cauldron)) return false;
			cauldron.Take(this, player);
			return true;
		}
	}
}
