/*
 * Captures the current screen with a Screenshotter, saves it as a PNG and hands that file to an
 * Android share helper through JNI. ShareVisible picks the filename and starts
 * ShareVisibleRoutine. The routine optionally waits, creates the Screenshotter from its prefab on
 * first use, then captures, waits for the capture, converts, watermarks and saves, calls
 * ShareScreenshot and finally releases the screenshotter's results. A failed step logs an error
 * and ends the routine. ShareScreenshot and LaunchFacebook both build the same Java helper from
 * the current Unity activity.
 */
using UnityEngine;
using ElriNex;
using System.Collections;
using System.IO;

public class Share : Singleton<Share>
{
    public Screenshotter screenshotterPrefab;
    /// <summary>
    /// Stays null until the first share, then the same instance is reused for later shares.
    /// </summary>
    Screenshotter Shot;

    public string shareFilename = "JavelinMasters3.png";

    /// <summary>
    /// A value of zero or less leaves the screenshotter's own scaling settings as they are.
    /// </summary>
    public int shareScreenshotMaxWidth = 960;


    public void ShareVisible(string title, string subject, string bodytext, float delay = 0, string pngfilename = null)
    {
        // The parameter wins when it is set, and shareFilename is the fallback; if both are empty
        // nothing is captured.
        if (string.IsNullOrEmpty(pngfilename)) pngfilename = shareFilename;
        if (string.IsNullOrEmpty(pngfilename))
        {
			SLog.e("Share::ShareVisible - pngfilename parameter and shareFilename property both null or empty.");
            return;
        }

        StartCoroutine(ShareVisibleRoutine(title, subject, bodytext, shareScreenshotMaxWidth, delay, pngfilename));
    }


    IEnumerator ShareVisibleRoutine(string title, string subject, string bodytext, int maxWidth, float delay, string pngfilename)
    {
        // With a delay of zero or less, capture starts in the same frame as the call.
        if (delay > 0) yield return new WaitForSeconds(delay);

        if (Shot == null)
            Shot = Instantiate(screenshotterPrefab);

        if (maxWidth > 0)
        {
            Shot.scaleScreenshots = true;
            Shot.screenshotMaxWidth = maxWidth;
        }

        // Capture runs across frames, so the routine asks for it and then polls
        // CapturingRenderTexture once per frame until it clears.
        if (!Shot.CaptureRenderTexture())
        {
			SLog.e("Share::ShareVisibleRoutine - our CaptureRenderTexture request was rejected by our screenshotter.");
            yield break;
        }

        while (Shot.CapturingRenderTexture)
        {
            yield return true;
        }

        if (!Shot.ConvertRT())
        {
			SLog.e("Share::ShareVisibleRoutine - ConvertRT request was rejected by our screenshotter.");
            yield break;
        }

        if (Shot.ResultTexture == null)
		{
			SLog.e("Share::ShareVisibleRoutine - screenshotter produced null ResultTexture!");
            yield break;
        }

        if (Shot.watermark != null)
        {
            // Waits one frame before the watermark is drawn, and only when a watermark is
            // assigned.
            yield return true;
            Shot.AddWatermark();
        }


        // ShareScreenshot later looks for this short name under Application.persistentDataPath.
        if (!Shot.SaveTexture(pngfilename))
		{
			SLog.e("Share::ShareVisibleRoutine - screenshotter could not save texture! Filename: "+pngfilename);
            yield break;
        }


        ShareScreenshot(pngfilename, title, subject, bodytext);


        // Reached only when every earlier step succeeded.
        Shot.ReleaseResults();
    }


    public bool ShareScreenshot(string shortFilename, string title, string subject, string bodytext)
    {
        // For example, "JavelinMasters3.png" becomes persistentDataPath + "/JavelinMasters3.png".
        string fullpath = Application.persistentDataPath + "/" + shortFilename;

        if (!File.Exists(fullpath))
        {
			SLog.e("Share::ShareScreenshot - file '" + fullpath + "' does not exist! Can't share.");
            return false;
        }

        // The current activity is passed to the Java helper's constructor, and the using blocks
        // dispose the class and helper proxies afterwards.
        using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");

            using (AndroidJavaObject obj = new AndroidJavaObject("com.selsaren.share.Share", jo))
            {
                obj.Call("LaunchShare", title, subject, fullpath, bodytext);
            }
        }

        // True means the share was launched, not that the user completed it.
        return true;
    }



    public void LaunchFacebook(string pageName, string pageId)
    {
        using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");

            using (AndroidJavaObject obj = new AndroidJavaObject("com.selsaren.share.Share", jo))
            {
                obj.Call("LaunchFacebook", pageName, pageId);
            }
        }
    }

}
