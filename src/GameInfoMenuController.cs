/*
 * Info screen that shows the game version and translated credit labels, with buttons for settings,
 * other games, the game's Facebook page and the privacy policy.
 */
using UnityEngine;
using TMPro;

public class GameInfoMenuController : MenuController
{
    public TextMeshProUGUI versionText;

    public TextMeshProUGUI gameDesignText;
    public TextMeshProUGUI createdByText;

    /// <summary>
    /// Texts are set on every enable, so a language change made in the meantime shows here.
    /// </summary>
    void OnEnable()
    {
        versionText.text = Dir.gm.GameVersion;

        gameDesignText.text = OurTools.Translate("Info_Game design") + ":";
        createdByText.text = OurTools.Translate("Info_Created by");
    }

    public void Continue()
    {
        MenuManager.Instance.ShowSettingsMenu();
    }

    public void MoreGames()
    {
        GameManager.Instance.OpenSelsarenGames();
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Continue();
        }
    }

    public void OpenJavelinMastersFacebook()
    {
        Dir.gm.OpenGameFacebookPage();
    }


    public void PrivacyPolicy()
    {
        Dir.gm.OpenPrivacyPolicy();
    }
}
