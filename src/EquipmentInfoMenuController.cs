/*
 * Shows one piece of equipment and lets the player buy it with coins, activate an owned copy, or
 * move to the coin purchase menu. Assigning the Equipment property drives the whole screen: it
 * hides every button and visual, then shows the ones that match ownership, enabled state, server
 * time and the coin balance. OnEnable runs that setter again, so the view follows account changes
 * made while the window was hidden. For items lasting days, the setter starts UpdateRoutine, which
 * counts down the remaining time and reassigns Equipment when it runs out. GoingOnline decides
 * where Back and a finished purchase lead.
 */
using System;
using System.Collections;
using GameAnalyticsSDK;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ElriNex;

public class EquipmentInfoMenuController : MenuController
{
    public TextMeshProUGUI heading;
    public TextMeshProUGUI description;

    public Button buyButton;
    public Button activateButton;
    public Button coinsButton;

    public GameObject activeVisu;
    public GameObject disabledVisu;
    public Image equipmentVisu;
    public GameObject coinVisu;

    public TextMeshProUGUI amountText;

    public TextMeshProUGUI buyButtonText;
    public TextMeshProUGUI coinsText;
    public TextMeshProUGUI ownedText;

    JavelinEquipment _equipment;
    /// <summary>
    /// Expiry of an owned item that lasts days, read from the account when the setter starts the
    /// countdown; UpdateRoutine clears it once the time has passed.
    /// </summary>
    private DateTime? validTo;

    /// <summary>
    /// When true, Back returns to the start menu and a purchase without super-skill effects goes
    /// online instead of returning to the equipment list; the flag is also passed on to the buy
    /// menu.
    /// </summary>
    public bool GoingOnline
    {
        get;
        set;
    }

    /// <summary>
    /// Source returned when the offer audio plays as special music; DeactivateWindow stops it on
    /// close.
    /// </summary>
    private AudioSource offerMusicAudio;
    public override void DeactivateWindow()
    {
        if (offerMusicAudio != null)
        {
            Dir.music.StopSpecialMusic(offerMusicAudio);
        }
        base.DeactivateWindow();
    }

    /// <summary>
    /// Enables the shown item on the account, plays its equip sound and returns to the equipment
    /// list. The setter only makes the activate button pressable when the item is owned up to its
    /// maximum and not already enabled.
    /// </summary>
    public void Activate()
    {
        Dir.acco.EnableNonConsumable(Equipment);
        Dir.gm.PlayEquipSound(Equipment);
        Dir.mm.ShowEquipmentMenu();
    }

    public void Back()
    {
        if (GoingOnline)
        {
            Dir.mm.ShowStartMenu();
        }
        else
        {
            Dir.mm.ShowEquipmentMenu();
        }
    }

    public void Buy()
    {
        // The setter only shows the buy button when coins suffice, but this guard still refuses
        // the purchase, with a log entry, if the balance is short at the moment of the click.
        if (Dir.acco.SafeCoins < Equipment.costCoins)
        {
            SLog.e("EquipmentInfoMenuController::Buy - player " + Dir.acco + " doesn't have enough coins for " + Equipment);
            return;
        }
        // The new balance is SafeCoins minus the cost: 1,200 coins and a cost of 500 leave 700.
        Dir.acco.Coins = Dir.acco.SafeCoins - Equipment.costCoins;
        Dir.acco.AddOwnedEquipment(Equipment);
        // Consumables are only added to the owned equipment; every other type is also enabled
        // right away.
        if (Equipment.equipmentType != EquipmentType.Consumable)
        {
            Dir.acco.EnableNonConsumable(Equipment);
        }
        Dir.gm.PlayEquipSound(Equipment);
        // Reports the account only after coins, ownership and enabled state have all been changed.
        Dir.am.OnAccountUpdated(Dir.acco);
        GameAnalytics.NewDesignEvent("Buy:Equipment:" + Equipment);
        // Equipment that raises or adds super skill always opens its info menu, whatever
        // GoingOnline says; other items follow GoingOnline.
        if (Equipment.superSkillGrowthIncrease > 0 || Equipment.immediateSuperSkillAdd > 0)
        {
            Dir.mm.ShowSuperSkillInfoMenu(Equipment);
        }
        else
        {
            if (GoingOnline)
            {
                Dir.gm.GoOnline();
            }
            else
            {
                Dir.mm.ShowEquipmentMenu();
            }
        }
    }

    public void Coins()
    {
        Dir.mm.ShowBuyMenu(Equipment, GoingOnline);
    }

    void Update()
    {
        // Escape is ignored while the window is closing, so Back cannot start a second transition.
        if (currentOperation == WindowController.WindowOperation.deactivating)
        {
            return;
        }
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Back();
        }
    }

    public JavelinEquipment Equipment
    {
        get { return _equipment; }
        set
        {
            // Every optional element is hidden first, so reassigning the same item starts from a
            // clean screen. A null value returns after this step, which leaves all buttons hidden
            // and keeps the previous equipment.
            buyButton.gameObject.SetActive(false);
            activateButton.gameObject.SetActive(false);
            coinsButton.gameObject.SetActive(false);
            activeVisu.SetActive(false);
            disabledVisu.SetActive(false);
            coinVisu.SetActive(false);

            coinsText.gameObject.SetActive(false);
            ownedText.gameObject.SetActive(false);

            if (value == null)
            {
                SLog.e("EquipmentInfoMenuController::Equipment_set - tried to set value to null. No-op.");
                return;
            }

            _equipment = value;

            heading.text = value.EquipmentName;
            description.text = value.EquipmentDescription;

            equipmentVisu.sprite = value.menuSprite;

            // Offer audio plays as special music only when the item flags it and has at least one
            // clip. Otherwise the game manager plays the offer sound. Each assignment, including
            // the reruns from OnEnable and UpdateRoutine, plays it again.
            if (value.offerAudioIsMusic && !value.offerAudio.IsNullOrEmpty())
            {
                offerMusicAudio = Dir.music.PlaySpecialMusic(value.offerAudio.RandomSelect());
            }
            else
            {
                Dir.gm.PlayOfferSound(value);
            }

            // The amount is the count of owned entries under the item's id, or zero when it is not
            // owned.
            var isOwned = Dir.acco.OwnedEquipment.ContainsKey(value.equipmentId);
            var amount = isOwned ? Dir.acco.OwnedEquipment[value.equipmentId].Count : 0;
            // The counter appears only for items that allow more than one active at a time: 2
            // owned with a maximum of 3 shows "2/3".
            if (value.maxConcurrentActive > 1)
            {
                amountText.text = amount + "/" + value.maxConcurrentActive;
            }
            else
            {
                amountText.text = string.Empty;
            }

            // The item counts as fully owned once the amount reaches maxConcurrentActive, for
            // example 1 of 1. Below that, the purchase branch runs instead.
            if (amount >= value.maxConcurrentActive)
            {
                ownedText.gameObject.SetActive(true);
                // Only lastsDays starts the countdown in ownedText; other owned items show the
                // translated "Owned" label.
                if (value.lastsDays > 0)
                {
                    validTo = Dir.acco.EquipmentValidTo(value);
                    StartCoroutine(UpdateRoutine());
                }
                else
                {
                    ownedText.text = OurTools.Translate("Owned");
                }
                
                activateButton.gameObject.SetActive(true);
                // The activate button stays visible either way. It is locked and shows the active
                // visual while the item is enabled, and pressable with the disabled visual
                // otherwise.
                if (Dir.acco.EnabledEquipment.Contains(value.equipmentId))
                {
                    activateButton.interactable = false;
                    activeVisu.SetActive(true);
                }
                else
                {
                    activateButton.interactable = true;
                    disabledVisu.SetActive(true);
                }
            }
            else
            {
                coinVisu.SetActive(true);
                coinsText.gameObject.SetActive(true);
                coinsText.text = value.costCoins.ToString("N0");
                // Items limited by days or seconds cannot be bought until the server time is
                // known. The buy button then shows a connecting label and cannot be pressed.
                if ((value.lastsDays > 0 || value.lastsSeconds > 0) && !Dir.gm.ServerTime.HasValue)
                {
                    buyButton.gameObject.SetActive(true);
                    buyButtonText.text = OurTools.Translate("Status_Connecting");
                    buyButton.interactable = false;
                }
                else
                {
                    // With enough coins, the buy button reads "More" when some copies are owned
                    // and "Get It" when none are. With too few coins, only the coins button shows,
                    // and it leads to the buy menu.
                    if (Dir.acco.SafeCoins >= value.costCoins)
                    {
                        buyButton.gameObject.SetActive(true);

                        if (amount > 0)
                        {
                            buyButtonText.text = OurTools.Translate("Buttons_More");
                        }
                        else
                        {
                            buyButtonText.text = OurTools.Translate("Buttons_Get It");
                        }
                    }
                    else
                    {
                        coinsButton.gameObject.SetActive(true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reassigning the current item rebuilds buttons, labels and countdown from the latest account
    /// state; nothing happens before any item has been set.
    /// </summary>
    void OnEnable()
    {
        if (Equipment != null)
        {
            Equipment = Equipment;
        }
    }

    IEnumerator UpdateRoutine()
    {
        while (true)
        {
            // No remaining time can be computed without server time, so the routine checks again
            // every 5 seconds until it exists.
            while (!Dir.gm.ServerTime.HasValue)
            {
                yield return new WaitForSeconds(5f);
            }
            // Remaining time is validTo minus server time. At zero or below, the routine waits 0.1
            // s, clears validTo, reassigns Equipment to rebuild the screen as unowned and ends.
            var ts = validTo.Value - Dir.gm.ServerTime.Value;
            if (ts.TotalSeconds <= 0)
            {
                yield return new WaitForSeconds(0.1f);
                validTo = null;
                Equipment = Equipment;
                yield break;
            }

            var str = OurTools.FormatTimespanShort(ts);
            // The label is written only when the formatted text changes, although the routine
            // checks every 0.1 s.
            if (ownedText.text != str)
                ownedText.text = str;
            yield return new WaitForSeconds(0.1f);
        }
    }
}
