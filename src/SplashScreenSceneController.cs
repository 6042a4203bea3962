using UnityEngine;


public class SplashScreenSceneController : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
		// Pauses time-scaled updates. Update still runs, so clicks are still read.
		Time.timeScale = 0;
	}
	
	// Update is called once per frame
	void Update () {
	    if (Input.GetMouseButtonDown(0))
	    {
            // Saves at twice the screen resolution, and each click overwrites the same file.
            Application.CaptureScreenshot(Application.persistentDataPath + "/screenshot.png", 2);
	    }
	}
}
