/*
 * Mirrors a legacy UI Text into a TextMeshProUGUI every frame, copying both the enabled state and
 * the text. Each reference falls back to a component on the same GameObject. If either is still
 * missing, the component logs its hierarchy path and disables itself, so the error is logged once.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using ElriNex;

public class SyncTMProText : MonoBehaviour
{
    public Text sourceText;
    public TextMeshProUGUI targetText;

    private Text SourceText { get { if (sourceText == null) sourceText = GetComponent<Text>(); return sourceText; } }
    private TextMeshProUGUI TargetText { get { if (targetText == null) targetText = GetComponent<TextMeshProUGUI>(); return targetText; } }


    void Update()
    {
        if (TargetText == null)
        {
            SLog.e("SyncTMProText::Update - TargetText is null at " + transform.GetPath() + ".");
            enabled = false;
            return;
        }
        if (SourceText == null)
        {
            SLog.e("SyncTMProText::Update - SourceText is null at " + transform.GetPath() + ".");
            enabled = false;
            return;
        }
        
        if (TargetText.enabled != SourceText.enabled)
        {
            TargetText.enabled = SourceText.enabled;
        }

        TargetText.text = SourceText.text;
    }
}
