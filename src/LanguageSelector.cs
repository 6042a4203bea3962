/*
 * One language button: it stores the codes and name given by the menu, shows the matching flag and
 * forwards a press to the language menu.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LanguageSelector : MonoBehaviour
{
    public string languageCode;
    public string countryFlagCode;
    public Image flag;
    public TextMeshProUGUI languageName;

    void Start()
    {
        // The flag is looked up only here, so a later SetLanguage call updates the name and codes
        // but not the flag.
        flag.sprite = Dir.gm.GetCountryFlagSprite(countryFlagCode);
    }

    public void ButtonPressed()
    {
        var menu = Dir.mm.languageMenu;
        // The cast throws if the menu registered as the language menu is of another type.
        var languageMenu = (LanguageMenuController)menu;
        languageMenu.SetLanguage(languageCode);
    }

    public void SetLanguage(string languageCode, string countryFlagCode, string languageName)
    {
        this.languageCode = languageCode;
        this.countryFlagCode = countryFlagCode;
        this.languageName.text = languageName;
    }
}
