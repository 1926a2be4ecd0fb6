/*
 * Base for components that talk to the Lua side. Awake finds the scene's ScriptManager, and
 * GetScript and Send work only after that. Send appends a table of function name then parameter to
 * the Lua global ___gameloopstack.
 */
using UnityEngine;
using MoonSharp.Interpreter;

// MonoBehaviour の代わりにスクリプトを直接参照するコンポーネント
public class ScriptComponent : MonoBehaviour {

	ScriptManager manager;
	public ScriptManager GetManager() {
		return manager;
	}
	public void Send(string funcName, object param = null) {
		Script script = GetScript ();
		Table gameloopstack = script.Globals.Get ("___gameloopstack").Table;
		Table newTable = new Table(script);
		newTable.Append(DynValue.FromObject(script, funcName));
		newTable.Append(DynValue.FromObject(script, param));
		gameloopstack.Append (DynValue.NewTable(newTable));
	}
	public Script GetScript() {
		return manager.GetScript ();
	}

	public virtual void Awake() {
		manager = FindObjectOfType<ScriptManager>();
	}
	public virtual void OnInitialize() {	
	}
}
