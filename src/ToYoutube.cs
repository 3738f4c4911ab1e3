/*
 * Shows a random line from randomLines, pulses its text size continuously, and opens a channel
 * page in the browser when clicked.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Runtime.InteropServices;

public class ToYoutube : MonoBehaviour
{
	public float pulseSpeed = 1f;
	public float minSize = 1f;
	public float maxSize = 1.2f;
	public RectTransform textRect;
	public string[] randomLines = new string[] { "Check us out on YouTube!" };
    
	void Start()
	{
		// Random.Range with ints excludes the upper bound, so any index from 0 to Length - 1 can
		// be chosen.
		textRect.GetComponent<Text>().text = randomLines[Random.Range(0, randomLines.Length)];
		StartCoroutine(PulseText());
	}
    
	IEnumerator PulseText()
	{
		if (textRect)
		{
			while (true)
			{
				// The sine is remapped to 0..1, so scale swings between minSize and maxSize; with
				// the defaults a sine of 0 gives 1.1.
				textRect.localScale = Vector3.one * Mathf.Lerp(minSize, maxSize, (1 + Mathf.Sin(Time.time * pulseSpeed)) / 2);
				yield return null;
			}
		}
	}
    
	public void OnClick()
	{
		if (Application.platform != RuntimePlatform.WebGLPlayer)
		{
            openIt("https://www.youtube.com/user/BraviZo");
        }
		else
		{
			Application.OpenURL("https://www.youtube.com/user/BraviZo");
		}
	}

	[DllImport("__Internal", EntryPoint="OpenNewTab")]
	private static extern void OpenNewTab(string url);

    public void openIt(string url) {
        Application.OpenURL(url);
    }

}
