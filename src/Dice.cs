/*
 * Drives one die on a grid board: Move rolls it one cell, the rotation quaternion tracks which
 * face points up, and Value reads that face. Spawning and each roll flood-fill adjacent dice of
 * the same value and make the group that would match jump. Place repeats that search and, if the
 * group is at least as large as the top face, despawns and scores it and spawns the next player
 * die; otherwise it resets the combo. currentMove holds the running move or place coroutine and
 * blocks new input, while the static comboMultiplier carries the streak between turns.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class Dice : Item
{
    private const bool DEBUG_MATCH_ALWAYS = false;

    public float moveSpeed;
    public List<AudioClip> moveSounds;
    public List<AudioClip> starModeMoveSounds;
    public AudioClip noMatchSound;
    public AudioClip highlightSound;
    public float cameraFollowMagnitude;
    public ParticleSystem confettiEffect;
    public Projector shadow;

    /// <summary>
    /// Rolling pivot: during a roll it is moved to the die's bottom edge and rotated, then reset in
    /// FinishMove.
    /// </summary>
    private Transform rotator;
    private Transform model;
    private Transform world;

    [HideInInspector] public ParticleSystem dustBlast;
    [HideInInspector] public ParticleSystem despawnEffect;

    private Sequence jump;
    private Sequence jumpInitiator;
    private GameObject cameraRig;
    private ScoreManager scoreManager;
    private Spawner spawner;
    private bool controlledByPlayer;
    private bool highlighted;
    private bool starMode;
    private new Camera camera;
    /// <summary>
    /// Non-null while a roll, a placement or a delayed automatic placement runs; Move and Place
    /// return early while it is set.
    /// </summary>
    private Coroutine currentMove;
    private int movesRemaining;
    /// <summary>
    /// Logical orientation, updated at the start of each roll; the model only catches up to it when
    /// the roll tween finishes.
    /// </summary>
    private Quaternion rotation = Quaternion.identity;

    /// <summary>
    /// Streak shared by all dice: raised by one per successful placement up to 9, reset to 0 when a
    /// placement matches nothing.
    /// </summary>
    public static int comboMultiplier, numberOfCombosMade;

    public bool usePhysicsWhenSpawning;
    public Text scoreCalloutPrefab, comboCalloutPrefab;

    public Mesh starModeMesh;
    public Material starModePipMaterial;

    public int activeThemeIndex;
    public List<DiceTheme> themes;

    public bool isMovesIndicatorIcon, forScreenshots;

    private TutorialManager tutorialManager;
    private Tweener ascensionTranslation;

    public Quaternion Rotation
    {
        get { return rotation; }
    }

    public bool spawned
    {
        get;
        private set;
    }

    private bool unlimitedMoves
    {
        // Star mode or an active tutorial means running out of moves never forces a placement.
        get { return starMode || tutorialManager.isActive; }
    }

    public Vector3 positionInWorld
    {
        // Maps grid coordinates (x, y) to world (x, 0.5, y), so the die rests on the board plane.
        get { return new Vector3(position.x, 0.5f, position.y); }
    }

    public DiceTheme activeTheme
    {
        // The index is clamped, so a saved or inspector index past the list end falls back to the
        // last theme.
        get { return themes[Mathf.Clamp(activeThemeIndex, 0, themes.Count - 1)]; }
    }

    public bool ControlledByPlayer
    {
        get { return controlledByPlayer; }
        set
        {
            controlledByPlayer = value;
        }
    }

    public bool Highlighted
    {
        get { return highlighted; }
        set
        {
            highlighted = value;
            SetMaterials();
        }
    }

    private Material Material
    {
        get { return model.GetComponent<MeshRenderer>().sharedMaterials[0]; }
        set
        {
            // Each slot setter rebuilds the whole three-material array from the other two current
            // slots, so the renderer must already hold three materials.
            model.GetComponent<MeshRenderer>().sharedMaterials = new Material[] { value, PipMaterial, OutlineMaterial };
        }
    }

    private Material PipMaterial
    {
        get { return model.GetComponent<MeshRenderer>().sharedMaterials[1]; }
        set
        {
            model.GetComponent<MeshRenderer>().sharedMaterials = new Material[] { Material, value, OutlineMaterial };
        }
    }

    private Material OutlineMaterial
    {
        get { return model.GetComponent<MeshRenderer>().sharedMaterials[2]; }
        set
        {
            model.GetComponent<MeshRenderer>().sharedMaterials = new Material[] { Material, PipMaterial, value };
        }
    }

    public void SetMaterials()
    {
        // Simple dice keep whatever materials their mesh setup gives them.
        if (GameManager.Instance.useSimpleDice)
        {
            return;
        }

        Material = activeTheme.defaultMaterial;
        PipMaterial = activeTheme.defaultPipMaterial;
        OutlineMaterial = activeTheme.defaultOutlineMaterial;
    }

    public static Dice Player
    {
        // Returns the first spawned die marked as player-controlled, or null when no spawner
        // exists.
        get { return Spawner.Instance ? Spawner.Instance.Dice.FirstOrDefault(d => d.ControlledByPlayer) : null; }
    }

    public int Value
    {
        get
        {
            // Each candidate local axis is rotated into world space; the one whose rounded y
            // equals 1 points up and names the face. Example: identity rotation leaves Vector3.up
            // vertical, so Value is 1.
            if (Mathf.Round((rotation * Vector3.up).y) == 1)
            {
                return 1;
            }
            else if (Mathf.Round((rotation * Vector3.forward).y) == 1)
            {
                return 2;
            }
            else if (Mathf.Round((rotation * Vector3.left).y) == 1)
            {
                return 3;
            }
            else if (Mathf.Round((rotation * Vector3.right).y) == 1)
            {
                return 4;
            }
            else if (Mathf.Round((rotation * Vector3.back).y) == 1)
            {
                return 5;
            }
            else if (Mathf.Round((rotation * Vector3.down).y) == 1)
            {
                return 6;
            }

            // Reached only when no listed axis is rounded to vertical.
            return 0;
        }

        set
        {
            var axes = new[]
                {
                    Vector3.up, Vector3.right,
                    Vector3.forward, Vector3.back,
                    Vector3.left, Vector3.down
                };

            // 6 is the bottom face, so it needs a half turn about X rather than a quarter turn.
            if (value == 6)
            {
                model.localRotation = rotation = Quaternion.Euler(180, 0, 0);
            }
            else
            {
                // Expects 1 to 5 here; other values index outside the axes array. For 1 the turn
                // is about the up axis itself, which keeps face 1 on top.
                model.localRotation = rotation = Quaternion.AngleAxis(-90, axes[value - 1]);
            }
        }
    }

    void Awake()
    {
        rotator = transform.Find("Rotator");
        model = transform.Find("Rotator/Model");
        dustBlast = transform.Find("DustBlast").GetComponent<ParticleSystem>();

        // The despawn effect is optional in the prefab; TurnToSmoke plays it without checking.
        if (transform.Find("DespawnEffect"))
        {
            despawnEffect = transform.Find("DespawnEffect").GetComponent<ParticleSystem>();
        }

        cameraRig = GameObject.Find("CameraRig");
        scoreManager = GameObject.Find("ScoreManager").GetComponent<ScoreManager>();
        spawner = GameObject.Find("Spawner").GetComponent<Spawner>();
        camera = Camera.main;

        tutorialManager = TutorialManager.Instance;

        if (GameManager.Instance.useSimpleDice)
        {
            model.GetComponent<MeshFilter>().sharedMesh = GameManager.Instance.simpleDiceMesh;
        }
        else
        {
            model.GetComponent<MeshFilter>().sharedMesh = GameManager.Instance.diceMesh;
        }

        if (GameManager.Instance.disableDustBlasts)
        {
            dustBlast.gameObject.SetActive(false);
        }

        // Icon and screenshot dice keep the theme set in the inspector instead of the saved
        // selection.
        if (!forScreenshots && !isMovesIndicatorIcon)
        {
            RefreshFromPrefs();
        }
    }

    void Start()
    {
        Refresh();
    }

    public void Refresh()
    {
        SetMaterials();
        // Theme index 1 renders on its own layer.
        gameObject.SetLayerRecursively(LayerMask.NameToLayer(activeThemeIndex == 1 ? "WhiteDice" : "Dice"));
    }

    public void RefreshFromPrefs()
    {
        activeThemeIndex = PlayerPrefs.GetInt("SelectedDice", activeThemeIndex);
        Refresh();
    }

    public override void Drop(float duration, float delay = 0)
    {
        base.Drop(duration, delay);

        if (ControlledByPlayer)
        {
            // Moves are the top face plus the combo once it exceeds 1, capped at 12. Example:
            // Value 4 with combo 3 gives 7; Value 6 with combo 9 gives 12.
            movesRemaining = Mathf.Min(Value + (comboMultiplier > 1 ? comboMultiplier : 0), 12);
            SetMovesText();
        }

        if (usePhysicsWhenSpawning)
        {
            var rb = gameObject.AddComponent<Rigidbody>();
            // Random.Range with ints excludes 8, so the mass is one of 0.1, 5.1 … 35.1.
            rb.mass = 0.1f + (5f * Random.Range(0, 8));
        }

        // The first die spawned does not pan the camera.
        if (spawner.TotalDiceSpawned > 0 && ControlledByPlayer)
        {
            FocusInCamera();
        }
    }

    protected override void Spawn()
    {
        base.Spawn();
        spawned = true;

        if (dustBlast.gameObject.activeInHierarchy)
        {
            dustBlast.Play();
        }

        cameraRig.transform.DOComplete();
        cameraRig.transform.DOPunchPosition(Vector3.up * 0.15f, 0.5f, 0);

        // A pickup under the landing cell is collected immediately.
        if (spawner.ItemAt(position) is Pickup)
        {
            (spawner.ItemAt(position) as Pickup).PickUp();
        }

        if (GameManager.Instance.isDebuggingEndGameEarly)
        {
            return;
        }

        int matches = CheckNeighbors();

        // A player die with no legal move is placed automatically, after the match highlight has
        // had time to play.
        if (controlledByPlayer && !spawner.CanMoveFrom(position))
        {
            currentMove = StartCoroutine(AutomaticPlace(matches));
        }

        if (usePhysicsWhenSpawning)
        {
            // The physics body only lasts for the landing; FinishLanding then snaps position and
            // rotation back to the grid.
            Destroy(GetComponent<Rigidbody>(), 0.15f);
            Invoke("FinishLanding", 0.15f);
        }

        if (GameManager.Instance.increasedPerformance)
        {
            shadow.gameObject.SetActive(false);
        }
    }

    private void FinishLanding()
    {
        transform.DOMove(positionInWorld, 0.1f).SetEase(Ease.OutQuad);
        transform.DORotate(Vector3.zero, 0.1f).SetEase(Ease.OutQuad);
    }

    IEnumerator AutomaticPlace(int numberOfMatches)
    {
        // numberOfMatches comes from CheckNeighbors and counts this die. Example: 3 dice showing 3
        // wait 0.8 + 0.15 = 0.95 s before placing.
        if (numberOfMatches > 1 && numberOfMatches >= Value)
        {
            yield return new WaitForSeconds(0.8f + (0.05f * numberOfMatches));
        }

        // Cleared before Place, whose guard would otherwise reject the call.
        currentMove = null;
        Place(true);
    }

    void SetMovesText()
    {
        if (starMode)
        {
            return;
        }

        GameManager.Instance.SetMovesRemaining(movesRemaining, unlimitedMoves);
        GameManager.Instance.SetDiceIconRotation(rotation);
    }

    void Update()
    {
        // Under ExecuteInEditMode this keeps materials and layer in step with inspector edits
        // while not playing.
        if (!Application.isPlaying)
        {
            Refresh();
        }
    }

    public void Move(Vector2 direction)
    {
        if (currentMove != null || !spawned)
        {
            return;
        }

        if (tutorialManager.isActive)
        {
            // During the tutorial only the single direction it allows is accepted, and only when
            // it allows moving.
            if (!tutorialManager.canMove || tutorialManager.allowedMovementDirection != direction)
            {
                return;
            }
        }

        currentMove = StartCoroutine(BeginMove(direction));
    }

    IEnumerator BeginMove(Vector2 direction)
    {
        Item collidingItem = spawner.ItemAt(position + direction);

        // Other dice and the board edge block the roll; currentMove is cleared so the next input
        // is accepted.
        if (collidingItem is Dice || !spawner.WithinBounds(position + direction))
        {
            currentMove = null;
            yield break;
        }
        else if (collidingItem is Pickup)
        {
            (collidingItem as Pickup).PickUp();
        }

        position += direction;
        // The roll axis (direction.y, 0, -direction.x) is in world space; converting it into the
        // die's local frame before right-multiplying turns the die about that world axis. Example:
        // rolling right (1, 0) turns 90° about world -Z.
        rotation *= Quaternion.AngleAxis(90, (Quaternion.Inverse(rotation) * new Vector3(direction.y, 0, -direction.x)));

        // Model and rotator are offset in opposite directions so the rotator's origin sits on the
        // leading bottom edge and the cube tips over that edge.
        model.localPosition = new Vector3(-0.5f * direction.x, 0.5f, -0.5f * direction.y);
        rotator.localPosition = new Vector3(0.5f * direction.x, -0.5f, 0.5f * direction.y);

        cameraRig.transform.DOKill();
        cameraRig.transform.DOMove(new Vector3(position.x, 0, position.y) * cameraFollowMagnitude, 0.2f).SetEase(Ease.Linear);

        shadow.transform.DOLocalMove(direction, moveSpeed).SetEase(Ease.Linear);

        rotator
            .DOLocalRotate(new Vector3(direction.y * 90, 0, -direction.x * 90), moveSpeed)
            .SetRelative()
            .SetEase(Ease.Linear)
            .OnComplete(FinishMove);

        // The counter drops as the roll starts; FinishMove checks it after the roll lands.
        movesRemaining--;
        SetMovesText();
        GameManager.Instance.IncrementMoves();

        yield return new WaitForSeconds(0.1f);
        // Rechecks highlights partway through the roll, using the grid position already updated
        // above.
        CheckNeighbors();

        List<AudioClip> sounds = starMode ? starModeMoveSounds : moveSounds;
        // Pitch rises with moves left: 6 moves give 1.1 + 0.3 = 1.4, capped at 2.5; unlimited
        // moves use a fixed 6.
        int pitchFactor = unlimitedMoves ? 6 : movesRemaining;
        GetComponent<AudioSource>().pitch = Mathf.Min(2.5f, 1.1f + (0.05f * pitchFactor));
        GetComponent<AudioSource>().PlayOneShot(sounds[Random.Range(0, sounds.Count)]);
    }

    private void FinishMove()
    {
        // Resets the pivot offsets and applies the final rotation directly to the model, so the
        // next roll starts from a clean pivot.
        model.localPosition = Vector3.zero;
        rotator.localPosition = Vector3.zero;
        model.localRotation = rotation;
        rotator.localEulerAngles = Vector3.zero;
        transform.localPosition = positionInWorld;
        shadow.transform.localPosition = Vector3.zero;
        currentMove = null;

        // The last move forces a placement unless moves are unlimited.
        if (movesRemaining < 1 && !unlimitedMoves)
        {
            Place(lastMove: true);
        }

        if (tutorialManager.canMove && tutorialManager.isActive)
        {
            tutorialManager.Advance();
        }
    }

    public void Place(bool automatic = false, bool lastMove = false)
    {
        // A placement cannot start during a roll, before spawning or while the tutorial forbids
        // placing.
        if (currentMove != null || !spawned || !tutorialManager.canPlace)
        {
            return;
        }

        currentMove = StartCoroutine(BeginPlace(automatic, lastMove));
    }

    IEnumerator BeginPlace(bool automatic, bool lastMove)
    {
        // Cleared first so this die is no longer the one Dice.Player returns.
        ControlledByPlayer = false;

        if (starMode)
        {
            ExitStarMode();
        }

        if (tutorialManager.canPlace && tutorialManager.isActive)
        {
            tutorialManager.Advance();
        }

        var matches = new List<Dice>();
        // The list starts empty; this die joins it through a matching neighbor's recursion, so one
        // matching neighbor gives a count of 2 and no matching neighbor gives 0.
        GetMatchingNeighbors(this, matches);

        if (matches.Count >= Value || (starMode && matches.Count > 1))
        {
            // comboMultiplier is raised before despawning, so this placement's despawn effects and
            // score already use the raised value.
            comboMultiplier = Mathf.Min(comboMultiplier + 1, 9);

            for (int i = 0; i < matches.Count; i++)
            {
                spawner.Despawn(matches[i], comboMultiplier);
            }

            if (!tutorialManager.isActive)
            {
                Invoke("SpawnPlayerDice", 1.15f);
            }

            GameManager.Instance.PlayMatchSound();
            yield return new WaitForSeconds(0.25f);

            Vector3 calloutOrigin =
                Camera.main.WorldToScreenPoint(
                    new Vector3
                    {
                        x = matches.Average(dice => dice.position.x),
                        y = transform.position.y,
                        z = matches.Average(dice => dice.position.y)
                    });

            // Read after the matched dice were despawned, so an empty board doubles the score.
            bool boardCleared = spawner.Dice.Count == 0;
            // Example: 3 dice showing 3 at combo 2 give 3 × 3 × 2 = 18, or 36 if the board is now
            // empty. The combo factor is capped at 6 even though the streak runs to 9.
            int score = matches.Count * Value * Mathf.Clamp(comboMultiplier, 1, 6) * (boardCleared ? 2 : 1);

            Vector3 scoreTextPosition = scoreManager.scoreText.transform.position;

            Text scoreCallout = Instantiate(scoreCalloutPrefab, GameManager.Instance.scoreCalloutContainer);
            scoreCallout.text = "+" + score;
            scoreCallout.transform.localScale = Vector3.one;
            // The score callout starts 32 pixels above the group's screen-space center, rises,
            // then after 1.15 s flies to the score text and shrinks away.
            scoreCallout.transform.position = calloutOrigin + (Vector3.up * 32);

            scoreCallout.transform
                .DOMoveY(128, 0.3f)
                .SetRelative()
                .SetEase(Ease.OutSine);

            scoreCallout.transform.
                DOMove(scoreTextPosition, 0.5f)
                .SetDelay(1.15f)
                .SetEase(Ease.OutExpo);

            scoreCallout.transform
                .DOScale(0, 0.5f)
                .SetDelay(1.15f)
                .SetEase(Ease.OutExpo)
                .OnComplete(() => Destroy(scoreCallout.gameObject));

            CalloutManager calloutManager = GameObject.FindObjectOfType<CalloutManager>();

            if (comboMultiplier > 1)
            {
                calloutManager.EnqueueCombo(comboMultiplier);
            }

            if (!tutorialManager.isActive)
            {
                if (boardCleared)
                {
                    calloutManager.EnqueueOnFire();
                }

                // A new-best callout is shown at most once per game and not in the first game.
                if (
                    GameManager.Instance.numberOfGamesPlayed > 0
                    && ScoreManager.Instance.score + score > ScoreManager.Instance.bestScore
                    && !ScoreManager.Instance.gotNewBest
                    )
                {
                    ScoreManager.Instance.gotNewBest = true;
                    calloutManager.EnqueueNewBest();
                }
            }

            yield return new WaitForSeconds(0.05f);

            if (comboMultiplier > 1)
            {
                // Combo 2 plays combo sound 0.
                GameManager.Instance.PlayComboSound(comboMultiplier - 2);
                numberOfCombosMade++;
            }
            else
            {
                GameManager.Instance.PlayDiceDespawnSound();
            }

            yield return new WaitForSeconds(1.15f);
            // The score is only added once the callout has reached the score text.
            scoreManager.IncreaseScore(score);
        }
        else
        {
            // A failed placement ends the streak and plays a short hop with the no-match sound at
            // each end; the next player die spawns when the hop lands, 0.2 s later if the
            // placement was automatic.
            comboMultiplier = 0;
            SetMaterials();

            GetComponent<AudioSource>().pitch = 1f;
            GetComponent<AudioSource>().PlayOneShot(noMatchSound);

            model
                .DOLocalMoveY(0.25f, 0.1f)
                .SetRelative()
                .SetEase(Ease.OutQuint)
                .OnComplete(() =>
                {
                    GetComponent<AudioSource>().pitch = 1f;
                    GetComponent<AudioSource>().PlayOneShot(noMatchSound);

                    model
                        .DOLocalMoveY(0f, 0.25f)
                        .SetEase(Ease.OutBounce, 1.2f)
                        .OnComplete(
                            () => Invoke("SpawnPlayerDice", automatic ? 0.2f : 0));
                });
        }

        yield return new WaitForSeconds(0.25f);
        // Kept set briefly after the outcome starts so input cannot slip in during the transition.
        currentMove = null;
    }

    int CheckNeighbors()
    {
        // Clears every die's highlight and jump before marking the current group.
        foreach (var dice in spawner.Dice)
        {
            dice.Highlighted = false;
            dice.StopJumping();
        }

        var diceInRange = new List<Dice>();
        diceInRange.Add(this);

        GetMatchingNeighbors(this, diceInRange);

        // Requires at least one neighbor besides this die, and a group at least as large as the
        // top face unless in star mode.
        if ((diceInRange.Count > 1 && diceInRange.Count >= Value) || (starMode && diceInRange.Count > 1))
        {
            var distanceToDice = new Dictionary<float, List<Dice>>();

            foreach (var dice in diceInRange)
            {
                // Dice are grouped by rounded-up straight-line distance from this die; each
                // group's index becomes a staggered jump delay.
                int distance = Mathf.CeilToInt(Vector2.Distance(dice.position, position));

                if (!distanceToDice.ContainsKey(distance))
                {
                    distanceToDice.Add(distance, new List<Dice>());
                }

                distanceToDice[distance].Add(dice);
            }

            for (int i = 0; i < distanceToDice.Count; i++)
            {
                foreach (var dice in distanceToDice.Values.ElementAt(i))
                {
                    dice.Highlighted = true;
                    dice.StartJumping(i);
                }
            }
        }

        // Includes this die, so the result is at least 1.
        return diceInRange.Count;
    }

    private void StartJumping(int index = 0)
    {
        const float next = 0.3f;
        // Group index i starts its hop after 0.3 + 0.05 × (i + 1) seconds and plays the highlight
        // sound at pitch 1 + 0.1 × i.
        float delay = next + (0.05f * (index + 1));

        jumpInitiator = DOTween
            .Sequence()
            .AppendInterval(delay)
            .AppendCallback(() =>
            {
                jump = DOTween.Sequence();
                jump.AppendCallback(() =>
                {
                    GetComponent<AudioSource>().pitch = 1f + (0.1f * index);
                    GetComponent<AudioSource>().PlayOneShot(highlightSound);
                });
                jump.Append(transform.DOPunchPosition(Vector3.up * 0.5f, 0.5f, 1, 0.1f));
                jump.AppendInterval(0.25f);
            });
    }

    public void StopJumping()
    {
        if (jump != null && jump.IsPlaying())
        {
            // A hop cut short is eased back to resting height.
            transform.DOMoveY(positionInWorld.y, 0.2f);
        }

        jumpInitiator.Kill();
        jump.Kill();
    }

    private void AscendUp()
    {
        // Rises 0.75 above rest over 0.5, 1.0 or 1.5 s after a delay of 0 to 0.4 s, then
        // AscendSnapBack drops to 0.1 above rest and calls this again, looping until
        // StopAscending.
        ascensionTranslation = transform
            .DOMoveY(positionInWorld.y + 0.75f, 0.5f + (Random.Range(0, 3) * 0.5f))
            .SetDelay(Random.Range(0, 5) * 0.1f)
            .SetEase(Ease.Linear)
            .OnComplete(AscendSnapBack);
    }

    private void AscendSnapBack()
    {
        ascensionTranslation = transform
            .DOMoveY(positionInWorld.y + 0.1f, 0.25f)
            .SetEase(Ease.OutBack)
            .OnComplete(AscendUp);
    }

    void StartAscending()
    {
        shadow.gameObject.SetActive(true);
        AscendUp();
    }

    void StopAscending()
    {
        // The null check makes repeated stops harmless.
        if (ascensionTranslation != null)
        {
            ascensionTranslation.Kill();
            ascensionTranslation = null;

            transform.DOMove(positionInWorld, 0.2f);
            shadow.gameObject.SetActive(false);
        }
    }

    void GetMatchingNeighbors(Dice dice, List<Dice> matches)
    {
        // Depth-first flood fill over adjacent dice; the matches list doubles as the visited set,
        // so each die is added once. Star mode ignores face values.
        foreach (Dice neighbor in spawner.NeighborItemsAt(dice.position).OfType<Dice>())
        {
            if (neighbor != null && !matches.Contains(neighbor))
            {
                if (neighbor.Value != dice.Value && !starMode)
                {
                    continue;
                }

                matches.Add(neighbor);
                GetMatchingNeighbors(neighbor, matches);
            }
        }
    }

    /// <summary>
    /// Called by name through Invoke, after a match or when the no-match hop ends.
    /// </summary>
    Dice SpawnPlayerDice()
    {
        if (GameManager.Instance.cycleThemesOnEveryTurn && Spawner.Instance.TotalDiceSpawned > 0)
        {
            ShopManager.Instance.SelectNextThemes();
        }

        ControlledByPlayer = false;
        return spawner.SpawnDice(true);
    }

    /// <summary>
    /// The comboMultiplier parameter shadows the static field; Spawner passes the current streak
    /// in.
    /// </summary>
    public void Despawn(float delay = 0f, int comboMultiplier = 0)
    {
        StopJumping();

        rotator
            .DOPunchScale(Vector3.one * 0.1f, 0.25f, 5)
            .OnComplete(() =>
            {
                TurnToSmoke();

                if (comboMultiplier >= 2)
                {
                    confettiEffect.Play();
                    var effects = confettiEffect.GetComponentsInChildren<ParticleSystem>();

                    for (int i = 0; i < effects.Length; i++)
                    {
                        var main = effects[i].main;
                        // Confetti grows with the combo: combo 2 gives 12 particles at speed
                        // 20–26, combo 9 gives 33 at 41–47.
                        main.maxParticles = 9 + ((comboMultiplier - 1) * 3);
                        main.startSpeed = new ParticleSystem.MinMaxCurve(17 + ((comboMultiplier - 1) * 3), 23 + ((comboMultiplier - 1) * 3));
                    }
                }
            });
    }

    public void TurnToSmoke()
    {
        model.gameObject.SetActive(false);
        shadow.gameObject.SetActive(false);
        despawnEffect.Play();
    }

    public void FocusInCamera()
    {
        cameraRig.transform
            .DOMove(new Vector3(position.x, 0, position.y) * cameraFollowMagnitude, 0.5f)
            .SetDelay(0.15f)
            .SetEase(Ease.OutExpo);
    }

    public void EnterStarMode()
    {
        // The moves display is cleared before starMode is set, since SetMovesText skips star mode.
        movesRemaining = 0;
        SetMovesText();
        starMode = true;

        transform.DOPunchScale(Vector3.one * 0.5f, 0.5f, 10);
    }

    void ExitStarMode()
    {
        // Switches back from the die's child camera to the main camera cached in Awake.
        GetComponentInChildren<Camera>().enabled = false;
        camera.enabled = true;
    }

    public void RotateAsIconTo(Quaternion rotation)
    {
        this.rotation = rotation;

        // Finishing the previous turn first keeps quick successive calls from stacking rotations
        // on the icon.
        model.DOComplete();
        model.DORotateQuaternion(rotation, moveSpeed).SetEase(Ease.OutQuad);
    }

    public void Explode()
    {
        // A larger collider and a fresh rigidbody let the physics engine push neighboring bodies
        // apart.
        GetComponent<BoxCollider>().size *= 2.5f;
        var rb = gameObject.AddComponent<Rigidbody>();
        rb.mass = 1.5f;

        Invoke("FinishExplode", 3);
    }

    void FinishExplode()
    {
        Destroy(gameObject);
        // Unregistered after Destroy is queued, so the spawner stops listing it.
        Spawner.Instance.Unregister(this);
    }
}
