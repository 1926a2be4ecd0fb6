using UnityEngine;
using UnityEngine.SceneManagement;

public class HiscoreScript : MonoBehaviour {
	public UnityEngine.UI.Text st1;
	public UnityEngine.UI.Text st2;
	public UnityEngine.UI.Text st3;
	// Use this for initialization
	void Start () {
		// Slots 0 to 2 match Player.stage values set on the stage select screen.
		st1.text = Player.GetTimeString(Player.GetHiscore(0));
		st2.text = Player.GetTimeString(Player.GetHiscore(1));
		st3.text = Player.GetTimeString(Player.GetHiscore(2));
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	/// <summary>
	/// Bound to a UI button; returns to the title scene.
	/// </summary>
	public void Back() {
		SceneManager.LoadScene("title");
	}
}
