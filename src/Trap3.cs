/*
 * A trap with no motion of its own: Hit plays sound and particles, then Update stops the particles
 * after 3 s and ends the 10 s cooldown, restoring the saved time.
 */
using UnityEngine;

public class Trap3 : MonoBehaviour {
	bool isstopped;
	float bt;
	float t;
	// Use this for initialization
	void Start () {
	
	}
	public void Hit() {
		isstopped = true;
		bt = t;
		t = 0;
		GetComponent<AudioSource> ().Play ();
		GetComponent<ParticleSystem> ().Play ();
	}
	public bool isStopped () {
		return isstopped;
	}
	void Update () {
		t+=Time.deltaTime;
		if (isstopped) {
			if (t>3.0f) {
				GetComponent<ParticleSystem> ().Stop ();
			}
			if (t < 10) {
				return;
			}
			isstopped = false;
			t = bt;
			return;
		}
	}
}
