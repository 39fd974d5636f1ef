// Builds scene "main" in code, with the fields that the engine's scene file would set. All art is
// blank placeholders: textures and clips are only named.
using System.Reflection;
using UnityEngine;
using BraraVan;
using BraraVan.Base;
using TMPro;

public static class MainScene {
	public static void Build() {
		// Prefabs wait under an inactive object, out of the running scene.
		Transform prefabs = Make("Prefabs", null, Vector3.zero).transform;
		// Engine.Step and FindObjectsOfType skip objects that are not active in the hierarchy, so
		// prefabs parked here get no Awake, Start or Update. A copy made by Instantiate keeps the
		// prefab's own active flag and has no parent, so it runs.
		prefabs.gameObject.SetActive(false);
		GameObject floor = Make("Floor", null, new Vector3(0, -0.5f, 0));
		floor.layer = LayerMask.NameToLayer("Floor");
		// A box 1 high centred at y -0.5 puts the floor's top at y 0. Collectible.Drop casts down
		// only against the Floor layer, so dropped reagents land on this box.
		floor.AddComponent<BoxCollider>().size = new Vector3(20, 1, 14);

		Transform waypoints = Make("Waypoints", null, Vector3.zero).transform;
		Waypoint board = Point(waypoints, "Blackboard", new Vector3(0, 0, 4.5f), Waypoint.Type.Blackboard, 0);
		Waypoint front = Point(waypoints, "Front", new Vector3(0, 0, 2.5f), Waypoint.Type.Normal, 0);
		Waypoint left = Point(waypoints, "Left", new Vector3(-6, 0, 0), Waypoint.Type.Normal, 0);
		Waypoint right = Point(waypoints, "Right", new Vector3(6, 0, 0), Waypoint.Type.Normal, 0);
		Waypoint window = Point(waypoints, "Window", new Vector3(-8, 0, 4), Waypoint.Type.Window, -90);
		// Neighbour arrays are one-way, so each link is listed from both ends. Blackboard, Right
		// and Window are dead ends, and Window can be reached only through Left.
		board.neighbours = new[] { front };
		front.neighbours = new[] { board, left, right };
		left.neighbours = new[] { front, window };
		right.neighbours = new[] { front };
		window.neighbours = new[] { left };

		// The teacher comes before Main, whose Start sends him to the blackboard.
		GameObject teacherObj = Body("Teacher", new Vector3(0, 0, 2.5f));
		Teacher teacher = teacherObj.AddComponent<Teacher>();
		teacher.waypointsTrans = waypoints;
		teacher.lightningPrefab = Make("Lightning", prefabs, Vector3.zero);
		// Bolt, a child with a Renderer, is copied along with the prefab, and each copy gets its
		// own material.
		Make("Bolt", teacher.lightningPrefab.transform, Vector3.zero).AddComponent<Renderer>();
		teacher.billboard = Sprite(teacherObj.transform);
		teacher.anims = new[] { Anim("run"), Anim("idle"), Anim("angry") };
		teacher.particlesDust = Make("Dust", prefabs, Vector3.zero);

		GameObject punch = Make("Punch", prefabs, Vector3.zero);
		GameObject fist = Make("Fist", punch.transform, new Vector3(0, 0, 1));
		fist.AddComponent<Renderer>();
		SphereCollider sphere = fist.AddComponent<SphereCollider>();
		sphere.radius = 1;
		// Instantiate remaps references into the copied hierarchy, so each punch copy's sphere
		// field points at its own Fist, 1 unit ahead of the punch's origin.
		punch.AddComponent<Punch>().sphere = sphere;

		Player[] players = new Player[2];
		for (int i = 0; i < 2; i++) {
			// Player 0 stands at x -3 and player 1 at x 3, each at z -2, two units in front of his
			// cauldron at z -4.
			float x = i == 0 ? -3 : 3;
			GameObject cauldron = Make("Cauldron " + i, null, new Vector3(x, 0, -4));
			SphereCollider trigger = cauldron.AddComponent<SphereCollider>();
			// Cauldron's OnTriggerEnter and OnTriggerExit call SetCauldron and UnsetCauldron on
			// any Player whose collider enters or leaves this sphere.
			trigger.isTrigger = true;
			trigger.radius = 1;
			GameObject obj = Body("Player " + i, new Vector3(x, 0, -2));
			// It is added before Player, so within a frame its Awake, which fetches the Rigidbody
			// that Body added, runs first.
			obj.AddComponent<Box2Creature>();
			Player player = players[i] = obj.AddComponent<Player>();
			// This is the same index that Program passes to Rewired GetPlayer for the move and
			// press commands.
			player.inputPlayerID = i;
			player.billboard = Sprite(obj.transform);
			player.anims = new[] { Anim("run"), Anim("idle") };
			player.scoreBoard = Text("Score", obj.transform, "0");
			player.reagentCountBoard = Text("Stars", obj.transform, "");
			player.punchPrefab = punch;
			player.freezeStars = Make("Freeze stars", obj.transform, new Vector3(0, 2, 0));
			// Show reports the player as frozen while this object is active.
			player.freezeStars.SetActive(false);
			// Cauldron.Take finds its owner as the player whose myCauldron is that cauldron, so
			// each cauldron here is linked to exactly one player.
			player.myCauldron = cauldron.AddComponent<Cauldron>();
		}

		Main main = Make("Main", null, Vector3.zero).AddComponent<Main>();
		main.teacher = teacher;
		main.players = players;
		main.tipPrefab = Text("Tip", prefabs, "").gameObject;
		main.spawnReagents = Make("Spawners", null, Vector3.zero).transform;
		// Four spawn points at y 0.5, the same height Collectible.Drop gives a reagent above the
		// floor's top at y 0.
		foreach (Vector3 pos in new[] { new Vector3(-5.5f, 0.5f, -2), new Vector3(5.5f, 0.5f, -2), new Vector3(0, 0.5f, -2), new Vector3(0, 0.5f, 1) }) {
			Make("Spawner", main.spawnReagents, pos);
		}
		string[] descs = { "Frog eyes", "Bat wings", "Toad slime", "Bomb" };
		main.reagentPrefabs = new Collectible[descs.Length];
		main.reagentQuads = new GameObject[descs.Length];
		for (int i = 0; i < descs.Length; i++) {
			Collectible reagent = main.reagentPrefabs[i] = Make(descs[i], prefabs, Vector3.zero).AddComponent<Collectible>();
			reagent.desc = descs[i];
			// The order fixes each reagent's slot in reagentPrefabs and reagentQuads, which share
			// indices. Only index 3, Bomb, gets Type.Bomb.
			reagent.type = i == 3 ? Collectible.Type.Bomb : Collectible.Type.Normal;
			reagent.gameObject.AddComponent<Renderer>();
			main.reagentQuads[i] = Make(descs[i] + " quad", prefabs, Vector3.zero);
			main.reagentQuads[i].AddComponent<Renderer>();
		}
		main.blackboardDummies = new Transform[3];
		for (int i = 0; i < 3; i++) {
			// x = i - 1.5 places the three dummies at -1.5, -0.5 and 0.5, at height 2 and at z
			// 5.4.
			main.blackboardDummies[i] = Make("Dummy " + i, null, new Vector3(i - 1.5f, 2, 5.4f)).transform;
			Make("Old drawing", main.blackboardDummies[i], Vector3.zero);
		}
		main.blackboardText = Text("Blackboard", null, "");
		main.effectPrefabCauldronBomb = Make("Effect bomb", prefabs, Vector3.zero);
		main.effectPrefabCauldronGood = Make("Effect good", prefabs, Vector3.zero);
		main.effectPrefabCauldronBad = Make("Effect bad", prefabs, Vector3.zero);
		main.music = Clip("music");
		foreach (FieldInfo field in typeof(Main).GetFields()) {
			// Each public field of type Sound gets one clip named after the field without its
			// first three letters, so sndBomb gets a clip named Bomb.
			if (field.FieldType == typeof(Sound)) field.SetValue(main, new Sound { clips = new[] { Clip(field.Name.Substring(3)) } });
		}
		main.title = Text("Title", null, "Brew the potion!");
		main.background = Make("Background", null, Vector3.zero).AddComponent<Renderer>();
		main.escapeText = Text("Escape hint", null, "Press Escape again to quit").gameObject;
		// It is hidden at start, so Show lists it under Screen only once something activates it.
		main.escapeText.SetActive(false);
		main.screenWin = new GameObject[2];
		for (int i = 0; i < 2; i++) {
			main.screenWin[i] = Text("Win " + i, null, "Player " + i + " wins!").gameObject;
			// Both win screens start hidden and appear in Show's Screen list only when activated.
			main.screenWin[i].SetActive(false);
		}
		main.winColors = new[] { new Color(1, 0.3f, 0.3f), new Color(0.3f, 0.3f, 1) };

		Portrait portrait = Make("Portrait", null, new Vector3(4, 2, 5.4f)).AddComponent<Portrait>();
		portrait.gameObject.AddComponent<Renderer>();
		portrait.mat = new Material();
		portrait.texes = new[] { new Texture2D { name = "portrait 1" }, new Texture2D { name = "portrait 2" } };
	}

	static GameObject Make(string name, Transform parent, Vector3 localPosition) {
		GameObject obj = new GameObject(name);
		// Passing false for worldPositionStays and then setting localPosition makes the given
		// position relative to the parent. With a null parent it is a world position.
		obj.transform.SetParent(parent, false);
		obj.transform.localPosition = localPosition;
		return obj;
	}

	static GameObject Body(string name, Vector3 position) {
		GameObject obj = Make(name, null, position);
		obj.AddComponent<Rigidbody>();
		obj.AddComponent<SphereCollider>();
		return obj;
	}

	static Waypoint Point(Transform parent, string name, Vector3 position, Waypoint.Type type, float lookDirAngle) {
		GameObject obj = Make(name, parent, position);
		obj.AddComponent<BoxCollider>().size = new Vector3(2, 1, 2);
		Waypoint wp = obj.AddComponent<Waypoint>();
		wp.type = type;
		wp.lookDirAngle = lookDirAngle;
		return wp;
	}

	static Billboard Sprite(Transform parent) {
		GameObject obj = Make("Sprite", parent, Vector3.zero);
		obj.AddComponent<Renderer>();
		return obj.AddComponent<Billboard>();
	}

	static Anim Anim(string name) {
		// Each anim has two frames at the default 10 fps. Billboard adds 0.02 × 10 × speed per
		// frame, so at speed 1 the texture changes every 5 frames.
		return new Anim { name = name, frames = new[] { new Texture2D { name = name + " 1" }, new Texture2D { name = name + " 2" } } };
	}

	static TextMeshPro Text(string name, Transform parent, string text) {
		TextMeshPro tm = Make(name, parent, Vector3.zero).AddComponent<TextMeshPro>();
		tm.text = text;
		return tm;
	}

	static AudioClip Clip(string name) {
		return new AudioClip { name = name };
	}
}
