// Stand-in for the SuperBlur camera effect: keeps its settings, nothing is drawn.
using UnityEngine;

namespace SuperBlur {
	public class SuperBlur : MonoBehaviour {
		public float interpolation;
		public int downsample;
		public int iterations;
	}
}
