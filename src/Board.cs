/*
 * Builds the board as child objects of this transform: a width by height grid of tiles, with an
 * optional ring of frame side and corner pieces. Materials come from the selected BoardTheme.
 * Refresh destroys all children and rebuilds the board. Update repeats this every editor frame,
 * and Awake first loads the theme index from PlayerPrefs unless the board is for screenshots.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

/// <summary>
/// Per-board look and price; the alternate material arrays are used only when their matching flag
/// is set.
/// </summary>
[Serializable]
public class BoardTheme
{
	public int price = 100;
	
	[Space]
	public List<Material> tileSurfaceMaterials;
	public List<Material> tileSideMaterials;
	
	[Space]
	public bool hasFrame;
	public GameObject frameSidePrefab;
	public GameObject frameCornerPrefab;
	public Material[] frameSideMaterials;
	public Material[] frameCornerMaterials;
	
	public bool alternatingFrameMaterials;
	public Material[] alternateFrameSideMaterials;
	
	public bool alternatingFrameCornerMaterials;
	public Material[] alternateFrameCornerMaterials;
}

[ExecuteInEditMode]
public class Board : MonoBehaviour
{
	[Range(1, 15)]
	public int width;
	[Range(1, 15)]
	public int height;

	[Space]
	public GameObject tilePrefab;
	public Transform shadowTransform;
	public GameObject defaultFrameSidePrefab;
	public GameObject defaultFrameCornerPrefab;

	[Space]
	public int theme;
	public List<BoardTheme> themes;

	[Space]
	public bool forScreenshots;
	
	private List<GameObject> tiles;
	
	[Space]
	[RangeAttribute(1, 6)]
	public int stack = 1;
	[RangeAttribute(0.1f, 0.5f)]
	public float stackSpace = 0.1f;
	
	private void Awake()
	{
		// Screenshot boards keep the inspector's theme instead of the player's saved choice.
		if (!forScreenshots)
			RefreshFromPrefs();
	}

	private void Start()
	{
		Refresh();

		if (Application.isPlaying)
		{
		}
	}

	private void Update()
	{
		if (!Application.isPlaying)
			Refresh();
	}
	
	public void Refresh()
	{
		if (tiles != null)
			foreach (var tile in tiles)
				DestroyImmediate(tile);
		// Every child of the board is destroyed, not only tiles from the last build; from the last,
		// since each destroy takes its child out of the list at once.
		for (var i = transform.childCount - 1; i >= 0; --i)
			DestroyImmediate(transform.GetChild(i).gameObject);
		
		// A frame adds one ring, so width 8 gives 10 columns, where x = 0 and x = 9 are frame
		// pieces.
		var wholeWidth = width + (themes[theme].hasFrame ? 2 : 0);
		var wholeHeight = height + (themes[theme].hasFrame ? 2 : 0);
		var sidePrefab = themes[theme].frameSidePrefab ? themes[theme].frameSidePrefab : defaultFrameSidePrefab;
		var cornerPrefab = themes[theme].frameCornerPrefab ? themes[theme].frameCornerPrefab : defaultFrameCornerPrefab;
		
		tiles = new List<GameObject>();
		
		for (var x = 0; x < wholeWidth; ++x)
		{
			for (var y = 0; y < wholeHeight; ++y)
			{
				for (var z = 0; z < stack; ++z)
				{
					// Layers below the top are built only where x ≥ width - 1 or y ≥ height - 1; a
					// 3 by 3 board with no frame and stack 2 gets 9 top tiles plus 5 lower ones.
					if (x < width - 1 && y < height - 1 && z > 0)
						continue;
					
					// Integer division centres the grid. An odd count of 9 spans 4 to -4, while an
					// even count of 10 spans 5 to -4. Each lower layer drops by stackSpace.
					var localPos = new Vector3(wholeWidth / 2 - x, -stackSpace * z, wholeHeight / 2 - y);
					
					var prefab = tilePrefab;
					
					if (themes[theme].hasFrame)
					{
						// Corner checks run last, so they override the side choice where a cell
						// lies on both a ring row and a ring column.
						if (x == 0 || x == width + 1)
							prefab = sidePrefab;
						if (y == 0 || y == height + 1)
							prefab = sidePrefab;
						if ((x == 0 && y == 0) || (x == 0 && y == height + 1) || (x == width + 1 && y == 0) || (x == width + 1 && y == height + 1))
							prefab = cornerPrefab;
						
						// Each frame piece moves 0.375 toward the centre on every axis where it
						// sits on the ring; x = 0 in a 10-wide layout goes from 5 to 4.625.
						if (x == 0)
							localPos += Vector3.left * 0.375f;
						if (x == width + 1)
							localPos += Vector3.right * 0.375f;
						if (y == 0)
							localPos += Vector3.back * 0.375f;
						if (y == height + 1)
							localPos += Vector3.forward * 0.375f;
					}
					
					var go = Instantiate(prefab, transform);
					// With two surface materials, (x + y) % 2 alternates them like a checkerboard;
					// frame pieces reuse this index to pick alternating materials.
					var materialIndex = (x + y) % themes[theme].tileSurfaceMaterials.Count;
					
					go.layer = this.gameObject.layer;
					// The pieces are not saved with the scene, because Refresh rebuilds them each
					// time.
					go.hideFlags = HideFlags.DontSave;
					
					go.transform.localPosition = localPos;
					
					if (themes[theme].hasFrame)
					{
						// Sets frame rotation about the vertical axis; corner x = 0, y = 0 goes
						// 90, then 270, then ends at 180.
						if (y == 0 || y == height + 1)
							go.transform.localEulerAngles = Vector3.up * 90;
						
						if (x == 0 || y == height + 1)
							go.transform.localEulerAngles += Vector3.up * 180;
						
						if (x == 0 && y == 0)
							go.transform.localEulerAngles -= Vector3.up * 90;
						if (x == width + 1 && y == height + 1)
							go.transform.localEulerAngles += Vector3.up * 90;
					}
					
					if (prefab == tilePrefab)
						go.GetComponent<MeshRenderer>().sharedMaterials = new[] { themes[theme].tileSideMaterials.ElementAtOrDefault(materialIndex) ?? themes[theme].tileSurfaceMaterials[materialIndex], themes[theme].tileSurfaceMaterials[materialIndex] };
					else if (prefab == sidePrefab)
						go.GetComponent<MeshRenderer>().sharedMaterials = themes[theme].alternatingFrameMaterials && (materialIndex % 2) == 0 ? themes[theme].alternateFrameSideMaterials : themes[theme].frameSideMaterials;
					else if (prefab == cornerPrefab)
						go.GetComponent<MeshRenderer>().sharedMaterials = themes[theme].alternatingFrameCornerMaterials && (materialIndex % 2) == 1 ? themes[theme].alternateFrameCornerMaterials : themes[theme].frameCornerMaterials;
					
					tiles.Add(go);
				}
			}
		}
		
		if (shadowTransform != null)
		{
			// Lowers the shadow by 0.125 + stackSpace per extra layer; stack 3 with space 0.1 puts
			// it at -0.45.
			shadowTransform.localPosition = new Vector3(0, -((0.125f + stackSpace) * (stack - 1)), 0);
		}
	}
	
	public void RefreshFromPrefs()
	{
		// The current theme is the default when the key has never been saved.
		theme = PlayerPrefs.GetInt("SelectedBoard", theme);
		
		Refresh();
	}
}
