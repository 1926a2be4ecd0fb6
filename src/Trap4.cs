/*
 * A spinning, bobbing trap whose emission shifts between green and red; unlike the other traps it
 * keeps moving during its cooldown, which ends once t passes nt, 8 s after Hit.
 */
using UnityEngine;

public class Trap4 : MonoBehaviour {
	public Material m;
	bool isstopped;
	float t;
	float nt;
	// Use this for initialization
	void Start () {
		m = GetComponent<MeshRenderer> ().sharedMaterial;
	}
	
	public void Hit() {
		GetComponent<AudioSource> ().Play ();
		isstopped = true;
		nt = t+8;
	}
	public bool isStopped () {
		return isstopped;
	}
	void Update () {
		t+=Time.deltaTime;
		if (isstopped) {
			if (nt < t) {
				isstopped = false;
			}
		}
		transform.localRotation = Quaternion.Euler (0, t * 72, 0);
		float y = 0.3f + Mathf.Cos (t*1.6f) * 0.3f;
		transform.localPosition = new Vector3 (transform.localPosition.x, y, transform.localPosition.z);
		// r stays within 0 to 0.4, and green is 0.4 minus r.
		float r = (Mathf.Sin (t * 0.62f)+1)*0.2f;
		m.SetColor ("_EmissionColor", new Color(r, 0.4f-r, 0));
	}
}
