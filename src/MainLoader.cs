/*
 * Loads "Main Scene" asynchronously 0.1 s after Awake, and Update copies the load progress onto
 * the fill image until loading is treated as done.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class MainLoader : MonoBehaviour
{
	public Text loadingText;
	public Image progressFill;
	
	private AsyncOperation operation;
	private bool finishedLoading;
	
	void Awake()
	{
		Invoke("Load", 0.1f);
	}
	
	void Load()
	{
		StartCoroutine(_Load());
	}
	
	IEnumerator _Load()
	{
		operation = SceneManager.LoadSceneAsync("Main Scene");
		yield return operation;
	}
	
	void Update()
	{
		if (operation != null && !finishedLoading)
		{
			float progress = operation.progress;
			// Progress of exactly 0.9 counts as finished: the fill jumps to 1 and updating stops.
			if (progress == 0.9f)
			{
				finishedLoading = true;
				progress = 1f;
			}
			
			progressFill.fillAmount = progress;
		}
	}
}
