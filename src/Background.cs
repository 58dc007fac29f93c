/*
 * Colors a gradient plane's two material colors and the camera's background color from a list of
 * themes, or from a separate dark theme when darkMode is set. Changes are applied either at once
 * or as DOTween tweens. StartTransitioning begins a cycle: SetNextActiveTheme picks a theme and
 * calls Refresh, and when looping, the camera tween's completion calls SetNextActiveTheme again.
 * StopTransitioning ends that cycle by killing the tweens.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;

[ExecuteInEditMode]
public class Background : MonoBehaviour
{
	public Camera targetCamera;
	public MeshRenderer gradientPlane;
	public int activeThemeIndex;
	public bool darkMode;
	public List<BackgroundTheme> themes;
	public BackgroundTheme darkTheme;
	
	private int numberOfTransitionsMade;
	
	/// <summary>
	/// Searches the scene on every access instead of caching, so each use pays for a lookup.
	/// </summary>
	public static Background Instance { get { return FindObjectOfType<Background>(); } }
	
	public BackgroundTheme activeTheme { get { return themes[activeThemeIndex]; } }
	
	private void Start()
	{
		
	}
	
	private void Update()
	{
		// Outside play mode this runs every editor update without tweens, so inspector edits to
		// themes or index show at once.
		if (!Application.isPlaying)
		{
			Refresh(false);
		}
	}
	
	public void StartTransitioning()
	{
		SetNextActiveTheme(true, true);
	}
	
	public void StopTransitioning()
	{
		// Killing the camera tween also keeps its completion callback from queuing the next theme.
		gradientPlane.sharedMaterial.DOKill();
		targetCamera.DOKill();
	}
	
	public void SetNextActiveTheme(bool animated = true, bool loop = false, bool delayed = false)
	{
		if (darkMode)
		{
			Refresh(false, false);
			return;
		}
		
		var previousThemeIndex = activeThemeIndex;
		// Draws again until the index differs from the previous one, so two consecutive themes are
		// never equal.
		do
		{
			activeThemeIndex = Random.Range(0, themes.Count);
		}
		while (activeThemeIndex == previousThemeIndex);
		
		// The first call discards the random pick and shows theme 0 with a zero-length tween;
		// later calls take 1.5 s.
		if (numberOfTransitionsMade == 0)
			activeThemeIndex = 0;
		
		Refresh(animated, loop, numberOfTransitionsMade == 0 ? 0f : 1.5f, delayed);
		numberOfTransitionsMade++;
	}
	
	public void Refresh(bool animated = true, bool loop = false, float duration = 1.5f, bool delayed = false)
	{
		var theme = darkMode ? darkTheme : activeTheme;
		
		if (animated)
		{
			gradientPlane.sharedMaterial.DOColor(theme.topColor, "_TopColor", duration).SetDelay(delayed ? 45 : 0);
			gradientPlane.sharedMaterial.DOColor(theme.bottomColor, "_BottomColor", duration).SetDelay(delayed ? 45 : 0);
			
			// Only the camera tween carries the callback; when looping it requests the next theme
			// with delayed set, so each later change waits 45 s and then tweens for 1.5 s.
			targetCamera.DOColor(theme.topColor, duration).SetDelay(delayed ? 45 : 0).OnComplete(delegate {
				if (loop)
					SetNextActiveTheme(loop: true, delayed: true);
			});
		}
		else
		{
			gradientPlane.sharedMaterial.SetColor("_TopColor", theme.topColor);
			gradientPlane.sharedMaterial.SetColor("_BottomColor", theme.bottomColor);
			targetCamera.backgroundColor = theme.topColor;
		}
	}
}
