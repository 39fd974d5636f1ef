/*
 * Runs one round of the potion game as a single scene-wide instance reachable through inst.
 * CreateTask writes a random recipe on the blackboard and fills every reagent spawner. Update then
 * refills spawners that were reported free, one per frame, whenever the teacher check allows it.
 * GetNearestReagent, ShowTip and UnshowTip share the collectibles list and the tip dictionaries,
 * so players get "Take!" prompts above nearby reagents. End adds the completion bonus, picks the
 * top scorer and shows that player's win screen.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine.SceneManagement;
using BraraVan.Base;

namespace BraraVan {
	public class Main: MonoBehaviour {
		/// <summary>
		/// Awake destroys any earlier instance's whole GameObject before taking over, so only the
		/// newest Main stays alive.
		/// </summary>
		public static Main inst { get; private set; }
		public float reagentMinDist = 2;
		public int taskCount = 3;
		public float blubberTimeMin = 5;
		public float blubberTimeMax = 10;
		public GameObject tipPrefab;
		public Transform spawnReagents;
		public Collectible[] reagentPrefabs;
		public GameObject[] reagentQuads;
		public GameObject effectPrefabCauldronBomb;
		public GameObject effectPrefabCauldronGood;
		public GameObject effectPrefabCauldronBad;
		public TMPro.TextMeshPro blackboardText;
		public Teacher teacher;
		public Player[] players;
		
		[Header("Points")]
		public int pointsPlantBombAtSelf = 0;
		public int pointsPlantBombAtOther = 3;
		public int pointsAddCorrectAtSelf = 10;
		public int pointsAddCorrectAtOther = -5;
		public int pointsAddWrongAtSelf = -2;
		public int pointsAddWrongByOther = -1;
		public int pointsRewardCompletePotion = 10;
		
		[Header("Sounds")]
		public AudioClip music;
		public Sound sndBlubber;
		public Sound sndBomb;
		public Sound sndHitFail;
		public Sound sndHitOuch;
		public Sound sndIngredientFail;
		public Sound sndIngredientRight;
		public Sound sndIngredientTake;
		public Sound sndPotionMade;
		public Sound sndPotionWrite;
		public Sound sndWalk;
		
		[Header("UI")]
		public TMPro.TextMeshPro title;
		public bool ended { get; private set; }
		public GameObject[] screenWin;
		public Renderer background;
		public Color[] winColors;
		public Transform[] blackboardDummies;
		public List<int> curTask { get; private set; }
		
		/// <summary>
		/// Keyed by the object the tip floats above; ShowTip and UnshowTip keep at most one tip per
		/// key.
		/// </summary>
		private Dictionary<Transform, Tip> tips = new Dictionary<Transform, Tip>(3);
		private List<Collectible> collectibles = new List<Collectible>(3);
		/// <summary>
		/// Maps each querying transform, such as a player, to the reagent it is currently being
		/// prompted about, so the old prompt can be hidden when the nearest reagent changes.
		/// </summary>
		private Dictionary<Transform, Collectible> collectiblesTipped = new Dictionary<Transform, Collectible>(2);
		private List<Transform> allSpawners = new List<Transform>();
		/// <summary>
		/// Spawner indices waiting for a refill, served first-in first-out by Update.
		/// </summary>
		private List<int> freeSpawners = new List<int>();
		private float blubberTimer = 0;
		public GameObject escapeText;
		private float escapeTimer;
		private Transform tipParent;

		private void Awake() {
			blubberTimer = Time.time + blubberTimeMin;
			if (inst != null) Object.DestroyImmediate(inst.gameObject);
			inst = this;
			foreach (Transform child in spawnReagents) {
				allSpawners.Add(child);
			}
			background.gameObject.SetActive(true);
			title.gameObject.SetActive(true);
		}
		
		private void Start() {
			// Random.Range with int bounds excludes the maximum, so 0 to 4 picks one of the four
			// strings.
			blackboardText.text = new []{ "Snape sux", "Snape is stupid", "Snape go home", "Who the f*ck is Snape" }[UnityEngine.Random.Range(0, 4)];
			teacher.GoToBlackboard();

			// Delete the things on the blackboard
			foreach (Transform dummy in blackboardDummies) {
				// Children are destroyed from the last index down so each index still refers to an
				// existing child.
				for (int i = dummy.childCount - 1; i >= 0; i--) {
					Destroy(dummy.GetChild(i).gameObject);
				}
			}

			Music.Play(music, 0.1f, 10);
		}

		public void End() {
			Music.Play(null, 0, 5);
			ended = true;
			for (int i = 0; i < players.Length; i++) {
				// The completion bonus is added before the winner is chosen, so it can change who
				// wins.
				if (players[i].myCauldron.TaskCompleted() == taskCount) {
					players[i].AddScore(pointsRewardCompletePotion);
				}
			}
			Player winPlayer = players[0];
			for (int i = 1; i < players.Length; i++) {
				// A strict comparison means a tie keeps the player with the lower array index.
				if (players[i].GetScore() > winPlayer.GetScore()) {
					winPlayer = players[i];
				}
			}
			// Play win level
			screenWin[winPlayer.inputPlayerID].SetActive(true);
			screenWin[winPlayer.inputPlayerID].transform.DORotate(new Vector3(90, 0, 0), 1).From();
			background.gameObject.SetActive(true);
			// The background starts fully transparent black and tweens to the winner's colour over
			// one second.
			background.material.color = new Color(0, 0, 0, 0);
			DOTween.To(() => background.material.color, val => background.material.color = val, winColors[winPlayer.inputPlayerID], 1);
		}

		public void CreateTask() {
			curTask = new List<int>();
			string message = "Thou hast to mix";
			for (int i = 0; i < taskCount; i++) {
				while (true) {
					int index = UnityEngine.Random.Range(0, reagentPrefabs.Length);
					// Non-Normal reagents are skipped by rolling again, so the recipe only ever
					// lists Normal reagents.
					if (reagentPrefabs[index].type != Collectible.Type.Normal) continue;
					curTask.Add(index);
					// The separator depends on the position. With taskCount 3, i=0 gets ",", i=1
					// gets " and" and i=2 gets "!", which gives "Thou hast to mix A, B and C!".
					message += " " + reagentPrefabs[index].desc + (i < (taskCount - 2) ? "," : (i < (taskCount - 1) ? " and" : "!"));
					// Each recipe slot i needs a matching blackboardDummies[i] for its picture.
					GameObject reagentQuad = (GameObject) Instantiate(reagentQuads[index], blackboardDummies[i].position, blackboardDummies[i].rotation);
					reagentQuad.transform.SetParent(blackboardDummies[i]);
					break;
				}
			}
			for (int i = 0; i < allSpawners.Count; i++) {
				Collectible coll = SpawnIngredient(UnityEngine.Random.Range(0, reagentPrefabs.Length), allSpawners[i], PopMode.Snape);
				// The spawner index is stored on the reagent so it can later be passed back
				// through RegisterFreeSpawner for a refill.
				coll.spawnerIndex = i;
			}
			blackboardText.text = message;
		}
		
		
		public Collectible SpawnIngredient(int prefabIndex, Transform spawn, PopMode popMode = PopMode.None) {
			GameObject obj = (GameObject) Instantiate(reagentPrefabs[prefabIndex].gameObject, spawn.position, spawn.rotation);
			Collectible coll = obj.GetComponent<Collectible>();
			coll.prefabIndex = prefabIndex;
			collectibles.Add(coll);
			// In Cauldron mode the reagent is placed at a random point exactly 3 units from the
			// spawn on the XZ plane. The point is only used if a downward ray from 50 units above
			// it, up to 100 units long, hits the Floor layer; otherwise another point is tried.
			if (popMode == PopMode.Cauldron) {
				while (true) {
					// rand circle
					Vector2 rand = 3 * Random.insideUnitCircle.normalized;
					// spawner point
					Vector3 ray = spawn.position + new Vector3(rand.x, 0, rand.y);
					// check if inside room floor
					RaycastHit hit;
					if (Physics.Raycast(ray + Vector3.up * 50, Vector3.down, out hit, 100, 1 << LayerMask.NameToLayer("Floor"))) {
						// move out
						coll.PutOutOfCauldron(hit.point + Vector3.up * coll.height);
						return coll;
					}
				}
			}
			if (popMode == PopMode.Snape) {
				coll.PutOutOfSnape();
			}
			return coll;
		}
		
		/// <summary>
		/// Removing the reagent stops GetNearestReagent from finding it, and its tip is faded out.
		/// </summary>
		public void Despawn(Collectible coll) {
			collectibles.Remove(coll);
			UnshowTip(coll.transform);
		}
		
		public void RegisterFreeSpawner(int index) {
			// Negative indices and indices that are already queued are ignored, so a spawner is
			// never refilled twice.
			if (index < 0 || freeSpawners.Contains(index)) return;
			freeSpawners.Add(index);
		}
		
		public void ReturnToCollectibles(Collectible coll) {
			// The reagent is added back only if it is non-null and not already in the list, so
			// repeated calls leave no duplicates.
			if (coll != null && !collectibles.Contains(coll)) collectibles.Add(coll);
		}

		private void Update() {
			// A second Escape within two seconds of the first quits. The first press only opens
			// the window and shows escapeText.
			if (Input.GetKeyDown(KeyCode.Escape)) {
				if (escapeTimer > Time.time) Application.Quit();
				escapeTimer = Time.time + 2;
			}
			escapeText.SetActive(escapeTimer > Time.time);
			
			// Blubber sound at random intervals
			if (blubberTimer < Time.time) {
				sndBlubber.Play();
				blubberTimer = Time.time + UnityEngine.Random.Range(blubberTimeMin, blubberTimeMax);
			}
			// Leave title screen
			if (title.gameObject.name != "Title Outfade") {
				for (int i = players.Length - 1; i >= 0; i--) {
					if (players[i].WasMoved()) {
						title.gameObject.name = "Title Outfade";
						Color fromColor = title.color;
						fromColor.a = 0;
						DOTween.To(() => title.color, val => title.color = val, fromColor, 2).OnComplete(() => title.gameObject.SetActive(false));
						Color fromColor2 = background.material.color;
						fromColor2.a = 0;
						// The title and the background fade out together over two seconds and are
						// then deactivated.
						DOTween.To(() => background.material.color, val => background.material.color = val, fromColor2, 2).OnComplete(() => background.gameObject.SetActive(false));
						break;
					}
				}
			}
			if (Input.GetKeyDown(KeyCode.F12)) {
				Helpers.Debug.CreateScreenshot("PotParty", "screenshots");
			}
			// Tips relocating
			foreach (KeyValuePair<Transform, Tip> tip in tips) {
				tip.Value.display.position = tip.Value.messenger.position + Vector3.up * tip.Value.height;
			}
			// Once the round has ended, no more refills happen.
			if (Main.inst.ended) return;
			// At most one spawner is refilled per frame, and only while teacher.IsLooking(null) is
			// true.
			if (teacher.IsLooking(null) && freeSpawners.Count > 0) {
				int index = freeSpawners[0];
				freeSpawners.RemoveAt(0);
				Collectible coll = SpawnIngredient(UnityEngine.Random.Range(0, reagentPrefabs.Length), allSpawners[index], PopMode.Snape);
				coll.spawnerIndex = index;
			}
		}

		public Collectible GetNearestReagent(Transform trans, bool canCollect = true) {
			// Squared distances are compared to avoid square roots. With reagentMinDist 2, only
			// reagents closer than 2 units (squared distance below 4) count.
			float minDist = reagentMinDist * reagentMinDist;
			Collectible found = null;
			foreach (Collectible coll in collectibles) {
				float dist = (trans.position - coll.transform.position).sqrMagnitude;
				if (dist < minDist) {
					minDist = dist;
					found = coll;
				}
			}
			// If the reagent that was prompted earlier is no longer the nearest, its tip is hidden
			// and the entry is dropped.
			if (collectiblesTipped.ContainsKey(trans) && collectiblesTipped[trans] != found) {
				if (collectiblesTipped[trans] != null) UnshowTip(collectiblesTipped[trans].transform);
				collectiblesTipped.Remove(trans);
			}
			if (found != null && canCollect) {
				collectiblesTipped[trans] = found;
				// Called every frame, but ShowTip returns early when a tip already exists, so no
				// duplicate tips are created.
				ShowTip(found.transform, "Take!", 1);
			}
			return found;
		}

		public void PlayerDidBad(Player player, int severity) {
			// Severity 6 or more always angers the teacher. Lower severities do so only when the
			// teacher is looking at that player.
			if (severity >= 6 || teacher.IsLooking(player.transform)) {
				teacher.GetAngryAt(player, severity);
			}
		}
		
		public void Restart() {
			SceneManager.LoadScene("main");
		}
		
		public void ShowTip(Transform messenger, string message, float height) {
			if (tips.ContainsKey(messenger)) {
				return;
			}
			// The parent for all tips is created on first use.
			if (tipParent == null) tipParent = new GameObject("_TIPS_").transform;
			GameObject obj = Instantiate(tipPrefab);
			obj.name = tipPrefab.name + " -> " + messenger.name + " <- " + message;
			Transform objTrans = obj.transform;
			objTrans.SetParent(tipParent);
			// The tip pops in from near-zero scale with a bounce.
			objTrans.DOScale(.0001f, .3f).From().SetEase(Ease.OutBounce);
			objTrans.GetComponentInChildren<TMPro.TextMeshPro>(true).text = message;
			Tip tip = new Tip() {
				messenger = messenger,
				message = message,
				display = objTrans,
				height = height
			};
			tips[messenger] = tip;
		}
		
		public void UnshowTip(Transform messenger) {
			if (tips.ContainsKey(messenger)) {
				Transform display = tips[messenger].display;
				TMPro.TextMeshPro tm = display.GetComponentInChildren<TMPro.TextMeshPro>();
				Color fromColor = tm.color;
				fromColor.a = 0;
				DOTween.To(() => tm.color, val => tm.color = val, fromColor, .25f).OnComplete(() => Destroy(display.gameObject));
				// The entry is removed right away while the old tip is still fading, so a new tip
				// for the same messenger can appear at once.
				tips.Remove(messenger);
			}
		}
	}
}
