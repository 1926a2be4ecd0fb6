/*
 * A trap that spins, changes size and height and cycles its colour until Hit freezes it for 5 s,
 * during which Player ignores it. Hit saves the animation time in bt and Update restores it, so
 * motion resumes where it stopped.
 */
using UnityEngine;

public class Trap2 : MonoBehaviour {
	public Material m;
	bool isstopped;
	float bt;
	float t;
	// Use this for initialization
	void Start () {
		// Colours the shared material, so every object using it changes too.
		m = GetComponent<MeshRenderer> ().sharedMaterial;
	}
	public void Hit() {
		isstopped = true;
		bt = t;
		t = 0;
		GetComponent<AudioSource> ().Play ();
	}
	public bool isStopped () {
		return isstopped;
	}
	// Update is called once per frame
	void Update () {
		t+=Time.deltaTime;
		if (isstopped) {
			if (t < 5) {
				return;
			}
			isstopped = false;
			t = bt;
			return;
		}
		transform.localRotation = Quaternion.Euler (90, t * 15, 0);
		float x = 2.5f + Mathf.Sin (t) * 0.25f;
		transform.localScale = new Vector3 (x, x, x);
		float y = 0.2f + Mathf.Cos (t*1.2f) * 0.1f;
		transform.localPosition = new Vector3 (transform.localPosition.x, y, transform.localPosition.z);
		float r = Mathf.Sin (t * 0.62f+72.0f) * 0.3f + 0.7f;
		float g = Mathf.Sin (t * 1.42f+31.0f) * 0.3f + 0.7f;
		float b = Mathf.Sin (t * 0.73f+203.0f) * 0.3f + 0.7f;
		m.SetColor ("_Color", new Color(r, g, b));
	}
}
