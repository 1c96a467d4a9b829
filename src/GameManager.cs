/*
 * Runs one level's session. It exposes a static instance, sorts characters by the Player tag into
 * alive and dead lists, and ends the level through LevelComplete or GameOver. Each of these
 * records an analytics event, bumps a per-level counter in PlayerPrefs, freezes time and shows its
 * UI. Pausing and both endings set Time.timeScale to 0, which IsAllGameInputBlocked treats as
 * blocked input. Explosions gather rigidbodies in a sphere, send each hit object OnWeaponHit with
 * a damage value, and push them with a decaying explosion force over five physics steps.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class GameManager : MonoBehaviour {
	/// <summary>
	/// OnCharacterCreate sets this from the first Player-tagged character when it is still empty.
	/// SetCurrentPlayer is the path that also raises OnChangePlayer.
	/// </summary>
	[HideInInspector]
	public CharacterControl currentPlayer;
	public string mainMenu;
	public string walkThroughScene;
	public float startTimescale = 1f;
	/// <summary>
	/// When null or empty, RestartLevel reloads the level that is currently loaded.
	/// </summary>
	public string restartLevelName = string.Empty;
	
	/// <summary>
	/// Assigned in Awake and cleared in OnDestroy, so it is null before the manager wakes and after
	/// it is gone.
	/// </summary>
	public static GameManager instance;
	
	public event Action<CharacterControl> OnChangePlayer;
	public event Action OnLevelComplete;
	public event Action OnGameOver;
	public event Action OnLevelRestart;
	
	private UiManager _ui;
	private CameraManager _camMan;

	private GameObject wtButton;
	
	private bool blockAllGameInput;
	
	private bool _gameOver;
	private bool _levelComplete;
	
	/// <summary>
	/// On creation a character is added here and to one alive list by tag. OnCharacterDie moves it
	/// to the matching dead list, and OnCharacterDestroy removes it from all five lists.
	/// </summary>
	private List<CharacterControl> allCharacters = new List<CharacterControl>();
	private List<CharacterControl> alivePlayers = new List<CharacterControl>();

	private List<CharacterControl> aliveNpc = new List<CharacterControl>();
	private List<CharacterControl> deadPlayers = new List<CharacterControl>();	

	private List<CharacterControl> deadNpc = new List<CharacterControl>();
	
	void Awake () {
		instance = this;
		wtButton = GameObject.Find("WalkthroughButton");
		if(wtButton)
			wtButton.SetActive(false);
		_ui = FindObjectOfType<UiManager>();
		_camMan = FindObjectOfType<CameraManager>();
		
		// The pause and ending paths later set 0, and ResumeGame and CancelGameOver set 1 rather
		// than this value.
		Time.timeScale = startTimescale;

		LordaRel.CxApi.Analytics.TrackEvent("mx.level-start");
		PlayerPrefs.SetString("mx.last-level", Application.loadedLevelName);
	}

	void OnDestroy () {
		instance = null;
	}

	public void BlockAllGameInput (bool block) {
		blockAllGameInput = block;
	}

	public bool IsAllGameInputBlocked () {
		// A frozen timescale counts as blocked, so input stops while paused or after the level
		// ends even without BlockAllGameInput.
		return blockAllGameInput || Time.timeScale == 0f;
	}
		
	public UiManager GetUiManager() {
		return _ui;
	}
	
	public CameraManager GetCameraManager() {
		return _camMan;
	}
	
	public CharacterControl GetCurrentPlayer() {
		return currentPlayer;
	}
	
	public void LevelComplete() {
		// Repeat calls return here, so the event, the counter and the UI happen once per level.
		if (IsLevelComplete())
			return;
		LordaRel.CxApi.Analytics.TrackEvent("mx.level-complete", new Dictionary<string, object>() { 
			{ "scene", Application.loadedLevelName },
		  	{ "scene-number", Application.loadedLevel },
		   	{ "time-spent", Time.timeSinceLevelLoad }
		});
		// Counters are keyed by the name without the [ld] marker, so a scene and its [ld] variant
		// share one counter. For example, "Level3[ld]" raises "Level3.completed" from 0 to 1 on
		// the first completion.
		var lvlName = GetNonOptimizedLevelName();
		PlayerPrefs.SetInt(lvlName + ".completed", PlayerPrefs.GetInt(lvlName + ".completed", 0) + 1);
		_levelComplete = true;
		// From here on, IsPaused and IsAllGameInputBlocked return true.
		Time.timeScale = 0;
		if (OnLevelComplete != null) OnLevelComplete();
		_ui.ShowLevelCompleteUI(true);
	}

	public bool IsPaused () {
		return Time.timeScale == 0;
	}
	
	public bool IsGameOver() {
		return _gameOver;
	}
	
	public bool IsLevelComplete() {
		return _levelComplete;
	}

	private string GetNonOptimizedLevelName ()
	{
		string finalLevelName = Application.loadedLevelName;
		// Only a name ending in [ld] is changed. Replace then removes every occurrence of the
		// marker, not only the trailing one.
		if (finalLevelName.EndsWith("[ld]"))
			return finalLevelName.Replace("[ld]", string.Empty);

		return finalLevelName;
	}

	public void GameOver() {
		if (IsGameOver())
			return;
		LordaRel.CxApi.Analytics.TrackEvent("mx.level-failed", new Dictionary<string, object>() { 
			{ "scene", Application.loadedLevelName },
			{ "scene-number", Application.loadedLevel },
			{ "time-spent", Time.timeSinceLevelLoad }
		});
		var lvlName = GetNonOptimizedLevelName();
		PlayerPrefs.SetInt(lvlName + ".failed", PlayerPrefs.GetInt(lvlName + ".failed", 0) + 1);
		_gameOver = true;
		Time.timeScale = 0;
		if (OnGameOver != null) OnGameOver();
		_ui.ShowGameOverUI(true);
	}

	public void StartWalkthrough()
	{
		Application.LoadLevel(this.walkThroughScene);
	}
	
	public void CancelGameOver() {
		// This reverses GameOver's flag, timescale and UI, but the failed counter and the
		// analytics event stay recorded.
		_gameOver = false;
		Time.timeScale = 1;
		_ui.ShowGameOverUI(false);
	}

	public void RestartLevel() {
		var lvlName = restartLevelName;
		if (string.IsNullOrEmpty(lvlName))
			lvlName = Application.loadedLevelName;
		// An abort is reported only for a level still in progress, because a finished or failed
		// level was already reported.
		if (!IsGameOver() && !IsLevelComplete()) {
			LordaRel.CxApi.Analytics.TrackEvent("mx.level-abort", new Dictionary<string, object>() { 
				{ "scene", lvlName },
			  	{ "scene-number", Application.loadedLevel },
			   	{ "time-spent", Time.timeSinceLevelLoad },
				{ "type", "restart" }
			});
		}
		// Listeners run before the new load begins.
		if (OnLevelRestart != null) OnLevelRestart();
		LoadLevel(lvlName);
	}
	
	public void ExitToMenu() {
		if (!IsGameOver() && !IsLevelComplete()) {
			LordaRel.CxApi.Analytics.TrackEvent("mx.level-abort", new Dictionary<string, object>() { 
				{ "scene", Application.loadedLevelName },
			  	{ "scene-number", Application.loadedLevel },
			   	{ "time-spent", Time.timeSinceLevelLoad },
				{ "type", "exit" }
			});
		}
		LoadLevel(mainMenu);
	}

	private void LoadLevel (string levelName) {
		// A UiLoading in the scene handles the load when one exists; otherwise the scene is loaded
		// directly.
		var uiLoading = FindObjectOfType<UiLoading>();
		if (uiLoading != null)
			uiLoading.LoadLevel(levelName, false);
		else Application.LoadLevel(levelName);
	}

	public void PauseGame() {
		Time.timeScale = 0;
		_ui.ShowPausedUI(true);
	}
	
	public void ResumeGame() {
		Time.timeScale = 1;
		_ui.ShowPausedUI(false);
	}
	
	public int GetAliveNPCsCount() {
		return aliveNpc.Count;
	}

	public int GetDeadNPCsCount() {
		return deadNpc.Count;
	}

	public int GetAlivePlayersCount() {
		return alivePlayers.Count;
	}

	public int GetDeadPlayersCount() {
		return deadPlayers.Count;
	}

	public CharacterControl[] GetAllCharacters() {
		// Each getter returns a new array, so callers cannot change the internal lists through it.
		return allCharacters.ToArray(); 
	}
	
	public CharacterControl[] GetAlivePlayers() {
		return alivePlayers.ToArray(); 
	}

	public CharacterControl[] GetAliveNPCs() {
		return aliveNpc.ToArray();
	}
	
	public CharacterControl[] GetDeadPlayers() {
		return deadPlayers.ToArray();
	}

	public CharacterControl[] GetDeadNPCs() {
		return deadNpc.ToArray();
	}

	public void SetCurrentPlayer(CharacterControl pl) {
		currentPlayer = pl;
		if (OnChangePlayer != null) OnChangePlayer(currentPlayer);
	}

	private void OnCharacterCreate(CharacterControl cc) {
		allCharacters.Add(cc);
		// Because the current player is set only while none is assigned, the first Player-tagged
		// character registered becomes current.
		if(cc.gameObject.CompareTag("Player")) {
			alivePlayers.Add(cc);
			if(currentPlayer == null)
				SetCurrentPlayer(cc);
		}
		else
			aliveNpc.Add(cc);
	}
	
	private void OnCharacterDie(CharacterControl cc) {
		// The tag is read again at death to choose the pair of lists to update.
		if(cc.gameObject.CompareTag("Player")) {
			alivePlayers.Remove(cc);
			deadPlayers.Add(cc);
		}
		else {
			aliveNpc.Remove(cc);
			deadNpc.Add(cc);
		}
	}
	
	private void OnCharacterDestroy(CharacterControl cc) {
		// Removing from every list needs no check of which one holds the character, since
		// List.Remove does nothing for an absent item.
		allCharacters.Remove(cc);
		aliveNpc.Remove(cc);
		alivePlayers.Remove(cc);
		deadNpc.Remove(cc);
		deadPlayers.Remove(cc);
	}
	
	private void DebuStatus() {
		Debug.Log("~~~~~~~Character Indexing Server~~~~~~~~");
		Debug.Log("ALL: " + allCharacters.Count);
		Debug.Log("Alive Plr: " + alivePlayers.Count);
		Debug.Log("Alive Npc: " + aliveNpc.Count);
		Debug.Log("Dead Plr: " + deadPlayers.Count);
		Debug.Log("Dead Npc: " + deadNpc.Count);
		Debug.Log("~~~~~~~Character Indexing Server~~~~~~~~");
		
	}

	public void Explosion(Collider col, string[] tags, float power, float radius, Vector3 position, int damage)
	{
	}
	
	public void HitImpactObject(Rigidbody rb, float power, float radius, Vector3 position, int damage) {
		// A single given rigidbody is pushed directly, with no sphere query and no tag filter.
		ApplyForceToObject(rb, power, radius, position, damage);
	}

	public void Explosion(float power, float radius, Vector3 position) {
		// The shorter overloads pass no tag filter and a damage of 1 for both near and far.
		Explosion(power, radius, position, null, 1, 1);
	}
	
	public void Explosion(float power, float radius, Vector3 position, string[] tags) {
		Explosion(power, radius, position, tags, 1, 1);
	}
	
	public void Explosion(float power, float radius, Vector3 position, string[] tags, int damageFar, int damageNear) {
		
		// This records characters already handled, so a ragdolled character gets force and damage
		// only once even when several of its colliders are in range.
		List<CharacterControl> receivedEffect = new List<CharacterControl>();
		
		Collider[] cols = Physics.OverlapSphere(position, radius);
		foreach (var col in cols) {
			// A collider counts only if it has a Rigidbody on its own object and passes the tag
			// filter.
			if (col != null && col.GetComponent<Rigidbody>() != null && TagCheck(tags, col.gameObject)) {
				CharacterControl cc = CharacterUtil.GetCharacterRoot(col.gameObject);
				bool ragdolled = false;
				if(cc != null) ragdolled = cc.ragdolled;
				// A ragdolled character is treated as a whole. Force goes to its root rigidbody,
				// which ApplyForceToObject spreads over its child bodies.
				if(ragdolled) {
					if(receivedEffect.Contains(cc) == false) {
						float dist = Vector3.Distance(position, col.transform.position);
						int dmg = CalcDamage(radius, dist, damageFar, damageNear);
						ApplyForceToObject(cc.GetComponent<Rigidbody>(), power, radius, position, dmg);
						receivedEffect.Add(cc);
					}
				}
				else {
					// When the character is not ragdolled, colliders for which IsCharacterChild is
					// true are skipped.
					if(CharacterUtil.IsCharacterChild(col.gameObject) == false) {
						float dist = Vector3.Distance(position, col.transform.position);
						int dmg = CalcDamage(radius, dist, damageFar, damageNear);
						
						ApplyForceToObject(col.GetComponent<Rigidbody>(), power, radius, position, dmg);
						if(cc != null) receivedEffect.Add(cc);
					}
				}
			}
		}
		
		receivedEffect = null;
	}
	
	private int CalcDamage(float radius, float distance, int damageFar, int damageNear) {
		// Near damage applies within half the radius and far damage beyond it. A radius of 1 or
		// less always gives near damage. For example, with radius 10, distance 6 is more than 5
		// and gives damageFar, while distance 5 gives damageNear.
		if(damageFar == damageNear) return damageNear;
		if(radius <= 1) return damageNear;
		int tDamage = damageNear;
		if(distance > (radius / 2f)) tDamage = damageFar;
		return tDamage;
	}
	
	public bool TagCheck(string[] tags, GameObject go) {
		// A null or empty tag list matches every object.
		if(tags == null) return true;
		if(tags.Length == 0) return true;
		
		foreach(var v in tags) {
			if(go.CompareTag(v)) return true;
		}
		
		return false;
	}
	
	protected GameObject GetOuterObject(Rigidbody rb) {
		var cc = CharacterUtil.GetCharacterRoot(rb.gameObject);
		if(cc) return cc.gameObject;
		return rb.gameObject;
	}

	protected GameObject GetOuterObject(Rigidbody rb, out CharacterControl cc) {
		// This hands back the owning character, or null, through cc, and returns the character's
		// object or else the body's own object.
		cc = CharacterUtil.GetCharacterRoot(rb.gameObject);
		if(cc) return cc.gameObject;
		return rb.gameObject;
	}

	private void ApplyForceToObject(Rigidbody rb, float power, float radius, Vector3 position, int damage) {
		CharacterControl cc;
		var go = GetOuterObject(rb, out cc);
		// The message goes to the outer object, so a character receives it at its root even when
		// one limb was hit. Objects without a handler are ignored.
		go.SendMessage("OnWeaponHit", damage, SendMessageOptions.DontRequireReceiver);
		// All of a character's non-kinematic child bodies are pushed only when the body is the
		// character's root. A hit on a limb pushes just that limb.
		if(cc && rb.gameObject == cc.gameObject) {
			var rbs = cc.gameObject.GetComponentsInChildren<Rigidbody>();
			foreach(var rb2 in rbs) {
				if(!rb2.isKinematic)
				StartCoroutine(ApplyTheForceNextFrame(rb2, power, radius, position, damage));
			}
		} else {
			StartCoroutine(ApplyTheForceNextFrame(rb, power, radius, position, damage));
		}
	}

	IEnumerator ApplyTheForceNextFrame(Rigidbody rb, float power, float radius, Vector3 position, int damage) {
		// The force starts after this frame and the next physics step, then is applied on five
		// fixed updates, losing a tenth each time. For example, power 100 gives 100, 90, 81, 72.9
		// and 65.61.
		yield return new WaitForEndOfFrame();
		yield return new WaitForFixedUpdate();
		if(!rb.isKinematic) {
		int i = 5;
		while(i > 0) {
			_ApplyForceToObject (rb, power, radius, position, damage);
			yield return new WaitForFixedUpdate();
			power -= power / 10f;
			i--;
		}
		} else {
			// Kinematic bodies are not moved by forces, so they only get a log line.
			Debug.Log("Applying force to isKinematic RB");
		}
	}

	private void _ApplyForceToObject(Rigidbody rb, float power, float radius, Vector3 position, int damage) {
		rb.AddExplosionForce(power, position, radius);
	}
}
