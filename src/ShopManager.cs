/*
 * Builds the shop for board and dice themes and handles buying and selecting them. Awake reads the
 * theme lists from the view prefabs and the owned theme indices from PlayerPrefs. For each theme
 * it then spawns a camera and a 3D view that render into a RenderTexture shown on that theme's
 * product button, and switches them off after one frame. Theme index 0 is never sold; its texture
 * is the image shown on every unowned product. Taps lead to select or purchase, which persist to
 * PlayerPrefs, move the highlight, and refresh the shop button's badge and pulse and the
 * owned-count headers.
 */
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class ShopManager : MonoBehaviour
{
	public Button shopButton;
	public Graphic shopButtonBadge;

	public Board targetBoard;

	public ScrollRect boardScrollRect;
	public ScrollRect diceScrollRect;

	public Transform boardProducts;
	public Transform boardProductCameras;
	public Transform boardProductViews;
	public GameObject boardProductPrefab;
	public GameObject boardProductCameraPrefab;
	public GameObject boardProductViewPrefab;

	public Transform diceProducts;
	public Transform diceProductCameras;
	public Transform diceProductViews;
	public GameObject diceProductPrefab;
	public GameObject diceProductCameraPrefab;
	public GameObject diceProductViewPrefab;

	public Text boardsHeaderText;
	public Text diceHeaderText;

	[Space]
	public bool useDebugPresetsInEditor;
	public bool allowGemCreditInEditor;
	
	// MARK: Private Variables
	List<BoardTheme> boardThemes;
	List<DiceTheme> diceThemes;
	
	List<int> ownedBoards;
	List<int> ownedDice;
	
	Texture unownedBoardTexture;
	Texture unownedDiceTexture;

	Tween shopButtonTween;
	
	// MARK: Computed Variables
	public bool ownsAllBoards { get { return ownedBoards.Count == boardThemes.Count - 1; } }
	public bool ownsAllDice { get { return ownedDice.Count == diceThemes.Count - 1; } }
	public bool ownsEverything { get { return ownsAllBoards && ownsAllDice; } }

	/// <summary>
	/// Searches the scene on every access rather than caching the result.
	/// </summary>
	public static ShopManager Instance { get { return FindObjectOfType<ShopManager>(); } }

	// MARK: Methods
	void Awake()
	{
		// With the editor flag set, the stored gems and owned lists are overwritten before they
		// are read below, so the editor shop starts from the same preset each run.
		if (Application.isEditor && useDebugPresetsInEditor)
		{
			PlayerPrefs.SetInt("Gems", 127);
			PlayerPrefsX.SetIntArray("OwnedBoards", new int[] { 1, 2, 9, 10, 12 });
			PlayerPrefsX.SetIntArray("OwnedDice", new int[] { 1, 2, 3, 9, 10, 11 });
		}

		boardThemes = boardProductViewPrefab.GetComponent<Board>().themes;
		diceThemes = diceProductViewPrefab.GetComponent<Dice>().themes;

		// The lists hold theme indices; purchases append to them and write them back under these
		// same keys.
		ownedBoards = new List<int>(PlayerPrefsX.GetIntArray("OwnedBoards", 1, 1));
		ownedDice = new List<int>(PlayerPrefsX.GetIntArray("OwnedDice", 1, 1));

		// Make room for the ad view
		if (FindObjectOfType<AdsManager>() && FindObjectOfType<AdsManager>().initialized)
		{
			// Only the bottom anchor's y changes and x is kept. Two exact screen sizes get their
			// own values and every other size gets the fallback, raising the scroll areas' bottom
			// edge by a fraction of the parent's height.
			if (Screen.width == 640 && Screen.height == 1136)
			{
				boardScrollRect.GetComponent<RectTransform>().anchorMin = new Vector2(boardScrollRect.GetComponent<RectTransform>().anchorMin.x, 0.09f);
				diceScrollRect.GetComponent<RectTransform>().anchorMin = new Vector2(diceScrollRect.GetComponent<RectTransform>().anchorMin.x, 0.09f);
			}
			else if (Screen.width == 640 && Screen.height == 960)
			{
				boardScrollRect.GetComponent<RectTransform>().anchorMin = new Vector2(boardScrollRect.GetComponent<RectTransform>().anchorMin.x, 0.103f);
				diceScrollRect.GetComponent<RectTransform>().anchorMin = new Vector2(diceScrollRect.GetComponent<RectTransform>().anchorMin.x, 0.103f);
			}
			else {
				boardScrollRect.GetComponent<RectTransform>().anchorMin = new Vector2(boardScrollRect.GetComponent<RectTransform>().anchorMin.x, 0.0725f);
				diceScrollRect.GetComponent<RectTransform>().anchorMin = new Vector2(diceScrollRect.GetComponent<RectTransform>().anchorMin.x, 0.0725f);
			}
		}

		// Setting up shop products
		for (int i = 0; i < boardThemes.Count; i++)
		{
			// Copied per iteration so each listener captures its own index; capturing the for
			// variable would hand every listener the final value of i.
			int index = i;

			// Index 1 is shown as owned even when the stored list lacks it.
			bool owned = i == 1 || ownedBoards.Contains(i);

			// One 375x256 target with a 24-bit depth buffer per theme.
			RenderTexture texture = new RenderTexture(375, 256, 24);

			// Index 0 gets no button, only the shared unowned image. Buttons start at theme 1, so
			// product child k is theme k+1, hence GetChild(index - 1) later. Cameras and views
			// exist for every index, so their child index equals the theme index.
			if (i == 0)
				unownedBoardTexture = texture;
			else
			{
				GameObject product = Instantiate(boardProductPrefab, boardProducts);
				product.GetComponentInChildren<RawImage>().texture = owned ? texture : unownedBoardTexture;
				product.GetComponent<Image>().enabled = PlayerPrefs.GetInt("SelectedBoard", 1) == i;
				product.GetComponent<Button>().onClick.AddListener(() => OnBoardTap(index));
				product.GetComponent<BoardProduct>().owned = owned;
				product.GetComponent<BoardProduct>().priceText.text = GameManager.MYSTERY_CHARACTER + "\n      " + boardThemes[i].price;
				product.GetComponent<BoardProduct>().Refresh();
				product.transform.localScale = Vector3.one;
			}
			
			GameObject productCamera = Instantiate(boardProductCameraPrefab, boardProductCameras);
			// Each view sits 100 units further along x, with its camera 5 units below; e.g. board
			// theme 3 has its view at (300, 0) and its camera at (300, -5).
			productCamera.transform.localPosition = (Vector3.right * i) * 100 + (Vector3.down * 5);
			productCamera.GetComponent<Camera>().targetTexture = texture;
			
			GameObject productView = Instantiate(boardProductViewPrefab, boardProductViews);
			productView.transform.localPosition = (Vector3.right * i) * 100;
			productView.GetComponentInChildren<Board>().theme = i;
		}

		for (int i = 0; i < diceThemes.Count; i++)
		{
			int index = i;
			
			bool owned = i == 1 || ownedDice.Contains(i);
			
			RenderTexture texture = new RenderTexture(375, 256, 24);
			
			if (i == 0)
				unownedDiceTexture = texture;
			else
			{
				GameObject product = Instantiate(diceProductPrefab, diceProducts);
				product.GetComponentInChildren<RawImage>().texture = owned ? texture : unownedDiceTexture;
				product.GetComponent<Image>().enabled = PlayerPrefs.GetInt("SelectedDice", 1) == i;
				product.GetComponent<Button>().onClick.AddListener(() => OnDiceTap(index));
				product.GetComponent<DiceProduct>().owned = owned;
				product.GetComponent<DiceProduct>().priceText.text = GameManager.MYSTERY_CHARACTER + "\n      " + diceThemes[i].price;
				product.GetComponent<DiceProduct>().Refresh();
				product.transform.localScale = Vector3.one;
			}
			
			GameObject productCamera = Instantiate(diceProductCameraPrefab, diceProductCameras);
			// Dice rows are shifted 100 units down, off the board row; e.g. dice theme 3 has its
			// view at (300, -100) and its camera at (300, -105).
			productCamera.transform.localPosition = ((Vector3.down * 1) * 100) + (Vector3.right * i) * 100 + (Vector3.down * 5);
			productCamera.GetComponent<Camera>().targetTexture = texture;
			
			GameObject productView = Instantiate(diceProductViewPrefab, diceProductViews);
			productView.transform.localPosition = ((Vector3.down * 1) * 100) + (Vector3.right * i) * 100;
			productView.GetComponentInChildren<Dice>().activeThemeIndex = i;
		}

		StartCoroutine(DisableCamerasAndViewsAfterEndOfFrame());
		
		// Setting the sizeDelta.y of boardProducts and diceProducts
		boardProducts.GetComponent<RectTransform>().sizeDelta = Vector2.up * boardProducts.GetComponent<GridLayoutGroup>().cellSize.y * (boardThemes.Count - 1);
		diceProducts.GetComponent<RectTransform>().sizeDelta = Vector2.up * diceProducts.GetComponent<GridLayoutGroup>().cellSize.y * (diceThemes.Count - 1);

		UpdateHeaders();
	}

	/// <summary>
	/// Waiting until the frame ends lets each camera render its view into its texture once.
	/// Deactivating them afterwards stops further rendering, while the buttons keep showing those
	/// textures.
	/// </summary>
	IEnumerator DisableCamerasAndViewsAfterEndOfFrame()
	{
		// Disable common cameras and views if we can
		yield return new WaitForEndOfFrame();

		boardProductCameras.gameObject.SetActive(false);
		boardProductViews.gameObject.SetActive(false);
		diceProductCameras.gameObject.SetActive(false);
		diceProductViews.gameObject.SetActive(false);
	}
	
	public void ScaleShopButton()
	{
		// Each call scales to 1.1 and back twice (4 yoyo loops of 0.25 s) after a 1.5 s delay,
		// then calls itself on completion. That gives a 2.5 s cycle that repeats until killed, and
		// shopButtonTween always holds the newest link.
		shopButtonTween = shopButton.transform.DOScale(Vector3.one * 1.1f, 0.25f).SetLoops(4, LoopType.Yoyo).SetDelay(1.5f).OnComplete(ScaleShopButton);
	}
	
	public void UpdateShopButton()
	{
		// Index 0 is never sold, so its price takes no part in these minimums; a list with nothing
		// left to buy counts as unaffordable.
		int cheapestBoardPrice = boardThemes.Where((t, i) => i != 0 && !ownedBoards.Contains(i)).Select(t => t.price).DefaultIfEmpty(int.MaxValue).Min();
		int cheapestDicePrice = diceThemes.Where((t, i) => i != 0 && !ownedDice.Contains(i)).Select(t => t.price).DefaultIfEmpty(int.MaxValue).Min();
		
		// Example: 40 gems, cheapest unowned board 50, cheapest unowned dice 30; the minimum is
		// 30, so the badge shows and pulsing starts.
		if (GameManager.Instance.gems >= Mathf.Min(cheapestBoardPrice, cheapestDicePrice) && !ownsEverything)
		{
			shopButtonBadge.gameObject.SetActive(true);
			// A pulse chain already running is stopped first, so only one ever runs.
			StopShopButtonPulsing();
			ScaleShopButton();
		}
		else
		{
			shopButtonBadge.gameObject.SetActive(false);
			StopShopButtonPulsing();
		}
	}
	
	public void StopShopButtonPulsing()
	{
		shopButtonTween.Kill();
		// Killing can stop the button mid-pulse, so its scale is reset to 1.
		shopButton.transform.localScale = Vector3.one;
	}
	
	void UpdateHeaders()
	{
		// Totals exclude index 0; e.g. 5 owned of 13 themes reads 5/12, with the count in smaller
		// grey rich text.
		boardsHeaderText.text = "Boards  <color=#999><size=45>" + ownedBoards.Count + "/" + (boardThemes.Count - 1) + "</size></color>";
		diceHeaderText.text = "Dice  <color=#999><size=45>" + ownedDice.Count + "/" + (diceThemes.Count - 1) + "</size></color>";
	}
	
	// MARK: Products
	void OnBoardTap(int index)
	{
		// Owned taps only select. Unowned taps buy when affordable, which also selects, or else
		// play the error sound.
		if (ownedBoards.Contains(index))
		{
			GameManager.Instance.PlayUISuccessSound();
			SelectBoard(index);
		}
		else
		{
			if (GameManager.Instance.CanAfford(boardThemes[index].price))
				PurchaseBoard(index);
			else
				GameManager.Instance.PlayUIErrorSound();
		}
	}
	
	void SelectBoard(int index)
	{
		// The clamp keeps index 0 and out-of-range values from being selected; e.g. 0 becomes 1,
		// and 20 with 13 themes becomes 12.
		index = Mathf.Clamp(index, 1, boardThemes.Count - 1);

		Debug.Log("Selecting board " + index + "/" + (boardThemes.Count - 1));
		// Stored and saved before RefreshFromPrefs, so the board reads the new selection.
		PlayerPrefs.SetInt("SelectedBoard", index);
		PlayerPrefs.Save();

		targetBoard.RefreshFromPrefs();

		// Update UI
		boardProducts.GetComponentsInChildren<BoardProduct>().ToList().ForEach(p => p.GetComponent<Image>().enabled = false);
		boardProducts.GetChild(index - 1).GetComponent<Image>().enabled = true;
	}
	
	void PurchaseBoard(int index)
	{
		GameManager.Instance.PlayUISuccessSound();
		
		// Spend gems
		GameManager.Instance.DecrementGems(boardThemes[index].price);
		
		// Unlock and equip the board's theme
		ownedBoards.Add(index);
		// The grown list is stored under the same key Awake reads.
		PlayerPrefsX.SetIntArray("OwnedBoards", ownedBoards.ToArray());
		
		// Camera child index equals the theme index, while the product child is index - 1. The
		// product swaps the shared unowned image for its own rendered preview.
		Camera camera = boardProductCameras.GetChild(index).GetComponent<Camera>();
		boardProducts.GetChild(index - 1).GetComponentInChildren<RawImage>().texture = camera.targetTexture;
		boardProducts.GetChild(index - 1).GetComponent<BoardProduct>().owned = true;
		boardProducts.GetChild(index - 1).GetComponent<BoardProduct>().Refresh();
		
		// UpdateShopButton then recomputes the cheapest unowned prices from the grown list, so the
		// badge can turn off after a purchase.
		SelectBoard(index);
		
		// Update Shop Button
		UpdateShopButton();
		UpdateHeaders();
	}
	
	void OnDiceTap(int index)
	{
		// Same flow as OnBoardTap, using the dice lists and prices.
		if (ownedDice.Contains(index))
		{
			GameManager.Instance.PlayUISuccessSound();
			SelectDice(index);
		}
		else
		{
			if (GameManager.Instance.CanAfford(diceThemes[index].price))
				PurchaseDice(index);
			else
				GameManager.Instance.PlayUIErrorSound();
		}
	}
	
	void SelectDice(int index)
	{
		index = Mathf.Clamp(index, 1, diceThemes.Count - 1);
		
		Debug.Log("Selecting dice " + index + "/" + (diceThemes.Count - 1));
		PlayerPrefs.SetInt("SelectedDice", index);
		PlayerPrefs.Save();

		// Every die the spawner holds re-reads the selection, so the new theme applies at once.
		Spawner.Instance.Dice.ForEach(d => d.RefreshFromPrefs());

		// Update UI
		diceProducts.GetComponentsInChildren<DiceProduct>().ToList().ForEach(p => p.GetComponent<Image>().enabled = false);
		diceProducts.GetChild(index - 1).GetComponent<Image>().enabled = true;
	}
	
	void PurchaseDice(int index)
	{
		GameManager.Instance.PlayUISuccessSound();
		
		// Spend gems
		GameManager.Instance.DecrementGems(diceThemes[index].price);
		
		// Unlock and equip the dice's theme
		ownedDice.Add(index);
		PlayerPrefsX.SetIntArray("OwnedDice", ownedDice.ToArray());
		
		// Same index mapping as boards: camera at child index, product at child index - 1.
		Camera camera = diceProductCameras.GetChild(index).GetComponent<Camera>();
		diceProducts.GetChild(index - 1).GetComponentInChildren<RawImage>().texture = camera.targetTexture;
		diceProducts.GetChild(index - 1).GetComponent<DiceProduct>().owned = true;
		diceProducts.GetChild(index - 1).GetComponent<DiceProduct>().Refresh();
		
		SelectDice(index);
		
		// Update Shop Button
		UpdateShopButton();
		UpdateHeaders();
	}

	// MARK: Scroll Positions
	public void LoadScrollPositions()
	{
		StartCoroutine(_LoadScrollPositions());
	}
	
	IEnumerator _LoadScrollPositions()
	{
		// Positions are applied once the current frame has finished rather than immediately.
		yield return new WaitForEndOfFrame();
		
		// With nothing saved, the default (0, 1) is the top of a vertical scroll.
		boardScrollRect.normalizedPosition = PlayerPrefsX.GetVector2("ShopBoardsScrollPosition", Vector2.up);
		diceScrollRect.normalizedPosition = PlayerPrefsX.GetVector2("ShopDiceScrollPosition", Vector2.up);
	}
	
	public void SaveScrollPositions()
	{
		// Stored under the keys _LoadScrollPositions reads back.
		PlayerPrefsX.SetVector2("ShopBoardsScrollPosition",boardScrollRect.normalizedPosition);
		PlayerPrefsX.SetVector2("ShopDiceScrollPosition", diceScrollRect.normalizedPosition);
	}

	public void SelectNextThemes()
	{
		// % binds before - and +, so this is (selected + 1) % Count, then clamped. With 13 themes,
		// 5 gives 6, and 12 gives 0, which clamps to 1 and wraps to the first theme. A missing key
		// reads 0 and selects 1.
		SelectBoard((PlayerPrefs.GetInt("SelectedBoard") + 1) % boardThemes.Count - 1 + 1);
		SelectDice((PlayerPrefs.GetInt("SelectedDice") + 1) % diceThemes.Count - 1 + 1);
	}
}
