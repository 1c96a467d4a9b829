using System;
using System.Collections.Generic;
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime.Tasks.FenmeLin;

/// <summary>
/// The start: plays the demo level (Level.Build) as a player would. The guard patrols, the player
/// taps it and takes it down from the interaction menu, the level is completed and the game loads
/// its results scene. Exits 0 when the guard is down and "levelcomplete" is reached with the
/// mission's result saved.
/// </summary>
static class Program {
	static int Main() {
		Application.logMessageReceived += (message, stack, type) => {
			if (type == LogType.Error || type == LogType.Exception || message.StartsWith("Analytics:") || message.StartsWith("take down"))
				Note(type + ": " + message);
		};
		Engine.RegisterScene("level", Level.Build);
		Engine.RegisterScene("levelcomplete", () => { });
		Engine.LoadScene("level");
		Note("scene \"" + Application.loadedLevelName + "\" loaded");

		CharacterControl player = Level.player, guard = Level.guard;
		Level.gameManager.OnLevelComplete += () => Note("GameManager.OnLevelComplete");
		Level.gameManager.OnGameOver += () => Note("GameManager.OnGameOver");
		player.OnChangeItemCount += () => Note("player's inventory: " + player.GetItems().Count + " item(s)");

		// The patrol, as it goes.
		NavMeshAgent agent = guard.GetComponent<NavMeshAgent>();
		BehaviorTree patrol = guard.GetComponent<BehaviorTree>();
		bool walking = false, looking = false;
		Engine.RunUntil(() => {
			if (agent.hasPath != walking && (walking = !walking)) Note("guard walks to " + agent.destination);
			if (!walking && guard.IsPlayingCustomAnimation() != looking && (looking = !looking))
				Note("guard stops at " + guard.transform.position + " and looks around");
			return patrol.ExecutionStatus == TaskStatus.Success;
		}, 600);
		Note("patrol over; EMP ammo " + player.GetItem("emp").GetWeaponRemainingAmmo() + ", stun ammo " + player.GetItem("stun").GetWeaponRemainingAmmo());

		// Tap the guard, read the menu, press TAKE DOWN.
		Level.Tap(guard.gameObject);
		var labels = new List<string>();
		int takeDown = -1;
		GameObject[] slots = Level.interactionsUI.interactionsUI;
		for (int i = 0; i < slots.Length; i++) {
			if (!slots[i].activeSelf) continue;
			labels.Add(slots[i].GetComponent<InteractionButtonUI>().label.text);
			if (labels[labels.Count - 1] == "TAKE DOWN") takeDown = i;
		}
		Note("player taps the guard; menu: " + string.Join(" | ", labels));
		if (takeDown >= 0 && Level.PressButton(takeDown)) Note("player presses TAKE DOWN");
		bool started = Engine.RunUntil(() => player.IsTakingDown(false), 30);
		Engine.RunUntil(() => !guard.IsAlive() && !player.IsTakingDown(true), 300);
		if (started) Note("take-down done (player's animation: " + (player.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("TakeDown") ? "TakeDown" : "?") + "), player at " + player.transform.position);
		bool down = !guard.IsAlive();
		Note(!down ? "guard still alive" : "guard dead (ragdoll " + guard.ragdolled + "), dead NPCs: " + Level.gameManager.GetDeadNPCsCount());

		// The level's end script: a tree running the game's SetLevelComplete task.
		new GameObject("LevelEnd").AddComponent<BehaviorTree>().tasks.Add(new SetLevelComplete());
		bool complete = Engine.RunUntil(() => Application.loadedLevelName == "levelcomplete", 120);
		Note(complete ? "scene \"levelcomplete\" loaded" : "level did not complete");

		int pending = PlayerPrefs.GetInt("gp.result-pending"), score = PlayerPrefs.GetInt("gp.result-stealth");
		Note("mission result pending " + pending + ", stealth score " + score + ", mission 2 unlocked: " + !GameProgress.IsLocked(0, 1));
		Console.WriteLine(errors + " error(s) logged");
		return complete && pending == 1 && down ? 0 : 1;
	}

	static int errors;

	static void Note(string line) {
		if (line.StartsWith("Error") || line.StartsWith("Exception")) errors++;
		Console.WriteLine("[" + Time.time.ToString("0.00") + " s] " + line);
	}
}
