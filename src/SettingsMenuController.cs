/*
 * Drives the settings window. On activation it shows a flag sprite for the current language and
 * matches the music buttons and a hidden volume slider to Dir.music.MusicVolume. The sound toggle
 * flips AudioListener.volume between 0 and 1. Each enable/disable pair keeps opposite visibility,
 * so exactly one button of a pair shows. Every button handler logs a GameAnalytics design event
 * before running its screen or app action, and Escape goes through ExitGame.
 */
using UnityEngine;
using UnityEngine.UI;
using GameAnalyticsSDK;


public class SettingsMenuController : MenuController {

  public Button enableSoundsButton;
  public Button disableSoundsButton;
  public Image languageFlag;
  public Button disableMusicButton;
  public Button enableMusicButton;
  public Slider musicVolumeSlider;

  public override void ActivateWindow() {
    string languageCode = Dir.lm.language;
    // Language codes whose flag uses a different country code are remapped, so "en" shows the "gb"
    // flag. Any other code is passed through unchanged.
    switch (languageCode) {
      case "en":
        languageCode = "gb";
        break;
      case "sv":
        languageCode = "se";
        break;
    }
    languageFlag.sprite = Dir.gm.GetCountryFlagSprite(languageCode);
    base.ActivateWindow();
    musicVolumeSlider.normalizedValue = Dir.music.MusicVolume;
    musicVolumeSlider.onValueChanged.AddListener(OnVolumeSliderValueChanged);
    // The slider starts hidden each time the window opens, and EnableMusicAdjustment reveals it.
    musicVolumeSlider.gameObject.SetActive(false);
    // A positive volume means music is on, so the disable button shows; at exactly 0 the enable
    // button shows instead.
    bool mustDisableMusicButton = Dir.music.MusicVolume > 0;
    disableMusicButton.gameObject.SetActive(mustDisableMusicButton);
    enableMusicButton.gameObject.SetActive(!mustDisableMusicButton);
  }

  public void OnVolumeSliderValueChanged(float newValue) {
    // This reads normalizedValue rather than the argument, so the stored volume stays in 0..1
    // whatever the slider's min and max are.
    Dir.music.MusicVolume = musicVolumeSlider.normalizedValue;
    bool mustDisableMusicButton = Dir.music.MusicVolume > 0;
    // SetActive is only called when the current visibility differs from the wanted state.
    if (disableMusicButton.gameObject.activeInHierarchy != mustDisableMusicButton) {
      disableMusicButton.gameObject.SetActive(mustDisableMusicButton);
    }
    // The enable button must show the opposite state, so it is changed when its visibility equals
    // mustDisableMusicButton.
    if (enableMusicButton.gameObject.activeInHierarchy == mustDisableMusicButton) {
      enableMusicButton.gameObject.SetActive(!mustDisableMusicButton);
    }
  }

  public void EnableMusicAdjustment() {
    musicVolumeSlider.gameObject.SetActive(true);
  }

  /// <summary>
  /// This runs on each enable, so the sound buttons reflect AudioListener.volume even if it changed
  /// elsewhere.
  /// </summary>
  public void OnEnable() {
    SetMenu();
  }

  void SetMenu() {
    disableSoundsButton.gameObject.SetActive (AudioListener.volume != 0);
    enableSoundsButton.gameObject.SetActive (AudioListener.volume == 0);
  }

  void Update() {
    if (Input.GetKeyDown(KeyCode.Escape)) {
      ExitGame();
    }
  }

  public void LanguageMenu() {
    GameAnalytics.NewDesignEvent("SettingsMenu:LanguageMenu");

    Dir.mm.ShowLanguageMenu();
  }

  public void ControlsMenu() {
    GameAnalytics.NewDesignEvent("SettingsMenu:AdjustControls");

    Dir.mm.ShowAdjustControlsMenu();
  }

  public void MoreGames() {
    GameAnalytics.NewDesignEvent("SettingsMenu:MoreGames");
    
    Dir.gm.OpenSelsarenGames();
  }

  public void ToggleSounds() {
    GameAnalytics.NewDesignEvent("SettingsMenu:ToggleSounds");
    
    // Any nonzero volume, such as 0.5, becomes 0, and 0 becomes 1. SetMenu then swaps which sound
    // button is shown.
    AudioListener.volume = AudioListener.volume == 0 ? 1 : 0;
    SetMenu();
  }

  public void GameInfo() {
    GameAnalytics.NewDesignEvent("SettingsMenu:GameInfo");
    
    Dir.mm.ShowGameInfoMenu();
  }

  public void ExitGame() {
    GameAnalytics.NewDesignEvent("SettingsMenu:ExitGame");

    Dir.gm.QuitApplication();
  }

  public void Continue() {
    GameAnalytics.NewDesignEvent("SettingsMenu:Continue");

    Dir.mm.ShowStartMenu();
  }
  
  public void PlayerProfile() {
    GameAnalytics.NewDesignEvent("SettingsMenu:PlayerProfile");

    Dir.mm.ShowProfileMenu();
  }

  public void LikeUsOnFacebook() {
    GameAnalytics.NewDesignEvent("SettingsMenu:LikeUsOnFacebook");

    Dir.gm.OpenGameFacebookPage();
  }    
  
}
