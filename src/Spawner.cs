/*
 * Owns the list of board items (dice, gems and stars) and places new ones on a grid centred on the
 * origin. Start runs SpawnNextDice on a repeating timer. Each dice spawn picks a value, drops the
 * dice, registers it and may add a gem and a star with staggered drop delays. Free cells are found
 * by sampling random positions until one is in bounds and not taken, so callers check for space
 * first.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;
public class Spawner : MonoBehaviour {
	public Board board;
	public Dice dicePrefab;
	public Gem gemPrefab;
	public Star starPrefab;
	public float spawnRate;
	public float spawnSpeed;
	public int spawnAmount;
	public int maxSimultaneousGems = 3;
	[Range(0, 1)] public float gemSpawnChance;
	[Range(0, 1)] public float starSpawnChance;
	private Transform world;
	private List<Item> items;
	[Space]
	public bool debugEasyMode;
	public bool debugOnlyMiddle;
	public bool debugSpawnOnly;
	[Range(1, 6)] public int debugSpawnOnlyValue = 1;
	public bool debugCombos;
	private WeightedRandomizer<int> valueRandomizer;
	public List<Item> Items {
		get { return items; }
	}
	public List<Dice> Dice {
		get {
			return items.OfType<Dice>().ToList();
		}
	}
	public List<Gem> Gems {
		get {
			return items.OfType<Gem>().ToList();
		}
	}
	public List<Star> Stars {
		get {
			return items.OfType<Star>().ToList();
		}
	}
	public bool IsFull {
		get { return items.Count >= BoardArea; }
	}
	public int TotalDiceSpawned { get; private set; }
	public static Spawner Instance {
		get {
			// Finds the object by name on every access and yields null when no object named
			// Spawner exists.
			return GameObject.Find("Spawner") ? GameObject.Find("Spawner").GetComponent<Spawner>() : null;
		}
	}
	public int BoardArea {
		get { return board.width * board.height; }
	}
	public int AvailableItemPositionCount {
		get { return BoardArea - items.Count; }
	}
	public int AvailableDicePositionCount {
		get { return BoardArea - Dice.Count; }
	}
	private void Awake() {
		items = new List<Item>();
		if (GameObject.Find("World") != null) world = GameObject.Find("World").transform;
		valueRandomizer = WeightedRandomizer.From(new Dictionary<int, int>() {
			{ 1, 5 },
			{ 2, 5 },
			{ 3, 22 },
			{ 4, 22 },
			{ 5, 22 },
			{ 6, 22 },
		});
	}
	public void Reset() {
		TotalDiceSpawned = 0;
		items.Clear();
	}
	private void Start() {
		// Nothing spawns in the first game, or when no World object was found.
		if (world != null && GameManager.Instance.numberOfGamesPlayed > 0) {
			if (debugCombos) {
				int counter = 0;
				for (int i = -board.width / 2; i < board.width / 2; i++) {
					counter++;
					if (counter % 2 == 1) continue;
					SpawnDice(new Vector2(-board.height / 2 + 1, i), 1, false, 0.1f * counter);
					SpawnDice(new Vector2(board.height / 2, i), 1, false, 0.2f * counter);
				}
				SpawnDice(true, 0.2f * counter);
			}
			InvokeRepeating("SpawnNextDice", spawnRate, spawnRate);
		}
	}
	public void SpawnNextDice() {
		// The cap counts all items, gems and stars included, and reaching it cancels the timer.
		if (items.Count >= spawnAmount) {
			CancelInvoke("SpawnNextDice");
			return;
		}
		SpawnDice(items.Count == 0);
	}
	public Dice SpawnDice(Vector2 position, int value = -1, bool controlledByPlayer = false, float dropDelay = 0f) {
		if (controlledByPlayer) GameManager.Instance.IncrementTurns();
		Dice dice = Instantiate(dicePrefab, world);
		// A value of -1 draws one from the weighted randomizer; the debug flags then override it.
		dice.Value = value != -1 ? value : valueRandomizer.TakeOne();
		if (debugEasyMode) dice.Value = Random.Range(1, 3);
		if (debugSpawnOnly) dice.Value = debugSpawnOnlyValue;
		dice.Position = position;
		dice.ControlledByPlayer = controlledByPlayer;
		dice.Drop(spawnSpeed, dropDelay);
		items.Add(dice);
		if (!TutorialManager.Instance.isActive) {
			// Random.Range with integers excludes the upper bound, so the roll runs from 1 to 100,
			// and a chance of 0.25 passes on 25 of those values.
			if (Random.Range(1, 101) <= gemSpawnChance * 100) {
				// dropDelay grows by 0.3 for each extra item, so from 0 a gem drops at 0.3 and a
				// star after it at 0.6.
				SpawnGem(dropDelay += 0.3f);
			}
			if (Random.Range(1, 101) <= starSpawnChance * 100) {
				SpawnStar(dropDelay += 0.3f);
			}
		}
		TotalDiceSpawned++;
		return dice;
	}
	public Dice SpawnDice(bool controlledByPlayer = false, float dropDelay = 0f) {
		if (Dice.Count >= BoardArea) {
			GameManager.Instance.BecomeGameOver();
			return null;
		}
		if (TotalDiceSpawned == 0) return SpawnDice(Vector2.zero, -1, controlledByPlayer, dropDelay);
		return SpawnDice(AvailableDicePosition(), -1, controlledByPlayer, dropDelay);
	}
	public void SpawnTutorialDice() {
		int spawned = 0;
		Dice playerDice = Dice.Find(d => d.ControlledByPlayer);
		for (int x = (int)playerDice.Position.x - 1; x <= playerDice.Position.x + 1; x++) {
			for (int y = (int)playerDice.Position.y - 1; y <= playerDice.Position.y + 1; y++) {
				// Spawns up to max(value - 1, 1) dice carrying the player's value around it,
				// scanning columns left to right and each column bottom to top.
				if (spawned >= Mathf.Max(playerDice.Value - 1, 1)) return;
				Vector2 position = new Vector2(x, y);
				if (position == playerDice.Position || !WithinBounds(position)) continue;
				// Below value 4 diagonals are skipped, so for a 3 at (0, 0) the dice land on (-1,
				// 0) and then (0, -1).
				if (playerDice.Value < 4 && !(position.x == playerDice.Position.x || position.y == playerDice.Position.y)) continue;
				SpawnDice(position, playerDice.Value, false, spawned * 0.1f);
				spawned++;
			}
		}
	}
	public Gem SpawnGem(float dropDelay, bool ignoreMaxSimultaneousGems = false) {
		// Returns null and spawns nothing when the gem cap is reached (unless ignored), when the
		// board holds as many items as cells, or when spawn-only debugging is on.
		if ((Gems.Count >= maxSimultaneousGems && !ignoreMaxSimultaneousGems) || items.Count >= BoardArea || debugSpawnOnly) return null;
		Gem gem = Instantiate(gemPrefab, world);
		gem.Position = AvailableItemPosition();
		gem.Drop(spawnSpeed, dropDelay);
		items.Add(gem);
		return gem;
	}
	public Star SpawnStar(float dropDelay) {
		if (items.Count >= BoardArea || debugSpawnOnly) return null;
		Star star = Instantiate(starPrefab, world);
		star.Position = AvailableItemPosition();
		star.Drop(spawnSpeed, dropDelay);
		items.Add(star);
		return star;
	}
	public void Despawn(Dice die, int comboMultiplier) {
		die.Despawn(comboMultiplier: comboMultiplier);
		// The GameObject is destroyed after three seconds, but the dice leaves the item list at
		// once, which frees its cell for queries and spawns.
		Destroy(die.gameObject, 3);
		Unregister(die);
	}
	public void Unregister(Item item) {
		items.Remove(item);
	}
	private Vector2 RandomPosition(bool dice = false) {
		if (debugOnlyMiddle) return new Vector2(Random.Range(-1, 2), Random.Range(-1, 2));
		// The first dice is kept to the central area: for width 8, x is drawn from -2 to 2.
		if (dice && Dice.Count == 0) return new Vector2(Random.Range(-board.width / 4, board.width / 4 + 1), Random.Range(-board.height / 4, board.height / 4 + 1));
		return new Vector2(Random.Range(-board.width / 2, board.width / 2 + 1), Random.Range(-board.height / 2, board.height / 2 + 1));
	}
	private Vector2 AvailableDicePosition() {
		// While at least half the cells hold no item, the dice avoids every item; after that it
		// avoids only dice and may share a cell with a gem or star.
		if (AvailableItemPositionCount >= BoardArea / 2) return AvailableItemPosition();
		Vector2 position = Vector2.zero;
		// Sampling repeats until it finds a cell, so a free in-bounds cell must exist.
		do { position = RandomPosition(true); } while (Dice.Any(i => i.Position == position) || !WithinBounds(position));
		return position;
	}
	private Vector2 AvailableTutorialDicePosition(Vector2 sourcePosition) {
		List<Vector2> neighborPositions = NeighborPositionsAt(sourcePosition);
		Vector2 position = Vector2.zero;
		do { position = neighborPositions[Random.Range(0, neighborPositions.Count)]; } while (Dice.Any(i => i.Position == position) || !WithinBounds(position));
		return position;
	}
	private Vector2 AvailableItemPosition() {
		Vector2 position = Vector2.zero;
		do { position = RandomPosition(); } while (items.Any(i => i.Position == position) || !WithinBounds(position));
		return position;
	}
	public Item ItemAt(Vector2 position) {
		return items.FirstOrDefault(i => i.Position == position);
	}
	public List<Item> NeighborItemsAt(Vector2 position) {
		// Always holds four entries, ordered up, right, down, left, with null where a cell is
		// empty.
		return new List<Item>() {
			ItemAt(new Vector2(position.x, position.y + 1)),
			ItemAt(new Vector2(position.x + 1, position.y)),
			ItemAt(new Vector2(position.x, position.y - 1)),
			ItemAt(new Vector2(position.x - 1, position.y)),
		};
	}
	public List<Vector2> NeighborPositionsAt(Vector2 position) {
		return new List<Vector2>() {
			new Vector2(position.x, position.y + 1),
			new Vector2(position.x + 1, position.y),
			new Vector2(position.x, position.y - 1),
			new Vector2(position.x - 1, position.y),
		}.Where(p => WithinBounds(p)).ToList();
	}
	public bool CanMoveFrom(Vector2 position) {
		return CanMoveTo(position + Vector2.up) || CanMoveTo(position + Vector2.right) || CanMoveTo(position + Vector2.down) || CanMoveTo(position + Vector2.left);
	}
	public bool CanMoveTo(Vector2 position) {
		// Gems and stars do not block a move; only dice and the board edge do.
		return WithinBounds(position) && !(ItemAt(position) is Dice);
	}
	public bool WithinBounds(Vector2 position) {
		// For width 5, x runs from -2 to 2; for width 4 the ceiling and floor give -1 to 2, so
		// even sizes lean to the positive side.
		return position.x > -Mathf.CeilToInt(board.width / 2f) && position.x <= Mathf.FloorToInt(board.width / 2f) && position.y > -Mathf.CeilToInt(board.height / 2f) && position.y <= Mathf.FloorToInt(board.height / 2f);
	}
}
