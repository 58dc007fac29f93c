/*
 * Turns touch gestures into commands for the player's dice: tap and long press both call Place,
 * and a flick becomes a one-step Move along a single axis.
 */
using System;
using TouchScript.Gestures;
using UnityEngine;
public class PlayerTouchInput : MonoBehaviour {
	private void Awake() {
		GetComponent<TapGesture>().Tapped      += OnTap;
		GetComponent<LongPressGesture>().LongPressed  += OnTap;
		GetComponent<FlickGesture>().Flicked   += OnFlick;
	}
	private void OnTap(object sender, EventArgs e) {
		if (!enabled || Dice.Player == null) return;
		Dice.Player.Place(false, false);
	}
	private void OnFlick(object sender, EventArgs e) {
		if (!enabled || Dice.Player == null) return;
		// The flick is turned by -45 degrees and then snapped to its larger component, so a flick
		// to the upper right, (0.707, 0.707), becomes (1, 0) and moves right.
		Vector2 flickDirection = Rotate((sender as FlickGesture).ScreenFlickVector.normalized, -45);
		Vector2 finalFlickDirection;
		if (Mathf.Abs(flickDirection.x) > Mathf.Abs(flickDirection.y)) {
			finalFlickDirection = Vector2.right * Mathf.Sign(flickDirection.x);
		} else {
			finalFlickDirection = Vector2.up * Mathf.Sign(flickDirection.y);
		}
		Dice.Player.Move(finalFlickDirection);
	}
	private static Vector2 Rotate(Vector2 point, float angle) {
		return new Vector2(
			Mathf.Cos(angle * Mathf.Deg2Rad) * point.x - Mathf.Sin(angle * Mathf.Deg2Rad) * point.y,
			Mathf.Sin(angle * Mathf.Deg2Rad) * point.x + Mathf.Cos(angle * Mathf.Deg2Rad) * point.y
			);
	}
}
