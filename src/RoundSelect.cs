using UnityEngine;
using UnityEngine.SceneManagement;

public class RoundSelect : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	/// <summary>
	/// Stage index is passed through the static Player.stage because all three stages share the
	/// "test" scene.
	/// </summary>
	public void Stage1() {
		Player.stage = 0;
		SceneManager.LoadScene("test");
	}
	public void Stage2() {
		Player.stage = 1;
		SceneManager.LoadScene("test");
	}
	public void Stage3() {
		Player.stage = 2;
		SceneManager.LoadScene("test");
	}
	public void Back() {
		SceneManager.LoadScene("title");
	}
}
