/*
 * Base for board objects: setting Position maps 2D board coordinates onto local x and z at height
 * 0.5, and Drop animates a fall from y 16 that plays a random spawn sound on landing.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

public abstract class Item : MonoBehaviour
{
	public List<AudioClip> spawnSounds;
	private const float ABOVE = 16f;
	
	//Getter/setters
	protected Vector2 position = Vector2.zero;
	public Vector2 Position
	{
		get { return position; }
		set
		{
			position = value;
			transform.localPosition = new Vector3(value.x, 0.5f, value.y);
		}
	}
	
	public virtual void Drop(float duration, float delay = 0f)
	{
		// From() makes the tween run from ABOVE to the current height, so Position should be set
		// before Drop.
		transform.DOMoveY(ABOVE, duration).From().SetDelay(delay).SetEase(Ease.OutQuad).OnComplete(Spawn);
	}
	
	protected virtual void Spawn()
	{
		if (spawnSounds.Count > 0)
		{
			GetComponent<AudioSource>().PlayOneShot(spawnSounds[Random.Range(0, spawnSounds.Count)]);
		}
	}
}
