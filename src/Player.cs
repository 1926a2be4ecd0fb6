/*
 * Runs the player character in a play scene: it counts coins, shows a running time, reacts to
 * three kinds of trap, draws the pause and back-to-title menus, and reads and writes best times in
 * an ini file. Time is kept in whole hundredths of a second since Start, and the fifth coin fixes
 * it in the static score and stops the running display. Lua scripts reach the player through the
 * info global and the print action, which fill the info window, and the player reports coins back
 * with Send. Pausing sets the time scale to zero, which also halts the clock and the knock-back
 * slide.
 */
using UnityEngine;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine.UI;
using UnityStandardAssets;
using UnityStandardAssets.Characters;
using UnityStandardAssets.Characters.ThirdPerson;
using UnityEngine.SceneManagement;

public class Player : ScriptComponent {
	float st;
	public GameObject infoWindow;
	public BoxCollider hipCollider;
	public enum GameMode {
		PLAY,
		PAUSE,
		TITLEYESNO
	}
	static public GameMode gameMode;
	/// <summary>
	/// Time in hundredths of a second; 360000 shows as 60:00:00 through GetTimeString and matches
	/// the default GetHiscore returns when no record exists.
	/// </summary>
	public static int score = 360000;
	public static int stage=1;
	/// <summary>
	/// While backmode is true, Update slides the player backwards and skips the timer refresh;
	/// backtime is the seconds of slide left.
	/// </summary>
	bool backmode;
	float backtime;
	GUIStyle guiStyleInfo;
	GUIStyleState guiStyleStateInfo;
	public GUISkin buttonSkin;
	int coin;
	public UnityEngine.UI.Text timeText;
	public UnityEngine.UI.Text coinText;
	public Font font;
	public MeshRenderer plainRenderer;
	Rigidbody rb;
	ThirdPersonUserControl tpuc;
	/// <summary>
	/// Seconds since the last refresh of the timer text.
	/// </summary>
	float deltaTimeCounter;
	// Use this for initialization
	void Start() {
		rb = GetComponent<Rigidbody> ();
		tpuc = GetComponent<ThirdPersonUserControl> ();
		gameMode = GameMode.PLAY;
		Cursor.visible = false;
		Cursor.lockState = CursorLockMode.Locked;
		// Time.time follows the time scale, so time spent paused is not counted.
		st = Time.time;
		guiStyleInfo = new GUIStyle();
		// Font size follows screen height, e.g. 1080 pixels gives 67.
		guiStyleInfo.fontSize = Screen.height / 16;
		guiStyleInfo.font = font;
		guiStyleStateInfo = new GUIStyleState();
		guiStyleStateInfo.textColor = Color.white;
		guiStyleInfo.normal = guiStyleStateInfo;
		UpdateCoinText ();
		infoWindow.SetActive (false);
		// Lets Lua call info(text, seconds); GetScript relies on the manager found in Awake.
		GetScript().Globals["info"]=(System.Action<string, float>) Info;
	}
	// Display lines of the scripts are shown in the info window, the speaker's name above the text.
	public override void OnInitialize() {
		// ___p is the call ConvertLua writes for each display line; an empty tag shows the body
		// alone.
		GetManager ().SetPrintAction ((tag, body) => Info (tag == "" ? body : tag + "\n" + body, 3.0f));
	}
	public void Info(string mes, float t) {
		infoWindow.GetComponentInChildren<UnityEngine.UI.Text> ().text = mes;
		infoWindow.SetActive(true);
		// A newer message cancels the erase of an earlier one, so it stays its own time.
		CancelInvoke ("InfoErase");
		Invoke ("InfoErase", t);
	}
	public void InfoErase() {
		infoWindow.SetActive (false);
	}
	void OnTriggerEnter(Collider other) {
		if (other.tag == "Coin") {
			GetComponent<AudioSource>().Play ();
			// Destroying the coin first keeps it from triggering again; Send then queues getcoin
			// with no parameter for the Lua loop.
			Destroy(other.gameObject);
			Send("getcoin");
			coin++;
			// Only the fifth coin fixes the time, e.g. 83.456 s becomes 8345 and shows 01:23:45;
			// the refresh in Update stops at the same count.
			if (coin == 5) {
				score = (int)((Time.time - st) * 100.0f);
				UpdateTime(score);
			}
			UpdateCoinText();
		} else if (other.tag == "Trap2") {
			// A trap in its cooldown does nothing.
			if (other.gameObject.GetComponent<Trap2> ().isStopped ()) {
				return;
			}
			// SendMessage calls the trap's Hit, which starts that cooldown.
			other.gameObject.SendMessage("Hit");
			tpuc.Trap2();
			rb.angularVelocity = new Vector3 (0, 0, 0);
			// Clears any spin and launches the player straight up at 8 units a second.
			rb.velocity = new Vector3 (0, 8.0f, 0);
		} else if (other.tag == "Trap3") {
			if (other.gameObject.GetComponent<Trap3> ().isStopped ()) {
				return;
			}
			other.gameObject.SendMessage ("Hit");
			tpuc.Trap3 ();
			GetComponent<Animator> ().SetTrigger ("Down");
			GetComponent<UnityChan.FaceUpdate> ().OnCallChangeFace ("damaged@sd_hmd");
			rb.angularVelocity = new Vector3 (0, 0, 0);
			rb.velocity = new Vector3 (0, 0, 0);
		} else if (other.tag == "Trap4") {
			if (other.gameObject.GetComponent<Trap4> ().isStopped ()) {
				return;
			}
			other.gameObject.SendMessage("Hit");
			tpuc.Trap4();
			GetComponent<Animator> ().SetTrigger ("Down");
			GetComponent<UnityChan.FaceUpdate> ().OnCallChangeFace ("damaged@sd_hmd");
			// Knock-down: Update slides the player back for 2 s while the hip box replaces the
			// capsule collider.
			backmode = true;
			backtime = 2.0f;
			ColliderChange (true);
		}
	}

	/// <summary>
	/// Swaps the standing capsule collider for the hip box while the player lies down, and back
	/// again; after each call exactly one of the two is enabled.
	/// </summary>
	void ColliderChange (bool isDown) {
		if (isDown) {
			GetComponent<CapsuleCollider> ().enabled = false;
			hipCollider.enabled = true;
		} else {
			GetComponent<CapsuleCollider> ().enabled = true;
			hipCollider.enabled = false;
		}
	}
	void UpdateCoinText() {
		coinText.text = string.Format("{0}枚", coin);
	}

	/// <summary>
	/// Splits hundredths into minutes, seconds and hundredths, e.g. 12345 gives 2, 3 and 45 and
	/// shows 02:03:45; minutes above 99 print with more digits.
	/// </summary>
	static public string GetTimeString(int t) {
		int m = t / 6000;
		int t2 = t % 6000;
		int s = t2 / 100;
		int p = t2 % 100;
		return string.Format("{0:00}:{1:00}:{2:00}", m, s, p);
	}
	void UpdateTime(int nowScore) {
		timeText.text = GetTimeString(nowScore);
	}
	void Clear() {
		// Invoke waits 3 s of scaled time, so the scene change is held while paused.
		Invoke ("Clear_Inner", 3.0f);
	}
	void Clear_Inner() {
		// Hands the plane's shared material to ClearScript before the clear scene loads.
		ClearScript.pm = plainRenderer.sharedMaterial;
		SceneManager.LoadScene("clear");
	}

	// Update is called once per frame
	void Update () {
		// Escape toggles; from PAUSE or the confirmation state it returns to play.
		if (Input.GetKeyUp (KeyCode.Escape)) {
			if (gameMode == GameMode.PLAY) {
				gameMode = GameMode.PAUSE;
				Time.timeScale = 0;
				Cursor.visible = true;
				Cursor.lockState = CursorLockMode.None;
			} else {
				gameMode = GameMode.PLAY;
				Time.timeScale = 1;
				Cursor.visible = false;
				Cursor.lockState = CursorLockMode.Locked;
			}
		}
		if (backmode) {
			backtime -= Time.deltaTime;
			if (backtime < 0) {
				backmode = false;
				ColliderChange (false);
			} else {
				Vector3 p = transform.position;
				// Step is backtime squared times 1.8 a second (0.03 a frame at 60 frames a second), so
				// 2 s left moves 7.2 units a second; a paused game moves nothing.
				p -= transform.forward * backtime * backtime * 1.8f * Time.deltaTime;
				transform.position = p;
				// Returning here skips the timer refresh during the slide; the clock itself keeps
				// running from st.
				return;
			}
		}
		if (coin < 5) {
			deltaTimeCounter += Time.deltaTime;
			// Refreshes the text at most about 50 times a second.
			if (deltaTimeCounter > 0.02f) {
				deltaTimeCounter = 0;
				UpdateTime ((int)((Time.time - st) * 100));
			}
		}
	}
	static public int GetHiscore(int stage) {
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.Capacity = 256;

		// Takes the folder above Application.dataPath, which on a Windows build is the folder
		// holding the executable, and uses record.ini there.
		string exePath = Application.dataPath.Substring(0, Application.dataPath.LastIndexOf("/"));
		exePath += "/" + "record.ini";
		// Section UniZeni, key st plus the stage number; with no entry the default 360000 comes
		// back, and int.Parse throws on text that is not a whole number.
		GetPrivateProfileString("UniZeni", "st" + stage, "360000", stringBuilder, stringBuilder.Capacity, exePath);
		return int.Parse(stringBuilder.ToString());
	}
	static public void SetHiscore(int stage, int score) {
		string exePath = Application.dataPath.Substring(0, Application.dataPath.LastIndexOf("/"));
		exePath += "/" + "record.ini";
		// Writes the score as decimal text under the same key GetHiscore reads.
		WritePrivateProfileString("UniZeni", "st" + stage, score.ToString(), exePath);		
	}

private void OnGUI()
{
		// The menus are drawn only outside play.
		if (gameMode == GameMode.PLAY) {
			return;
		}
		if (gameMode == GameMode.PAUSE) {
			// Both pause buttons are 200 by 50, centred and set 50 pixels above and below the
			// middle; the first moves to the confirmation state.
			if (GUI.Button (new Rect ((Screen.width - 200) / 2, (Screen.height - 50) / 2 - 50, 200, 50), "タイトルに戻る", buttonSkin.GetStyle ("button"))) {
				gameMode = GameMode.TITLEYESNO;
				return;
			}
			if (GUI.Button (new Rect ((Screen.width - 200) / 2, (Screen.height - 50) / 2 + 50, 200, 50), "ゲームに戻る", buttonSkin.GetStyle ("button"))) {
				gameMode = GameMode.PLAY;
				Time.timeScale = 1;
				Cursor.visible = false;
				Cursor.lockState = CursorLockMode.Locked;
				return;
			}
		} else {
			GUI.Box (new Rect ((Screen.width - 500) / 2, (Screen.height - 50) / 2 - 50, 500, 150), "タイトルに戻ってもいいですか？", buttonSkin.GetStyle("box"));
			if (GUI.Button (new Rect ((Screen.width - 200) / 2 - 125, (Screen.height - 50) / 2 + 30, 200, 50), "はい", buttonSkin.GetStyle("button"))) {
				// The time scale is global and outlives the scene, so it is reset before loading
				// the title.
				Time.timeScale = 1;
				SceneManager.LoadScene ("title");
			}
			if (GUI.Button (new Rect ((Screen.width - 200) / 2 + 125, (Screen.height - 50) / 2 + 30, 200, 50), "いいえ", buttonSkin.GetStyle("button"))) {
				gameMode = GameMode.PLAY;
				Time.timeScale = 1;
				Cursor.visible = false;
				Cursor.lockState = CursorLockMode.Locked;
				return;
			}
		}
}

	/// <summary>
	/// Windows profile-file functions from kernel32, so the record file works only where that
	/// library exists.
	/// </summary>
	[DllImport("kernel32.dll")]
	private static extern int GetPrivateProfileString( string lpApplicationName,  string lpKeyName,  string lpDefault,    StringBuilder lpReturnedstring,  int nSize,  string lpFileName);

	[DllImport("kernel32.dll")]
	private static extern int WritePrivateProfileString( string lpApplicationName,  string lpKeyName,  string lpstring,  string lpFileName);
}
