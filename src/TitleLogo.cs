using UnityEngine;

public class TitleLogo : MonoBehaviour {
	public Transform tr;
	float t = 0.0f;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		t+=Time.deltaTime;
		// Sine output is in degrees, so the logo rocks by at most one degree.
		tr.localRotation = Quaternion.Euler(0, 0, Mathf.Sin (t * 2.3f));
		float x = 1.0f+Mathf.Cos(t*1.76f)*0.05f;
		tr.localScale = new Vector3(x, x, 1.0f);
	}
}
