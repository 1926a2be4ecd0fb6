// Stand-in for FaceUpdate of the Unity-chan character package, which no registry serves: it keeps the face
// it was last told to show.
using UnityEngine;

namespace UnityChan {
	public class FaceUpdate : MonoBehaviour {
		public string face;
		public void OnCallChangeFace(string str) => face = str;
	}
}
