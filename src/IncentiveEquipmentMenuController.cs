/*
 * Offers one equipment item for coins or for watching a reward video, then delivers it and
 * continues the game flow. ActivateWindow subscribes to the ad manager's video events and starts a
 * poller that enables the video button once a video is available; DeactivateWindow removes the
 * subscriptions and stops any offer music. Both the coin purchase and a finished video go through
 * DeliverEquipment, which updates the account and either opens the super skill info or continues.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using GameAnalyticsSDK;
using ElriNex;

public class IncentiveEquipmentMenuController : MenuController
{
    public Image equipmentVisu;
    public TextMeshProUGUI description;

    public Button buyButton;
    public Button coinsButton;
    public Button videoButton;

    public TextMeshProUGUI coinsText;

    /// <summary>
    /// Set by WatchAd and reset by ActivateWindow.
    /// </summary>
    private bool videoStarted;
    private AudioSource offerMusicAudio;

    JavelinEquipment _equipment;

    public override void ActivateWindow()
    {
        // Each handler added here is removed in DeactivateWindow. Activating twice without
        // deactivating would subscribe twice, and a finished video would deliver twice.
        Dir.adm.VideoShownHandlers += OnVideoFinished;
        Dir.adm.VideoShowFailedHandlers += OnVideoFailed;
        // The button starts locked; the poller started after the base activation unlocks it when a
        // video is available.
        videoButton.interactable = false;
        videoStarted = false;
        base.ActivateWindow();
        StartCoroutine(UpdateVideoButtonStateRoutine());
    }

    public override void DeactivateWindow()
    {
        Dir.adm.VideoShownHandlers -= OnVideoFinished;
        Dir.adm.VideoShowFailedHandlers -= OnVideoFailed;
        if (offerMusicAudio != null)
        {
            Dir.music.StopSpecialMusic(offerMusicAudio);
        }
        base.DeactivateWindow();
    }

    /// <summary>
    /// A finished video delivers the item without taking any coins.
    /// </summary>
    private void OnVideoFinished()
    {
        GameAnalytics.NewDesignEvent("IncentiveEquipmentMenu:AdWatched:" + Equipment.equipmentId);
        DeliverEquipment();
    }

    /// <summary>
    /// After a failure the item is not delivered, and the video button stays locked because
    /// videoStarted remains true until the window activates again.
    /// </summary>
    private void OnVideoFailed()
    {
        SLog.e("IncentiveEquipmentMenuController::OnVideoFailed - showing video failed, no free delivery.");
    }

    public void Continue()
    {
        Dir.gc.ContinueGameFlow(this);
    }

    public JavelinEquipment Equipment
    {
        get { return _equipment; }
        set
        {
            // Both buttons are hidden first, and exactly one is shown again depending on the
            // balance. A null value returns after this step and keeps the previous item.
            buyButton.gameObject.SetActive(false);
            coinsButton.gameObject.SetActive(false);

            if (value == null)
            {
                SLog.e("IncentiveEquipmentMenuController::Equipment_set - tried to set value to null. No-op.");
                return;
            }
            
            _equipment = value;

            description.text = value.EquipmentDescription;

            equipmentVisu.sprite = value.menuSprite;

            // Plain ToString, so the cost has no thousands separator here.
            coinsText.text = value.costCoins.ToString();

            if (Dir.acco.SafeCoins >= value.costCoins)
                buyButton.gameObject.SetActive(true);
            else
                coinsButton.gameObject.SetActive(true);

            if (value.offerAudioIsMusic && !value.offerAudio.IsNullOrEmpty())
            {
                offerMusicAudio = Dir.music.PlaySpecialMusic(value.offerAudio.RandomSelect());
            }
            else
            {
                Dir.gm.PlayOfferSound(value);
            }
        }
    }

    public void Buy()
    {
        // Refuses the purchase with a log entry if the balance is short at the moment of the
        // click; otherwise the cost is taken before delivery.
        if (Dir.acco.SafeCoins < Equipment.costCoins)
        {
            SLog.e("IncentiveEquipmentMenuController::Buy - player " + Dir.acco + " doesn't have enough coins for " + Equipment);
            return;
        }
        GameAnalytics.NewDesignEvent("IncentiveEquipmentMenu:Buy:" + Equipment.equipmentId);
        Dir.acco.Coins = Dir.acco.SafeCoins - Equipment.costCoins;
        DeliverEquipment();
    }

    /// <summary>
    /// Consumables are only added as owned; any other type is also enabled. Items that raise or add
    /// super skill open its info menu; all others continue the game flow.
    /// </summary>
    private void DeliverEquipment()
    {
        Dir.acco.AddOwnedEquipment(Equipment);
        if (Equipment.equipmentType != EquipmentType.Consumable)
        {
            Dir.acco.EnableNonConsumable(Equipment);
        }
        Dir.am.OnAccountUpdated(Dir.acco);
        Dir.gm.PlayEquipSound(Equipment);
        if (Equipment.superSkillGrowthIncrease > 0 || Equipment.immediateSuperSkillAdd > 0)
        {
            Dir.mm.ShowSuperSkillInfoMenu(Equipment);
        }
        else
        {
            Continue();
        }
    }

    public void WatchAd()
    {
        GameAnalytics.NewDesignEvent("IncentiveEquipmentMenu:WatchAd:" + Equipment.equipmentId);
        Dir.adm.ShowRewardVideo();
        // Once a video has started, the poller does not re-enable the button until the window opens again.
        videoStarted = true;
        videoButton.interactable = false;
    }

    public void Coins()
    {
        // Passes false, so this path is never treated as going online.
        Dir.mm.ShowBuyMenu(Equipment, false);
    }

    void Update()
    {
        if (currentOperation == ElriNex.WindowController.WindowOperation.deactivating)
        {
            return;
        }
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Continue();
        }
    }

    IEnumerator UpdateVideoButtonStateRoutine()
    {
        while (true)
        {
            // The poller only sets the button while it is locked and no video has started. Once
            // unlocked, the button stays pressable here even if availability drops. It checks
            // every 1.5 s.
            if (!videoButton.interactable && !videoStarted)
            {
                videoButton.interactable = Dir.adm.RewardVideoAvailable;
            }
            yield return new WaitForSeconds(1.5f);
        }
    }
}
