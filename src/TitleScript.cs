/*
 * Title screen: Start shows and frees the cursor that play locked and plays the walking animation;
 * the button handlers load the round select, license or hiscore scene, or quit.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class TitleScript : MonoBehaviour {
	public Animator anim;
	// Use this for initialization
	void Start () {
		Cursor.visible = true;
		Cursor.lockState = CursorLockMode.None;
		anim.Play("Walking@loop");
	}
	
	// Update is called once per frame
	void Update () {
	}
	public void StartButton() {
		SceneManager.LoadScene("roundselect");
	}
	public void LicenseButton() {
		SceneManager.LoadScene("license");
	}
	public void HiScoreButton() {
		SceneManager.LoadScene("hiscore");
	}
	public void QuitButton() {
		Application.Quit();
	}
}
