/*
 * Measures frame rate over each updateFrequency interval of real time and shows it as text.
 * Samples below 20 fps are counted, and the tenth such sample asks GameManager to raise
 * performance.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class FPSDisplay : MonoBehaviour
{
	private int framesPerSecond;
	private int numberOfSlowFrames;
	public float updateFrequency = 0.5f;
	
	private Text text;
	
	private void Start()
	{
		text = GetComponent<Text>();
		StartCoroutine(FPS());
	}
	
	private IEnumerator FPS()
	{
		for(;;) {
			int lastFrameCount = Time.frameCount;
			float lastTime = Time.realtimeSinceStartup;
			
			yield return new WaitForSeconds(updateFrequency);
			
			float timeSpan = Time.realtimeSinceStartup - lastTime;
			int frameCount = Time.frameCount - lastFrameCount;
			
			// For example, 30 frames in 0.5 s gives 60.
			framesPerSecond = Mathf.RoundToInt (frameCount / timeSpan);
			
			text.text = framesPerSecond.ToString () + " fps";
			
			if (framesPerSecond < 20)
			{
				++numberOfSlowFrames;
				
				// The counter never resets and counts slow samples whether or not they are
				// consecutive, so this fires at most once.
				if (numberOfSlowFrames == 10)
					GameManager.Instance.IncreasePerformance();
			}
		}
	}
}
