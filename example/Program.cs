// The start: does the engine's part. It builds scene "main", reads one command a line from standard
// input, runs the frames and prints what the screen shows after each command.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using BraraVan;
using TMPro;

public static class Program {
	const string Usage = "Commands: move P H V | press P Action|Punch|Restart | key Escape|F12 | wait S";

	public static void Main(string[] args) {
		// An integer first argument seeds UnityEngine.Random, so the same seed and the same
		// commands repeat a run.
		if (args.Length > 0) UnityEngine.Random.InitState(int.Parse(args[0]));
		SceneManager.Register("main", MainScene.Build);
		SceneManager.LoadScene("main");
		// LoadScene only marks the scene as pending. This Step builds it at its end, and the new
		// objects get Awake and Start in the next Step.
		Engine.Step();
		Console.WriteLine(Usage);
		string line;
		while (!Application.quitCalled && (line = Console.ReadLine()) != null) {
			string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			int frames = 1;
			try {
				// An empty line splits into no words, so words[0] throws IndexOutOfRangeException
				// and the usage is printed.
				switch (words[0]) {
					case "move":
						Rewired.Player input = Rewired.ReInput.players.GetPlayer(int.Parse(words[1]));
						input.SetAxis("Move Hor", Number(words[2]));
						// Axes stay set until the next move, so "move 0 1 0" keeps player 0
						// pushing along +x through later waits.
						input.SetAxis("Move Ver", Number(words[3]));
						break;
					case "press":
						Rewired.ReInput.players.GetPlayer(int.Parse(words[1])).Press(words[2]);
						break;
					case "key":
						Input.Press(Enum.Parse<KeyCode>(words[1]));
						break;
					case "wait":
						// Seconds become frames of 0.02 s. "wait 1" runs 50 frames, while "wait
						// 0.01" rounds 0.5 to even, which is 0, and only prints the screen.
						frames = (int) Math.Round(Number(words[1]) / Time.deltaTime);
						break;
					default:
						throw new FormatException();
				}
			} catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException) {
				Console.WriteLine(Usage);
				continue;
			}
			for (int i = 0; i < frames && !Application.quitCalled; i++) Engine.Step();
			Show();
		}
	}

	static float Number(string word) {
		return float.Parse(word, CultureInfo.InvariantCulture);
	}

	static void Show() {
		// Main.inst is set only once a new scene has run its first frame.
		BraraVan.Main main = UnityEngine.Object.FindObjectsOfType<BraraVan.Main>().Last();
		var screens = new[] { main.title.gameObject, main.background.gameObject, main.escapeText }.Concat(main.screenWin);
		Console.WriteLine("Screen: " + string.Join(", ", screens.Where(s => s.activeSelf).Select(s => s.name)));
		Console.WriteLine("Blackboard: " + main.blackboardText.text);
		foreach (Player player in main.players) {
			Console.WriteLine("Player " + player.inputPlayerID + " at " + player.transform.position + ", score " + player.scoreBoard.text + ", stars " + player.reagentCountBoard.text + (player.freezeStars.activeSelf ? ", frozen" : ""));
		}
		Console.WriteLine("Teacher at " + main.teacher.transform.position);
		foreach (Collectible reagent in UnityEngine.Object.FindObjectsOfType<Collectible>()) {
			Console.WriteLine(reagent.desc + " at " + reagent.transform.position);
		}
		// A text counts as a tip only when its parent is named _TIPS_.
		foreach (TextMeshPro tip in UnityEngine.Object.FindObjectsOfType<TextMeshPro>().Where(t => t.transform.parent?.name == "_TIPS_")) {
			Console.WriteLine("Tip: " + tip.text + " at " + tip.transform.position);
		}
		Console.WriteLine(Application.quitCalled ? "Quit." : "");
	}
}
