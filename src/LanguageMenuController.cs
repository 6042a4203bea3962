/*
 * Builds the language picker on every activation: four rows of three selectors, each given a
 * language code, a flag code and a display name, with the last slot hidden. Choosing a language
 * changes it and returns to settings. The French, Spanish, Russian and Portuguese names come from
 * serialized fields; the others are fixed strings.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using GameAnalyticsSDK;

public class LanguageMenuController : MenuController
{
    public LanguageRowController languageRowPrefab;

    public string langFrench;
    public string langSpanish;
    public string langRussian;
    public string langPortuguese;

    public VerticalLayoutGroup rowsContainer;
    List<GameObject> rows = new List<GameObject>();

    /// <summary>
    /// Makes a row from the prefab, places it in the container, switches it on and records it so
    /// the next activation can destroy it.
    /// </summary>
    private LanguageRowController AddRow()
    {
        var row = Instantiate(languageRowPrefab);
        row.transform.SetParent(rowsContainer.transform);
        row.gameObject.SetActive(true);
        rows.Add(row.gameObject);
        return row;
    }

    public override void ActivateWindow()
    {
        // Old rows are destroyed before rebuilding, so repeated openings do not duplicate the
        // grid.
        for (int i = 0; i < rows.Count; i++)
            Destroy(rows[i]);
        rows.Clear();
        var row = AddRow();
        row.languageSelectors[0].SetLanguage("en", "gb", "English");
        row.languageSelectors[1].SetLanguage("fi", "fi", "Suomi");
        row.languageSelectors[2].SetLanguage("fr", "fr", langFrench);

        row = AddRow();
        row.languageSelectors[0].SetLanguage("de", "de", "Deutsch");
        row.languageSelectors[1].SetLanguage("it", "it", "Italiano");
        row.languageSelectors[2].SetLanguage("no", "no", "Norsk");

        row = AddRow();
        row.languageSelectors[0].SetLanguage("pl", "pl", "Polski");
        row.languageSelectors[1].SetLanguage("pt", "pt", langPortuguese);
        row.languageSelectors[2].SetLanguage("ru", "ru", langRussian);

        row = AddRow();
        row.languageSelectors[0].SetLanguage("es", "es", langSpanish);
        // The flag code differs from the language code here; flag lookup uses the second argument.
        row.languageSelectors[1].SetLanguage("sv", "se", "Svenska");
        // The fourth row has only two languages, so its third slot is hidden.
        row.languageSelectors[2].gameObject.SetActive(false);

        base.ActivateWindow();
    }

    public void SetLanguage(string languageCode)
    {
        GameAnalytics.NewDesignEvent("LanguageMenu:SetLanguage::" + languageCode);
        Dir.gm.ChangeLanguage(languageCode);
        Dir.mm.ShowSettingsMenu();
    }

    void Update()
    {
        // Space, Return and Escape all leave the menu without changing the language.
        if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return))
        {
            Continue();
        }

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Continue();
        }
    }

    public void Continue()
    {
        // Continue deactivates the window itself before showing settings, while SetLanguage only
        // shows settings.
        DeactivateWindow();
        GameAnalytics.NewDesignEvent("LanguageMenu:Continue");
        Dir.mm.ShowSettingsMenu();
    }
}
