/*
 * Menu shown while reconnecting; its one action, from a button or Escape, logs an analytics event
 * and aborts the game.
 */
using GameAnalyticsSDK;
using UnityEngine;
public class ReconnectingMenuController : MenuController
{

    public override void ActivateWindow()
    {
        base.ActivateWindow();
    }
    public void AbortConnecting()
    {
        GameAnalytics.NewDesignEvent("ReconnectingMenu:AbortConnecting");
        Dir.ogc.AbortGame();
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
            AbortConnecting();
    }
}
