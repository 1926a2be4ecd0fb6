// Stand-in for the third-person control of Unity's Standard Assets, which no registry serves: it moves
// nothing, and each trap's call stops the player's control.
using UnityEngine;

namespace UnityStandardAssets.Characters.ThirdPerson {
	public class ThirdPersonUserControl : MonoBehaviour {
		public bool controlled = true;
		public void Trap2() => controlled = false;
		public void Trap3() => controlled = false;
		public void Trap4() => controlled = false;
	}
}
