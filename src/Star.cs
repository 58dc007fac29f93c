/*
 * Star pickup: after the normal pickup it puts the player into star mode, and it plays extra
 * particles on landing.
 */
using UnityEngine;
using DG.Tweening;

public class Star : Pickup
{
	public ParticleSystem particles;

	public override void PickUp()
	{
		base.PickUp();
		Dice.Player.EnterStarMode();
	}
	
	protected override void Spawn()
	{
		base.Spawn();
		particles.Play();
	}
}
