/*
 * Collectibles that spin forever and, when picked up or despawned, hide their model, play a fading
 * particle burst, leave the Spawner's registry and destroy themselves after one second. Awake
 * expects child objects named Model and PickupEffect.
 */
using UnityEngine;
using DG.Tweening;

public abstract class Pickup : Item
{
	public AudioClip pickupSound;

	protected GameObject model;
	protected ParticleSystem pickupEffect;
	protected AudioSource audioSource;
	
	protected virtual void Awake()
	{
		model = transform.Find("Model").gameObject;
		pickupEffect = transform.Find("PickupEffect").GetComponent<ParticleSystem>();
		audioSource = GetComponent<AudioSource>();
	}
	
	protected virtual void Start()
	{
		// Adds 360 degrees about local up every 5 s with linear easing, looping without end.
		model.transform.DORotate(Vector3.up * 360f, 5f, RotateMode.LocalAxisAdd).SetEase(Ease.Linear).SetLoops(-1, LoopType.Restart);
	}
	
	public virtual void PickUp()
	{
		audioSource.PlayOneShot(pickupSound);
		Despawn();
	}
	
	public virtual void Despawn()
	{
		model.SetActive(false);
		ParticleSystemRenderer pickupEffectRenderer = pickupEffect.GetComponent<ParticleSystemRenderer>();
		// Alpha is set to full instantly, then faded to zero over 1.1 s while the burst plays
		// before the object is destroyed.
		pickupEffectRenderer.material.DOFade(1f, 0f);
		pickupEffect.Play();
		pickupEffectRenderer.material.DOFade(0f, 1.1f);
		
		Spawner.Instance.Unregister(this);
		Destroy(gameObject, 1f);
	}
}
