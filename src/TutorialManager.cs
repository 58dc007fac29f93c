/*
 * Runs a scripted tutorial as a numbered sequence of steps. Each Advance starts a coroutine that
 * increments step and performs that step's actions. Steps 2, 4 and 6 call Advance themselves after
 * a delay, while steps 1, 3, 5 and 7 end there, so the tutorial waits until Advance is called from
 * outside. While active, canMove and canPlace allow moving only on steps 1 and 5 and placing only
 * on steps 3 and 7, with allowedMovementDirection giving the one expected direction. Step 8 moves
 * the camera back, clears the tutorial board and starts a normal round.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;

public class TutorialManager : MonoBehaviour
{
	public TutorialMovementArrows movementArrows;

	Spawner spawner;
	GameManager gameManager;
	ScoreManager scoreManager;
	CalloutManager calloutManager;

	Transform cameraRig;

	public static TutorialManager Instance { get { return FindObjectOfType<TutorialManager>(); } }
	public bool isActive { get; private set; }
	public int step { get; private set; }

	/// <summary>
	/// When inactive both are true, so normal play is unrestricted.
	/// </summary>
	public bool canMove { get { return !isActive || step == 1 || step == 5; } }
	public bool canPlace { get { return !isActive || step == 3 || step == 7; } }

	public Vector2 allowedMovementDirection { get; private set; }

	void Awake()
	{
		spawner = FindObjectOfType<Spawner>();
		gameManager = FindObjectOfType<GameManager>();
		scoreManager = FindObjectOfType<ScoreManager>();
		calloutManager = FindObjectOfType<CalloutManager>();

		// GameObject.Find only finds active objects; without an active object named CameraRig,
		// .transform throws here.
		cameraRig = GameObject.Find("CameraRig").transform;
	}

	public void Begin()
	{
		isActive = true;
		
		// Set to 0 so Advance's increment lands on step 1.
		step = 0;
		Advance();
	}

	public void End()
	{
		isActive = false;
	}

	public void Advance()
	{
		StartCoroutine(_Advance());
	}

	public void Retreat()
	{
		// Minus 2, then Advance's +1, nets one step back and reruns the previous step; e.g. from
		// step 3 it reruns step 2.
		step -= 2;
		Advance();
	}

	IEnumerator _Advance()
	{
		// This part runs inside StartCoroutine before the first yield, so step, canMove and
		// canPlace change before Advance returns.
		step++;
		Debug.Log("Tutorial step " + step);

		switch (step)
		{
		case 1:
			gameManager.DespawnRemainingBoardItems();
			spawner.Reset();

			movementArrows.leftArrow.gameObject.SetActive(false);
			movementArrows.rightArrow.gameObject.SetActive(true);
			movementArrows.downArrow.gameObject.SetActive(false);
			movementArrows.upArrow.gameObject.SetActive(false);

			float timeOffset = 0.75f;
			float tinyDiceLag = 0.11f;

			// Each spawn's offset grows by 0.11 before use, giving 0.86, 0.97 … 1.41, so the wait
			// below lasts 0.25 + 1.41 + 0.33 = 1.99 s.
			spawner.SpawnDice(new Vector2(2, 0), 3, false, timeOffset += tinyDiceLag);
			spawner.SpawnDice(new Vector2(1, 0), 3, false, timeOffset += tinyDiceLag);

			spawner.SpawnDice(new Vector2(0, 1), 5, false, timeOffset += tinyDiceLag);
			spawner.SpawnDice(new Vector2(0, 2), 5, false, timeOffset += tinyDiceLag);

			spawner.SpawnDice(new Vector2(1, 1), 5, false, timeOffset += tinyDiceLag);
			spawner.SpawnDice(new Vector2(1, 2), 5, false, timeOffset += tinyDiceLag);

			yield return new WaitForSeconds(0.25f + timeOffset + tinyDiceLag * 3);

			spawner.SpawnDice(new Vector2(-1, 0), 6, true, 0);
			// Right, the only arrow enabled above.
			allowedMovementDirection = new Vector2(1, 0);

			yield return new WaitForSeconds(0.5f);

			calloutManager.EnqueueTutorial("Swipe to move", -1);

			yield return new WaitForSeconds(0.25f);

			movementArrows.gameObject.SetActive(true);
			movementArrows.Start();
			break;

		case 2:
			movementArrows.Stop();
			calloutManager.DismissTutorial();
			calloutManager.EnqueueTutorial("Tap to place", -1);

			yield return new WaitForSeconds(0.5f);
			Advance();
			break;

		case 3:
			break;
			
		case 4:
			calloutManager.DismissTutorial();
			calloutManager.EnqueueTutorial("Nice!", 0.5f);

			calloutManager.DismissTutorial();
			calloutManager.EnqueueTutorial("Once more", -1);

			yield return new WaitForSeconds(1.75f);

			spawner.SpawnDice(new Vector2(0, -1), 4, true, 0);
			// Up, matching the only arrow step 5 enables.
			allowedMovementDirection = new Vector2(0, 1);

			yield return new WaitForSeconds(0.5f);
			Advance();
			break;
			
		case 5:
			movementArrows.transform.localPosition = new Vector2(0, -1);
			movementArrows.leftArrow.gameObject.SetActive(false);
			movementArrows.rightArrow.gameObject.SetActive(false);
			movementArrows.downArrow.gameObject.SetActive(false);
			movementArrows.upArrow.gameObject.SetActive(true);
			movementArrows.Start();
			break;
			
		case 6:
			movementArrows.Stop();
			movementArrows.gameObject.SetActive(false);

			calloutManager.DismissTutorial();
			calloutManager.EnqueueTutorial("Tap to place", -1);
			
			yield return new WaitForSeconds(0.5f);
			Advance();
			break;
			
		case 7:
			break;
			
		case 8:
			calloutManager.DismissTutorial();

			yield return new WaitForSeconds(0.5f);

			calloutManager.EnqueueTutorial("Awesome!", 0.6f);
			calloutManager.EnqueueTutorial("Good luck!", 0.75f);
			
			// A 1 s move to the origin after a 2.5 s delay. isActive stays true until it
			// completes, and since step 8 allows neither moving nor placing, the player stays
			// frozen until then.
			Tween t = cameraRig.DOMove(Vector2.zero, 1).SetEase(Ease.OutExpo).SetDelay(2.5f);
			yield return t.WaitForCompletion();
			isActive = false;
			
			gameManager.DespawnRemainingBoardItems();
			spawner.Reset();

			spawner.SpawnDice(true, 0);
			yield return new WaitForSeconds(1);

			scoreManager.ResetScore(true);

			// The static combo count is cleared so tutorial combos do not carry into the round.
			Dice.numberOfCombosMade = 0;
			yield return new WaitForSeconds(0.25f);

			gameManager.movesIndicator.gameObject.SetActive(true);
			gameManager.movesIndicator.GetComponentInChildren<PopIn>().Appear();

			gameManager.pauseButton.transform.parent.gameObject.SetActive(true);
			gameManager.pauseButton.GetComponentInParent<PopIn>().Appear();
			break;
			
		default:
			break;
		}
	}
}
