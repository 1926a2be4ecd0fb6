using UnityEngine;

public class Trap1 : MonoBehaviour {
	float t;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		t+=Time.deltaTime;
		Vector3 p = transform.localPosition;
		// Bobs between about -1.49 and -0.49.
		p.y = Mathf.Sin (t * 1.5f) / 2.0f - 0.99f;
		transform.localPosition = p;
	}
}
