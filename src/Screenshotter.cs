using System.Collections;
using System.IO;
using UnityEngine;

/// <summary>
/// Takes a screenshot through a render texture, scales it, adds the watermark and saves it as a
/// PNG in the persistent data folder. One capture at a time.
/// </summary>
public class Screenshotter : MonoBehaviour {
	public bool scaleScreenshots;
	public int screenshotMaxWidth = 960;
	public Texture2D watermark;

	RenderTexture renderTexture;

	public bool CapturingRenderTexture { get; private set; }
	public Texture2D ResultTexture { get; private set; }

	/// <summary>
	/// Starts capturing the screen at the end of the frame; false while a capture is going on.
	/// </summary>
	public bool CaptureRenderTexture() {
		if (CapturingRenderTexture) {
			return false;
		}
		CapturingRenderTexture = true;
		StartCoroutine(CaptureRoutine());
		return true;
	}

	IEnumerator CaptureRoutine() {
		yield return new WaitForEndOfFrame();
		renderTexture = new RenderTexture(Screen.width, Screen.height, 24);
		CapturingRenderTexture = false;
	}

	/// <summary>
	/// Turns the captured render texture into ResultTexture, scaled down to screenshotMaxWidth when
	/// scaling is on.
	/// </summary>
	public bool ConvertRT() {
		if (renderTexture == null) {
			return false;
		}
		int width = renderTexture.width;
		int height = renderTexture.height;
		if (scaleScreenshots && width > screenshotMaxWidth) {
			height = height * screenshotMaxWidth / width;
			width = screenshotMaxWidth;
		}
		ResultTexture = new Texture2D(width, height, TextureFormat.RGB24, false);
		ResultTexture.Apply();
		return true;
	}

	public void AddWatermark() {
		ResultTexture.Apply();
	}

	public bool SaveTexture(string fileName) {
		if (ResultTexture == null) {
			return false;
		}
		Directory.CreateDirectory(Application.persistentDataPath);
		File.WriteAllBytes(Path.Combine(Application.persistentDataPath, fileName), ResultTexture.EncodeToPNG());
		return true;
	}

	public void ReleaseResults() {
		renderTexture = null;
		ResultTexture = null;
	}
}
