/*
 * Loads and runs the scene's Lua scripts with MoonSharp. Start registers host functions, lets
 * every ScriptComponent add its own, then loads the core script and each script under Lua/ plus
 * the scene name, first turning display lines into ___p calls with ConvertLua. Once loading
 * reaches STOPPED, Update starts ___gameloop once as a MoonSharp coroutine, stepped by a Unity
 * coroutine that waits one frame or the number of seconds each yield returns. Any failure sets
 * ERROR, which halts loading and running and draws the message in the middle of the screen.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Text;
using MoonSharp.Interpreter;
using UnityEngine.SceneManagement;

// MoonSharpの実行にかかわるすべて
public class ScriptManager : MonoBehaviour {
	Script script;
	/// <summary>
	/// The Lua coroutine that RunScript steps.
	/// </summary>
	DynValue luaCoroutine;
	GUIStyle guiStyleInfo;
	GUIStyleState guiStyleStateInfo;
	public enum ScriptingMode {
		INITIALIZING,
		EXECUTING,
		STOPPED,
		ERROR
	}
	/// <summary>
	/// Goes from INITIALIZING to STOPPED after loading, to EXECUTING while the loop runs and back
	/// to STOPPED when it ends; ERROR is never left.
	/// </summary>
	ScriptingMode scriptingMode;
	string errorText;
	/// <summary>
	/// Keeps the game loop from starting a second time once RunScript returns to STOPPED.
	/// </summary>
	bool startFlag;

	public Font font;

	public class ScriptConvertException : Exception{
		public ScriptConvertException() {}
		public ScriptConvertException(string message) : base(message) {}
		public ScriptConvertException(string message, Exception inner) : base(message, inner) {}
	}

	void Awake() {
		// Made in Awake so the Script exists before any component's Start calls GetScript.
		script = new Script ();
		startFlag = false;
	}


	// Use this for initialization
	void Start () {
		InitializeScript ();
		guiStyleInfo = new GUIStyle();
		guiStyleInfo.fontSize = Screen.height / 24;
		guiStyleInfo.font = font;
		guiStyleStateInfo = new GUIStyleState();
		guiStyleStateInfo.textColor = Color.white;
		guiStyleInfo.normal = guiStyleStateInfo;
		StartCoroutine (ReadScript ());
	}
	
	// Update is called once per frame
	void Update () {
		if (!startFlag && GetScriptingMode () == ScriptingMode.STOPPED) {
			StartCoroutine(RunScript("___gameloop"));
			startFlag = true;
		}
	}

	/// <summary>
	/// Once ERROR is set, ReadScript and RunScript stop and Update never starts the loop.
	/// </summary>
	void Error(string message) {
		scriptingMode = ScriptingMode.ERROR;
		errorText = message;
	}

	// InitializeScript : こまごまとした初期化
	void InitializeScript() {
		scriptingMode = ScriptingMode.INITIALIZING;
		script.Globals["log"]=(Action<string>) ((mes) => Debug.Log(mes));
		// Real time, which keeps counting while the game is paused.
		script.Globals["gettimer"]= (Func<float>) (() => Time.realtimeSinceStartup);
		// SendMessage goes to this manager's own GameObject; a nil parameter calls the method with
		// no argument.
		script.Globals["send"]=(Action<string,object>) ((methodName, param) => {
			if (param==null) {
				SendMessage(methodName);
			}else {
				SendMessage(methodName, param);
			}
		});
		// Each ScriptComponent registers its functions here, after the host ones and before any
		// script runs.
		ScriptComponent[] ssc = FindObjectsOfType<ScriptComponent> ();
		foreach (ScriptComponent sc in ssc) {
			sc.OnInitialize();
		}
	}
	public void SetPrintAction(Action<string, string> f) {
		// ConvertLua emits calls to ___p, so this must be set before the game loop prints.
		script.Globals["___p"]=f;
	}
	public Script GetScript() {
		return script;
	}
	public ScriptingMode GetScriptingMode() {
		return scriptingMode;
	}
	IEnumerator ReadScript() {
		if (scriptingMode != ScriptingMode.INITIALIZING) {
			Error ("ロード済みのスクリプトをさらに初期化しようとしました。");
			yield break;
		}

		// コアスクリプトファイルのロード
		TextAsset core = Resources.Load<TextAsset> ("Lua/core");
		try {
			// The core script runs before any scene script.
			script.DoString(core.text, null, core.name);
		} catch (InterpreterException e) {
			Error("コアスクリプトコンパイルエラー：\n" + e.DecoratedMessage);
			yield break;
		}

		// シーンに含まれているスクリプトファイルのロード

		string path = "Lua/";
		Scene scene = SceneManager.GetActiveScene();
		// An empty folder is an error, and the first script that fails to convert or compile stops
		// the whole load.
		TextAsset[] scriptSources = Resources.LoadAll<TextAsset>(path+scene.name+"/");
		if (scriptSources.Length == 0) {
			Error("実行するスクリプトがありません。");
			yield break;
		}
		foreach (TextAsset script_source in scriptSources) {
			string ss = script_source.text;
			try {
				ss = ConvertLua(ss);
			} catch (ScriptConvertException e) {
				Error("コンバートエラー：\n(" + script_source.name + ")" + e.Message);
				yield break;
			}
			try {
				script.DoString(ss, null, script_source.name);
			} catch (InterpreterException e) {
				Error("Luaコンパイルエラー：\n" + e.DecoratedMessage);
				yield break;
			}
		}
		scriptingMode = ScriptingMode.STOPPED;
	}
	// ゲームループ中なら他のことはできない
	IEnumerator RunScript(string funcName) {
		if (scriptingMode != ScriptingMode.STOPPED) {
			Error("停止状態ではないのにスクリプトを実行しようとしました。");
			yield break;
		}
		scriptingMode = ScriptingMode.EXECUTING;
		DynValue func = script.Globals.Get (funcName);
		if (func.Type == DataType.Nil) {
			Error("関数" + funcName + "がありません。"); yield break;
		}
		try {
			luaCoroutine = script.CreateCoroutine (func);
		} catch (Exception e) {
			Error ("関数" + funcName + "が起動できません。:\n " + e.Message);
			yield break;
		}

		while (true) {
			double waitTime;
			try {
				// Resume runs Lua until its next yield; a nil result waits one frame and a number
				// waits that many seconds, e.g. coroutine.yield(1.5) pauses the loop 1.5 s.
				DynValue res = luaCoroutine.Coroutine.Resume ();
				if (res.IsNil ()) {
					waitTime = 0;
				} else {
					waitTime = res.Number;
				}
			} catch (InterpreterException e) {
				Error("実行時エラー：\n" + e.DecoratedMessage);
				yield break;
			} catch (Exception e) {
				Error("実行時エラー：\n" + e.Message);
				yield break;
			}
			// A finished coroutine ends the loop without waiting and returns the mode to STOPPED.
			if (luaCoroutine.Coroutine.State == CoroutineState.Dead) {
				break;
			}
			if (waitTime == 0) {
				yield return null;
			} else {
				// WaitForSeconds uses scaled time, so these waits halt while the game is paused;
				// one-frame waits do not.
				yield return new WaitForSeconds((float)waitTime);
			}
		}
		scriptingMode = ScriptingMode.STOPPED;
	}

	void OnGUI() {
		if (string.IsNullOrEmpty (errorText)) {
			return;
		}
		GUIContent content = new GUIContent(errorText);
		// Centres the label at its measured size inside a box with a 10-pixel border, e.g. 300 by
		// 40 text on 1920 by 1080 puts the label at 810, 520 and the box at 800, 510, sized 320 by
		// 60.
		Vector2 size = guiStyleInfo.CalcSize (content);
		int w = (int)Math.Ceiling(size.x);
		int h = (int)Math.Ceiling(size.y);
		GUI.Box(new Rect((Screen.width-w)/2-10, (Screen.height-h)/2-10, w+20, h+20), string.Empty);
		GUI.Label(new Rect((Screen.width-w)/2, (Screen.height-h)/2, w, h), errorText, guiStyleInfo);
	}


	// スクリプトをLuaに変換する
	string ConvertLua(string slua) {
		// A line that starts, after whitespace, with '>', '[' or a character above '~' is a
		// display line, and every other line is Lua copied unchanged. [A]Hi becomes ___p
		// ("A","Hi") and >Hi becomes ___p ("","Hi"); each line keeps one line break, so Lua error
		// lines match the source.
		StringBuilder sb = new StringBuilder ();
		bool bEof = false;
		int currentLine = 1;
		int i = 0;
		// An empty script converts to nothing.
		if (slua.Length == 0) {
			return "";
		}
		// Lua部分はそのまま保存する。
		// 行頭の命令はLuaに変換する。
		for (;;) {
			// 空白は飛ばす
			while(slua [i] <= '~' && Char.IsWhiteSpace (slua [i])) {
				// Leading whitespace is copied as is while counting line breaks; reaching the end
				// here finishes the conversion.
				if (slua[i] == '\n') {
					currentLine ++;
				}
				sb.Append (slua [i]);
				i++;
				if (i >= slua.Length) {
					bEof = true;
					break;
				}
			}
			if (bEof) {
				break;
			}
			// A Lua line is copied up to and including its line break.
			if (slua [i] != '>' && slua [i] != '[' && slua [i] <= '~') {
				// Luaなのでそのまま保存する
				for (;;) {
					if (i >= slua.Length) {
						bEof = true;
						break;
					}
					char c = slua [i];
					i++;
					sb.Append (c);
					if (c == '\n') {
						currentLine++;
						break;
					}
				}
				if (bEof) {
					break;
				}
			}else {
				// 命令発見
				if (slua [i] == '>') {
					// Only '>' is dropped; a line starting with '[' or other text keeps that first
					// character for the tag or body.
					i++;
				}
				// <xxx> xxの部分を取る
				StringBuilder tag;// 表示名のタグ
				StringBuilder body = new StringBuilder();
				if(i < slua.Length && slua[i] == '[') {
					i++;
					tag = new StringBuilder();
					// The tag runs to the next ']'; a line break or the end of text before it
					// throws with the current line number.
					while (i >= slua.Length || slua[i] != ']') {
						if (i >= slua.Length || slua[i] == '\n') {
							throw new ScriptConvertException (currentLine + "行目の表示文タグが閉じられていません。");
						}
						tag.Append (slua [i]);
						i++;
					}
					i++;
				} else {
					tag = new StringBuilder ();
				}
				// 演出名を改行もしくは終端まで取る
				for(;;) {
					// The body runs to CR, LF or the end; a CR LF pair is consumed as one break.
					if (i >= slua.Length || slua[i] =='\r' || slua[i] == '\n') {
						break;
					}
					body.Append (slua [i]);
					i++;
				}
				if (i < slua.Length && slua[i]=='\r') {
					i++;
				}
				if (i < slua.Length && slua[i] == '\n') {
					i++;
					currentLine++;
				}
				// 置換して追加
				tag = EscapeString (tag);
				// Escaping keeps quotes and backslashes in the text from ending the Lua string.
				body=EscapeString (body);
				sb.Append ("___p (\"");
				sb.Append (tag);
				sb.Append ("\",\"");
				sb.Append (body);
				sb.Append ("\")\n");
			}
			if (i >= slua.Length) {
				break;
			}
		}
		return sb.ToString ();
	}
	/// <summary>
	/// Returns a new builder in which each double quote and backslash is preceded by a backslash.
	/// </summary>
	StringBuilder EscapeString(StringBuilder s) {
		StringBuilder sb = new StringBuilder ();
		for (int i = 0; i < s.Length; i++) {
			switch (s [i]) {
			case '\"':
				sb.Append ("\\\"");
				break;
			case '\\':
				sb.Append ("\\\\");
				break;
			default:
				sb.Append (s [i]);
				break;
			}
		}
		return sb;
	}
}
