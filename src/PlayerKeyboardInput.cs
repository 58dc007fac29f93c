/*
 * Moves the player's die with the arrow keys and places it with Space or Return, then starts the
 * game on the first such input.
 */
using UnityEngine;

public class PlayerKeyboardInput : MonoBehaviour
{
	void Update()
	{
		ProcessInput();
	}

	void ProcessInput()
	{
		if (!enabled || Dice.Player == null)
			return;
		
		// Only one action runs per frame, in left, right, down, up order. Arrows repeat while
		// held, but placing needs a fresh key press.
		if (Input.GetKey("left"))
			Dice.Player.Move(Vector2.left);
		else if (Input.GetKey("right"))
			Dice.Player.Move(Vector2.right);
		else if (Input.GetKey("down"))
			Dice.Player.Move(Vector2.down);
		else if (Input.GetKey("up"))
			Dice.Player.Move(Vector2.up);
		else if (Input.GetKeyDown("space") || Input.GetKeyDown("return"))
			Dice.Player.Place();
		else
			return;

		if (!GameManager.Instance.hasGameStarted)
		{
			GameManager.Instance.StartGame(false);
		}
	}
}
