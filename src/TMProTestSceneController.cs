/*
 * Cycles the main camera through three modes with ToggleEffect: None, Bloom, Vignetting, then back
 * to None. Bloom fades FastBloom intensity up to 0.5 over 1 s, holds until 3 s after the start,
 * fades out over 1 s and disables. Vignetting also slows time to 0.8 and drops audio pitch to 0.6.
 * It fades the vignette up to 5 the same way and eases time back to 1 during the fade-out. Effect
 * components are looked up lazily on Camera.main.
 */
using System.Collections;
using UnityEngine;


public class TMProTestSceneController : MonoBehaviour
{
    public enum EffectMode
    {
        None,
        Bloom,
        Vignetting
    }

    /// <summary>
    /// Starts at None, the enum default, so the first toggle starts bloom.
    /// </summary>
    public EffectMode CurrentMode { get; private set; }


    FastBloom _bloomEffect;
    FastBloom BloomEffect
    {
        get
        {
            // The lookup is cached only once found; until then every access searches again and
            // returns null if the main camera or the component is missing.
            if (_bloomEffect == null && Camera.main != null)
            {
                _bloomEffect = Camera.main.GetComponent<FastBloom>();
            }
            return _bloomEffect;
        }
    }

    Vignetting _vignettingEffect;
    Vignetting VignettingEffect
    {
        get
        {
            if (_vignettingEffect == null && Camera.main != null)
            {
                _vignettingEffect = Camera.main.GetComponent<Vignetting>();
            }
            return _vignettingEffect;
        }
    }

    public void ToggleEffect()
    {
        // deactivate current mode
        BloomEffect.enabled = false;
        VignettingEffect.enabled = false;

        switch (CurrentMode)
        {
            case EffectMode.None:
                StartCoroutine(ControlRageBloomIntensity());
                CurrentMode = EffectMode.Bloom;
                break;
            case EffectMode.Bloom:
                StartCoroutine(ControlZenIntensity());
                CurrentMode = EffectMode.Vignetting;
                break;
            // Moving from Vignetting to None starts nothing, leaving both effects off.
            case EffectMode.Vignetting:
                CurrentMode = EffectMode.None;
                break;
        }
    }

    #region Rage Mode
    IEnumerator ControlRageBloomIntensity()
    {
        BloomEffect.enabled = true;

        float fadeInTime = 1.0f;
        float fadeInStartTime = Time.time;

        float rageTime = 3.0f;

        float bloomMaxIntensity = 0.5f;

        // At 0.5 s, Lerp gives 0.5, and times 0.5 the intensity is 0.25; Min keeps it at or below
        // the maximum.
        while (Time.time - fadeInStartTime < fadeInTime)
        {
            BloomEffect.intensity =
                Mathf.Min(
                    Mathf.Lerp(0, 1,
                        (Time.time - fadeInStartTime)/fadeInTime)
                    *bloomMaxIntensity, bloomMaxIntensity);

            yield return true;
        }

        // The hold is timed from fadeInStartTime, so rage lasts 3 s including the fade-in, about 4
        // s with the fade-out.
        while (Time.time - fadeInStartTime < rageTime)
        {
            yield return new WaitForSeconds( 0.1f);
        }

        float fadeOutStartTime = Time.time;

        while (Time.time - fadeOutStartTime < fadeInTime)
        {
            BloomEffect.intensity =
                Mathf.Min(
                    Mathf.Lerp(1, 0,
                        (Time.time - fadeOutStartTime)/fadeInTime)
                    *bloomMaxIntensity, bloomMaxIntensity);
            yield return true;
        }

        BloomEffect.enabled = false;
    }
    #endregion

    #region Zen Mode
    IEnumerator ControlZenIntensity()
    {
        // Time.time and WaitForSeconds are scaled, so the timings below run in slowed game
        // seconds.
        float zenTimeScale = 0.8f;
        Time.timeScale = zenTimeScale;
        // Only audio sources present now are captured; these same ones are reset to pitch 1 at the
        // end.
        var audioSources = FindObjectsOfType< AudioSource>();
        foreach (var audioSource in audioSources)
        {
            audioSource.pitch = 0.6f;
        }

		VignettingEffect.intensity = 0;
        VignettingEffect.enabled = true;

        // wait a little for the zen effect to show
        yield return new WaitForSeconds(0.1f);

        float fadeInTime = 1.0f;
        float fadeInStartTime = Time.time;

        float zenTime = 3.0f;

        float zenMaxIntensity = 5.0f;

        while (Time.time - fadeInStartTime < fadeInTime)
        {
            // At 0.5 s, the intensity is 0.5 times 5, which gives 2.5.
            VignettingEffect.intensity =
                Mathf.Min(
                    Mathf.Lerp(0, 1,
                        (Time.time - fadeInStartTime)/fadeInTime)
                    *zenMaxIntensity, zenMaxIntensity);

            yield return true;
        }

        while (Time.time - fadeInStartTime < zenTime)
        {
            yield return new WaitForSeconds( 0.1f);
        }

        float fadeOutStartTime = Time.time;

        while (Time.time - fadeOutStartTime < fadeInTime)
        {
            VignettingEffect.intensity =
                Mathf.Min(
                    Mathf.Lerp(1, 0,
                        (Time.time - fadeOutStartTime)/fadeInTime)
                    *zenMaxIntensity, zenMaxIntensity);

            // Halfway through the fade-out, the time scale is 0.9, returning to normal speed
            // gradually.
            Time.timeScale = Mathf.Lerp(zenTimeScale, 1, (Time.time - fadeOutStartTime)/fadeInTime);

            yield return true;
        }

        // Snaps to exactly 1, because the last loop frame stops short of the full fade.
        Time.timeScale = 1;
        foreach (var audioSource in audioSources)
        {
            audioSource.pitch = 1f;
        }
        VignettingEffect.enabled = false;
    }
    #endregion
}
