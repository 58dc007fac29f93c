/*
 * Shows the price label only while the dice are not owned.
 */
using UnityEngine;
using UnityEngine.UI;

public class DiceProduct : MonoBehaviour
{
	public bool owned;
	
	public Text priceText;
	
	public void Refresh()
	{
		priceText.gameObject.SetActive(!owned);
	}
}
