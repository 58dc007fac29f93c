// Stand-in for the SmoothOutline UI effect: keeps its colour, nothing is drawn.
using UnityEngine;

public class SmoothOutline : MonoBehaviour {
	public Color effectColor = new Color(0, 0, 0, 0.5f);
}
