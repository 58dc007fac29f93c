/*
 * Shares an image and text on Android. The image is copied from StreamingAssets into persistent
 * storage, then an ACTION_SEND intent carrying the text and a file URI is opened in a system
 * chooser. Nothing happens in the editor.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class ShareManager : MonoBehaviour {

	public void Share (string shareText, string imagePath, string url, string subject="") {
		if (Application.isEditor) {
			return;
		}
		StartCoroutine(_Share(shareText, imagePath, url, subject));
	}

	public IEnumerator _Share (string shareText, string imagePath, string url, string subject="") {

		// On Android, StreamingAssets sit inside the APK, so they are read through WWW rather than
		// as a plain file.
		WWW load = new WWW (Application.streamingAssetsPath + "/" + imagePath);
		yield return load;

		// Any earlier copy at this path is overwritten.
		File.WriteAllBytes (Application.persistentDataPath + "/" + imagePath, load.bytes);
		load.Dispose ();

		AndroidJavaClass intentClass = new AndroidJavaClass ("android.content.Intent");
		AndroidJavaObject intentObject = new AndroidJavaObject ("android.content.Intent");
		intentObject.Call<AndroidJavaObject> ("setAction", intentClass.GetStatic<string> ("ACTION_SEND"));
		intentObject.Call<AndroidJavaObject> ("setType", "image/png");
		// The type is fixed to PNG whatever imagePath names.
		intentObject.Call<AndroidJavaObject> ("putExtra", intentClass.GetStatic<string> ("EXTRA_TEXT"), shareText);

		AndroidJavaClass uriClass = new AndroidJavaClass ("android.net.Uri");
		AndroidJavaObject fileObject = new AndroidJavaObject ("java.io.File", Application.persistentDataPath + "/" + imagePath);
		AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject> ("fromFile", fileObject);

		// The result is only logged; the share goes ahead either way.
		bool fileExist = fileObject.Call<bool> ("exists");
		print ("File exists: " + fileExist + "(" + Application.persistentDataPath + "/" + imagePath + ")");
		intentObject.Call<AndroidJavaObject> ("putExtra", intentClass.GetStatic<string> ("EXTRA_STREAM"), uriObject);


		AndroidJavaClass unity = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
		AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject> ("currentActivity");
		// subject becomes the chooser title.
		AndroidJavaObject chooser = intentClass.CallStatic<AndroidJavaObject> ("createChooser", intentObject, subject);
		currentActivity.Call ("startActivity", chooser);

		yield return null;
	}
}
