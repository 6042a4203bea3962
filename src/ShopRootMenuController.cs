/*
 * Runs the shop hub window. Each button logs a GameAnalytics design event and opens the throwers
 * or equipment screen, and Cancel or Escape returns to the start menu.
 */
using UnityEngine;
using GameAnalyticsSDK;


public class ShopRootMenuController : MenuController {

  public void Throwers() {
    GameAnalytics.NewDesignEvent("ShopRoot:Throwers");

    Dir.mm.ShowThrowersMenu();
  }

  public void Equipment() {
    GameAnalytics.NewDesignEvent("ShopRoot:Equipment");

    Dir.mm.ShowEquipmentMenu();
  }

  public void Cancel() {
    GameAnalytics.NewDesignEvent("ShopRoot:Cancel");

    Continue();
  }

  void Continue() {
    Dir.mm.ShowStartMenu();
  }

  void Update() {
    // Escape is ignored while the window is deactivating.
    if (currentOperation == ElriNex.WindowController.WindowOperation.deactivating) {
      return;
    }
    if (Input.GetKeyDown(KeyCode.Escape)) {
      Cancel();
    }
  }
}
