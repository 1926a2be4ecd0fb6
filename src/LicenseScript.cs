using UnityEngine;
using UnityEngine.SceneManagement;

public class LicenseScript : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		// Held left button on any frame leaves, so one click is enough.
		if (Input.GetMouseButton(0)) {
			SceneManager.LoadScene("title");
		}
	}
}
