using System;
using Process = System.Diagnostics.Process;
using ProcessStartInfo = System.Diagnostics.ProcessStartInfo;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

// Each test starts from an empty scene with its own save folder, and boots the game as the start
// program does; commands are the start program's own.
public abstract class GameTest : IDisposable {
	protected readonly string data = Path.Combine(Path.GetTempPath(), "program-tests", Guid.NewGuid().ToString("N"));

	protected GameTest() {
		EngineHost.Reset();
		Debug.isDebugBuild = false;
		Application.persistentDataPath = data;
		Directory.CreateDirectory(data);
		SavedGame.current = null;
	}

	public void Dispose() {
		EngineHost.Reset();
		Directory.Delete(data, true);
	}

	// The main menu, shown.
	protected static void Boot() {
		MasterManager.Get();
		Run("frames 30");
	}

	// A new game from the main menu, in play in the first level.
	protected static void NewGame() {
		Boot();
		Run("click mainMenu/buttons/play", "frames 200");
	}

	protected static void Run(params string[] commands) {
		foreach (string c in commands) {
			Play.Run(c);
		}
	}

	protected static GameObject Find(string path) {
		return Play.Find(path);
	}

	protected static T Find<T>(string path) where T : Component {
		return Play.Find(path).GetComponent<T>();
	}

	protected static string Screen() {
		return Play.ScreenText();
	}

	protected static string Txt(string path) {
		return Find<Text>(path).text;
	}

	protected static string Anim(string path) {
		return Find<Animator>(path).state;
	}

	// The start program run on this test's data folder with the given commands; what it prints.
	protected string StartProgram(string input) {
		string play = Path.Combine(AppContext.BaseDirectory, "play.dll");
		ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + play + "\" --data \"" + data + "\"") {
			RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false
		};
		using Process p = Process.Start(start);
		p.StandardInput.Write(input);
		p.StandardInput.Close();
		string output = p.StandardOutput.ReadToEnd();
		p.WaitForExit();
		return output;
	}
}
