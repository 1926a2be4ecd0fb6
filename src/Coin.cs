using UnityEngine;

public class Coin : MonoBehaviour {
	private float ry;
	private float ty;
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		// Phase advances two radians per second; height then swings between 0 and 0.4 above the
		// parent.
		ry += Time.deltaTime*2.0f;
		ty = Mathf.Sin(ry)*0.2f+0.2f;

		transform.localRotation=Quaternion.Euler(0, ry*20, 0);
		Vector3 p = transform.localPosition;
		p.y=ty;
		transform.localPosition=p;
	}
}
