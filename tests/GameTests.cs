// One test a job, through scene "main" as the start program builds it, then the rules they rest on.
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using BraraVan;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests {
	/// <summary>
	/// Collects everything written to the console, including the "Music:" and "Sound:" lines from
	/// the stub AudioSource, so tests can check which clips played by searching this text.
	/// </summary>
	StringWriter output = new StringWriter();

	/// <summary>
	/// Redirects the console before the scene loads so its first sounds are captured. It seeds
	/// Random with 1 so random choices repeat from run to run, and clears quitCalled. It zeroes the
	/// move axes of players 0 and 1 so no input is held, then registers and loads scene "main",
	/// steps for 0.04 seconds and returns the Main instance that scene set.
	/// </summary>
	Main Start() {
		System.Console.SetOut(output);
		UnityEngine.Random.InitState(1);
		Application.quitCalled = false;
		Move(0, 0, 0);
		Move(1, 0, 0);
		SceneManager.Register("main", MainScene.Build);
		SceneManager.LoadScene("main");
		Wait(0.04f);
		return Main.inst;
	}

	Main StartTask() {
		Main main = Start();
		WaitForTask(main);
		return main;
	}

	/// <summary>
	/// Steps at most 1000 times while curTask is still null. The assert then fails the test rather
	/// than leaving it looping if no task ever appears.
	/// </summary>
	static void WaitForTask(Main main) {
		for (int i = 0; i < 1000 && main.curTask == null; i++) Engine.Step();
		Assert.NotNull(main.curTask);
	}

	/// <summary>
	/// Runs seconds divided by Time.deltaTime steps, rounded up, because i counts from 0 while it
	/// is below the quotient; a quotient of 2.4 gives 3 steps.
	/// </summary>
	static void Wait(float seconds) {
		for (int i = 0; i < seconds / Time.deltaTime; i++) Engine.Step();
	}

	static void Move(int player, float horizontal, float vertical) {
		Rewired.ReInput.players.GetPlayer(player).SetAxis("Move Hor", horizontal);
		Rewired.ReInput.players.GetPlayer(player).SetAxis("Move Ver", vertical);
	}

	/// <summary>
	/// Steps once after the press so the game has a frame to react before the caller asserts
	/// anything.
	/// </summary>
	static void Press(int player, string button) {
		Rewired.ReInput.players.GetPlayer(player).Press(button);
		Engine.Step();
	}

	static Collectible[] Reagents() {
		return Object.FindObjectsOfType<Collectible>();
	}

	// The adder stands in the cauldron, takes a new reagent of that index there and puts it in.
	static void Brew(Main main, int adder, int cauldron, int prefabIndex) {
		Transform player = main.players[adder].transform;
		player.position = main.players[cauldron].myCauldron.transform.position;
		main.SpawnIngredient(prefabIndex, player);
		Press(adder, "Action");
		Press(adder, "Action");
	}

	[Fact]
	public void RoundStartsAndTeacherWritesTheTask() {
		Main main = Start();
		Assert.Contains(main.blackboardText.text, new[] { "Snape sux", "Snape is stupid", "Snape go home", "Who the f*ck is Snape" });
		Assert.True(main.title.gameObject.activeSelf && main.background.gameObject.activeSelf);
		Assert.All(main.blackboardDummies, d => Assert.Equal(0, d.childCount));
		WaitForTask(main);
		Waypoint board = Object.FindObjectsOfType<Waypoint>().Single(w => w.type == Waypoint.Type.Blackboard);
		Assert.True(board.Contains(main.teacher.transform.position, 0.1f));
		string[] descs = main.curTask.Select(i => main.reagentPrefabs[i].desc).ToArray();
		Assert.Equal($"Thou hast to mix {descs[0]}, {descs[1]} and {descs[2]}!", main.blackboardText.text);
		Assert.All(main.blackboardDummies, d => Assert.Equal(1, d.childCount));
		Assert.Equal(main.spawnReagents.Cast<Transform>().Select(s => s.position), Reagents().Select(r => r.transform.position));
		Assert.Contains("Music: music", output.ToString());
		Assert.Contains("Sound: PotionWrite", output.ToString());
	}

	[Fact]
	public void TitleFadesOutWhenAPlayerMoves() {
		Main main = Start();
		Wait(1);
		Assert.True(main.title.gameObject.activeSelf);
		Move(1, 0, 1);
		Wait(2.5f);
		Assert.False(main.title.gameObject.activeSelf || main.background.gameObject.activeSelf);
	}

	[Fact]
	public void PlayerMovesWithTheAxesAndFrozenBarelyMoves() {
		Main main = Start();
		Player player = main.players[0];
		Renderer sprite = player.billboard.GetComponent<Renderer>();
		Move(0, 1, 0);
		Wait(0.5f);
		// Only a rise in x is checked, so the player must have started left of -1.5.
		Assert.True(player.transform.position.x > -1.5f);
		Assert.StartsWith("run", sprite.material.mainTexture.name);
		Move(0, 0, 0);
		Wait(0.5f);
		Assert.StartsWith("idle", sprite.material.mainTexture.name);
		float x = player.transform.position.x;
		// While frozen for 5 seconds with full backward input, x may drift at most 0.01 in one
		// second and z must end between -2.5 and -1.5.
		player.Freeze(5);
		Move(0, 0, -1);
		Wait(1);
		Assert.InRange(player.transform.position.x - x, -0.01f, 0.01f);
		Assert.InRange(player.transform.position.z, -2.5f, -1.5f);
	}

	[Fact]
	public void PlayerTakesAReagentAndItsSpawnerIsRefilled() {
		Main main = StartTask();
		Move(0, -1, 0);
		Wait(0.3f);
		Move(0, 0, 0);
		Wait(0.3f);
		Vector3 spawner = main.spawnReagents.GetChild(0).position;
		// Walking left for 0.3 seconds is expected to bring player 0 next to spawner 0, whose
		// reagent is picked out by matching x alone.
		Collectible reagent = Reagents().Single(r => r.transform.position.x == spawner.x);
		Assert.Contains(Object.FindObjectsOfType<TMPro.TextMeshPro>(), t => t.text == "Take!");
		Press(0, "Action");
		Wait(0.5f);
		Assert.True(Vector3.Distance(reagent.transform.position, main.players[0].transform.position + Vector3.up * 1.5f) < 0.1f);
		Assert.Equal(-1, reagent.spawnerIndex);
		// Steps until teacher.IsLooking(null) is true, then one step more, and only then expects
		// exactly one reagent back on spawner 0's x and z.
		for (int i = 0; i < 1000 && !main.teacher.IsLooking(null); i++) Engine.Step();
		Engine.Step();
		Assert.Single(Reagents(), r => r.transform.position.x == spawner.x && r.transform.position.z == spawner.z);
	}

	[Fact]
	public void PunchDropsTheReagentOnTheFloorWhereItCanBeTakenAgain() {
		Main main = StartTask();
		Transform player = main.players[0].transform;
		Collectible reagent = main.SpawnIngredient(0, player);
		Press(0, "Action");
		Wait(0.5f);
		Press(0, "Punch");
		// The punch drops the held reagent to a height of 0.5. It must then be the nearest reagent
		// to the player, and a second Action lifts it again above 1.4.
		Assert.Equal(0.5f, reagent.transform.position.y, 3);
		Assert.Same(reagent, main.GetNearestReagent(player));
		Press(0, "Action");
		Wait(0.5f);
		Assert.True(reagent.transform.position.y > 1.4f);
	}

	[Fact]
	public void BrewingANeededReagentScoresShowsAStarAndCountsUp() {
		Main main = StartTask();
		Brew(main, 0, 0, main.curTask[0]);
		Assert.Equal(10, main.players[0].GetScore());
		Assert.Equal(1, main.players[0].myCauldron.TaskCompleted());
		Assert.Contains("Sound: IngredientRight", output.ToString());
		Assert.Single(Object.FindObjectsOfType<Transform>(), t => t.name == "Effect good");
		Wait(0.5f);
		Assert.Equal("*", main.players[0].reagentCountBoard.text);
		// Half a second in, the score board is expected to show a value between 3 and 7; after
		// another second it shows the full 10.
		Assert.InRange(int.Parse(main.players[0].scoreBoard.text), 3, 7);
		Wait(1);
		Assert.Equal("10", main.players[0].scoreBoard.text);
	}

	[Theory]
	[InlineData(1, "correct", -5, 0, 1)]
	[InlineData(0, "wrong", -2, -2, 0)]
	[InlineData(1, "wrong", 0, -1, 0)]
	[InlineData(0, "bomb", 0, 0, 0)]
	[InlineData(1, "bomb", 3, 0, 0)]
	public void CauldronGivesThePointsOfMain(int adder, string kind, int adderScore, int ownerScore, int stars) {
		Main main = StartTask();
		// A bomb is prefab 3, correct is the first task reagent, and wrong is the lowest index
		// from 0 to 2 not in the task; for a task of 0, 2 and 4, wrong is 1.
		int index = kind == "bomb" ? 3 : kind == "correct" ? main.curTask[0] : Enumerable.Range(0, 3).First(i => !main.curTask.Contains(i));
		Brew(main, adder, 0, index);
		Assert.Equal(adderScore, main.players[adder].GetScore());
		Assert.Equal(ownerScore, main.players[0].GetScore());
		Assert.Equal(stars, main.players[0].myCauldron.TaskCompleted());
		Assert.Contains(kind == "correct" ? "IngredientRight" : kind == "wrong" ? "IngredientFail" : "Bomb", output.ToString());
	}

	[Fact]
	public void BombSpillsTheCauldronOntoTheFloor() {
		Main main = StartTask();
		// One correct reagent goes in first so there is something for player 1's bomb to spill.
		// The star count must fall back to 0, and that reagent must lie loose 3 units from the
		// cauldron horizontally and 0.5 above it.
		Brew(main, 0, 0, main.curTask[0]);
		Brew(main, 1, 0, 3);
		Assert.Equal(0, main.players[0].myCauldron.TaskCompleted());
		Vector3 cauldron = main.players[0].myCauldron.transform.position;
		Collectible spilled = Reagents().Single(r => r.prefabIndex == main.curTask[0] && r.spawnerIndex == -1);
		Vector3 offset = spilled.transform.position - cauldron;
		Assert.Equal(3, new Vector2(offset.x, offset.z).magnitude, 3);
		Assert.Equal(0.5f, offset.y, 3);
	}

	[Fact]
	public void PunchFreezesThePlayerItHitsAndPunchingTheTeacherAngersHim() {
		Main main = StartTask();
		Player puncher = main.players[0], victim = main.players[1];
		// The victim stands one unit in +z from the puncher and holds a reagent. The teacher is
		// turned to face +z, and this first punch must freeze the victim and drop the reagent
		// without costing the puncher points.
		victim.transform.position = puncher.transform.position + Vector3.forward;
		Collectible reagent = main.SpawnIngredient(0, victim.transform);
		Press(1, "Action");
		main.teacher.transform.rotation = Quaternion.LookRotation(Vector3.forward, Vector3.up);
		Press(0, "Punch");
		Assert.True(victim.freezeStars.activeSelf);
		Assert.Equal(0.5f, reagent.transform.position.y, 3);
		Assert.Equal(0, puncher.GetScore());
		Wait(2);
		// After 2 seconds the teacher is put one unit in front of the puncher, so this punch hits
		// him. It costs 6 points, freezes the puncher and leaves exactly one "Lightning" object.
		main.teacher.transform.position = puncher.transform.position + Vector3.forward;
		Press(0, "Punch");
		Assert.Equal(-6, puncher.GetScore());
		Assert.True(puncher.freezeStars.activeSelf);
		Assert.Single(Object.FindObjectsOfType<Transform>(), t => t.name == "Lightning");
	}

	[Fact]
	public void PlayerDidBadAngersTheTeacherWhenSeenOrSevereAndNotWhileAngry() {
		Main main = StartTask();
		Player player = main.players[0];
		// The teacher first faces the player, so a severity of 4 costs 4 points. Directly
		// afterwards GetAngryAt with 6 must return false.
		main.teacher.transform.rotation = Quaternion.LookRotation(player.transform.position - main.teacher.transform.position, Vector3.up);
		main.PlayerDidBad(player, 4);
		Assert.Equal(-4, player.GetScore());
		Assert.False(main.teacher.GetAngryAt(player, 6));
		Wait(1);
		// After a second the teacher faces away. Severity 4 must then cost nothing, while severity
		// 6 still costs its 6 points.
		main.teacher.transform.rotation = Quaternion.LookRotation(main.teacher.transform.position - player.transform.position, Vector3.up);
		main.PlayerDidBad(player, 4);
		Assert.Equal(-4, player.GetScore());
		main.PlayerDidBad(player, 6);
		Assert.Equal(-10, player.GetScore());
	}

	[Fact]
	public void TeacherPatrolsTheNormalWaypointsAndLooksOutOfTheWindow() {
		Main main = StartTask();
		Waypoint[] waypoints = Object.FindObjectsOfType<Waypoint>();
		var visited = new System.Collections.Generic.HashSet<Waypoint>();
		bool lookedOut = false;
		// Over 3000 steps, this records each waypoint other than the blackboard whose area
		// contains the teacher. It also notes any step at a window where he faces -x within 1
		// degree.
		for (int i = 0; i < 3000; i++) {
			Engine.Step();
			Waypoint wp = waypoints.FirstOrDefault(w => w.Contains(main.teacher.transform.position));
			if (wp != null && wp.type != Waypoint.Type.Blackboard) visited.Add(wp);
			lookedOut |= wp != null && wp.type == Waypoint.Type.Window && Vector3.Angle(main.teacher.transform.forward, new Vector3(-1, 0, 0)) < 1;
		}
		Assert.True(visited.Count >= 2);
		Assert.True(lookedOut);
		Assert.Contains(Object.FindObjectsOfType<Transform>(), t => t.name == "Dust");
		// Sent to the blackboard during a watch wait, he writes only there; a failed search is no walk.
		main.teacher.waitTimeWalkingAroundMin = main.teacher.waitTimeWalkingAroundMax = 2;
		Waypoint board = waypoints.Single(w => w.type == Waypoint.Type.Blackboard);
		// Runs until 60 steps in a row pass with the teacher neither moving nor at the blackboard;
		// any movement or board position resets the count. This leaves him standing in a wait with
		// both wait times set to 2.
		for (int still = 0; still < 60; still++) {
			Vector3 at = main.teacher.transform.position;
			Engine.Step();
			if (Vector3.Distance(at, main.teacher.transform.position) > 0 || board.Contains(at)) still = 0;
		}
		main.teacher.GoToBlackboard();
		// Splitting on "PotionWrite" gives one more piece than there are writes, so a change in
		// the count means a new write has been printed.
		int writes = output.ToString().Split("PotionWrite").Length;
		for (int i = 0; i < 1000 && output.ToString().Split("PotionWrite").Length == writes; i++) Engine.Step();
		Assert.True(board.Contains(main.teacher.transform.position, 0.1f));
		// With no neighbours the board has no path to anywhere, so the next search fails. Ten
		// seconds later the captured output must hold no NullReferenceException text.
		board.neighbours = new Waypoint[0];
		Wait(10);
		Assert.DoesNotContain("NullReferenceException", output.ToString());
	}

	[Fact]
	public void FullCauldronEndsTheRoundWithTheWinner() {
		Main main = StartTask();
		// Player 1 adds every task reagent to their own cauldron, which must end the round with 40
		// points. Only player 1's win screen is shown, and after 1.1 seconds the background's blue
		// matches player 1's win colour.
		foreach (int index in main.curTask) Brew(main, 1, 1, index);
		Assert.True(main.ended);
		Assert.Equal(40, main.players[1].GetScore());
		Assert.True(main.screenWin[1].activeSelf && !main.screenWin[0].activeSelf);
		Assert.Contains("Sound: PotionMade", output.ToString());
		Wait(1.1f);
		Assert.Equal(main.winColors[1].b, main.background.material.color.b);
	}

	[Fact]
	public void EndGivesATieToTheLowerIndex() {
		Main main = Start();
		// Ending at once leaves both players with equal scores, and player 0's screen must win.
		main.End();
		Assert.True(main.screenWin[0].activeSelf && !main.screenWin[1].activeSelf);
	}

	[Fact]
	public void RestartAfterTheEndStartsANewRound() {
		Main main = StartTask();
		main.End();
		// After End, a Restart press and one more step must leave a different Main instance that
		// has not ended, shows its title and goes on to get a task.
		Press(0, "Restart");
		Engine.Step();
		Assert.NotSame(main, Main.inst);
		Assert.False(Main.inst.ended);
		Assert.True(Main.inst.title.gameObject.activeSelf);
		WaitForTask(Main.inst);
	}

	[Fact]
	public void SecondEscapeWithinTwoSecondsQuits() {
		Main main = Start();
		// The first Escape shows the escape text, which must be gone 2.1 seconds later. The second
		// press does not quit within a second, but the third, pressed about a second after it,
		// must set quitCalled.
		Input.Press(KeyCode.Escape);
		Engine.Step();
		Assert.True(main.escapeText.activeSelf);
		Wait(2.1f);
		Assert.False(main.escapeText.activeSelf);
		Input.Press(KeyCode.Escape);
		Wait(1);
		Assert.False(Application.quitCalled);
		Input.Press(KeyCode.Escape);
		Engine.Step();
		Assert.True(Application.quitCalled);
	}

	[Fact]
	public void F12WritesAScreenshot() {
		Start();
		int before = Directory.Exists("screenshots") ? Directory.GetFiles("screenshots").Length : 0;
		Input.Press(KeyCode.F12);
		Engine.Step();
		// Expects exactly one more file named PotParty_*.png in the screenshots folder after a
		// single F12 press.
		Assert.Equal(before + 1, Directory.GetFiles("screenshots", "PotParty_*.png").Length);
	}

	[Fact]
	public void BlubberSoundsAndThePortraitSwapsItsTexture() {
		Start();
		Renderer portrait = Object.FindObjectsOfType<Portrait>().Single().GetComponent<Renderer>();
		// The portrait starts on "portrait 1", and over 1000 steps exactly two texture names must
		// appear.
		Assert.Equal("portrait 1", portrait.material.mainTexture.name);
		var shown = new System.Collections.Generic.HashSet<string>();
		for (int i = 0; i < 1000; i++) {
			Engine.Step();
			shown.Add(portrait.material.mainTexture.name);
		}
		Assert.Equal(2, shown.Count);
		Assert.Contains("Sound: Blubber", output.ToString());
	}

	[Fact]
	public void PathfindingFindsAPathNoPathAndTheStartAlone() {
		// Builds four waypoints with no scene: a chain 0 to 1 to 2, and 3 on its own. A found path
		// lists both ends in order, an unreachable goal returns false, and a start equal to the
		// goal gives a path of that one waypoint.
		Waypoint[] wps = Enumerable.Range(0, 4).Select(i => new GameObject("WP " + i).AddComponent<Waypoint>()).ToArray();
		wps[0].neighbours = new[] { wps[1] };
		wps[1].neighbours = new[] { wps[0], wps[2] };
		wps[2].neighbours = new[] { wps[1] };
		wps[3].neighbours = new Waypoint[0];
		Assert.True(Waypoint.Pathfinding.Find(wps[0], wps[2], out Waypoint[] path));
		Assert.Equal(wps.Take(3), path);
		Assert.False(Waypoint.Pathfinding.Find(wps[0], wps[3], out path));
		Assert.True(Waypoint.Pathfinding.Find(wps[1], wps[1], out path));
		Assert.Equal(new[] { wps[1] }, path);
	}

	[Fact]
	public void NearestReagentIsFoundOnlyWithinReagentMinDist() {
		Main main = StartTask();
		Transform at = new GameObject("Probe").transform;
		Collectible reagent = main.SpawnIngredient(0, at);
		// With the reagent spawned at the probe, an offset of 1.9 still finds it and 2.1 does not,
		// so the cut-off lies between those two distances.
		at.position = reagent.transform.position + Vector3.right * 1.9f;
		Assert.Same(reagent, main.GetNearestReagent(at, false));
		at.position = reagent.transform.position + Vector3.right * 2.1f;
		Assert.Null(main.GetNearestReagent(at, false));
	}
}
