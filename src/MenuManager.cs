/*
 * Creates each menu from its prefab on demand, keeps the live copy in a per-menu field, and closes
 * menus through a coroutine that waits for the close animation before destroying them. Every
 * public Show call goes through ShowMenu. ShowMenu returns early if that menu is already enabled.
 * Otherwise it instantiates the prefab, activates the window and disables the menus that were open
 * before. With the push option it hides them without destroying them and keeps them on a stack for
 * PopMenu. Listeners are notified through the delegate fields when menus are enabled, disabled or
 * finish a move. Touch input raises the target frame rate, and it drops again once a menu has
 * settled or shortly after the last release.
 */
using System.Collections;
using System.Collections.Generic;
using GameAnalyticsSDK;
using ElriNex;
using TMPro;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class MenuManager : Singleton<MenuManager> {

	/// <summary>
	/// Raised with Enabled from ShowMenu once a new instance is activating, with Disabled from
	/// DisableMenuRoutine when a live menu starts closing, and with Moved from OnMenuMoveComplete
	/// after each finished move.
	/// </summary>
	public delegate void EventCallback(EventType menuEvent, MenuController menu);
	public EventCallback EventCallbacks;
	public enum EventType {
		Enabled = 0,
		Disabled = 1,
		Moved = 2
	}

	/// <summary>
	/// EnableMenuCallbacks fires only for freshly instantiated menus, not for one restored by
	/// PopMenu; DisableMenuCallbacks fires only for menus that were still active when their close
	/// began.
	/// </summary>
	public delegate void MenuCallback(MenuController menu);
	public MenuCallback EnableMenuCallbacks;
	public MenuCallback DisableMenuCallbacks;

	// Start Menu
	public StartMenuController startMenuPrefab;
	/// <summary>
	/// Each menu is a pair: the prefab asset set in the inspector, and a hidden instance field that
	/// stays null until the first Show call and is overwritten on every new instantiation; once
	/// Destroy has run, Unity makes the field compare equal to null.
	/// </summary>
	[HideInInspector]
	public MenuController startMenu = null;

	// Player combine menu
	public PlayerCombineMenuController playerCombineMenuPrefab;
	[HideInInspector]
	public MenuController playerCombineMenu = null;

	// Profile menu
	public PlayerProfileMenuController profileMenuPrefab;
	[HideInInspector]
	public MenuController profileMenu = null;

	// Account issue menu
	public AccountIssueMenuController accountIssueMenuPrefab;
	[HideInInspector]
	public MenuController accountIssueMenu = null;

	// Settings menu
	public SettingsMenuController settingsMenuPrefab;
	[HideInInspector]
	public MenuController settingsMenu = null;

	// Language menu
	public LanguageMenuController languageMenuPrefab;
	[HideInInspector]
	public MenuController languageMenu = null;

	// Game Info menu
	public GameInfoMenuController gameInfoMenuPrefab;
	[HideInInspector]
	public MenuController gameInfoMenu = null;

	// Adjust Controls menu
	public AdjustControlsMenuController adjustControlsMenuPrefab;
	[HideInInspector]
	public MenuController adjustControlsMenu = null;

	// Nationality selection menu
	public NationalityMenuController nationalitySelectionMenuPrefab;
	[HideInInspector]
	public MenuController nationalitySelectionMenu = null;

	// Update game menu
	public UpdateGameMenuController updateGameMenuPrefab;
	[HideInInspector]
	public MenuController updateGameMenu = null;

	// Buy menu
	public BuyMenuController buyMenuPrefab;
	[HideInInspector]
	public MenuController buyMenu = null;


	// Purchased menu
	public PurchasedMenuController purchasedMenuPrefab;
	[HideInInspector]
	public MenuController purchasedMenu = null;

	// Throw result
	public ThrowResultMenuController throwResultMenuPrefab;
	[HideInInspector]
	public MenuController throwResultMenu = null;

	// Tops menu
	public TopsMenuController topsMenuPrefab;
	[HideInInspector]
	public MenuController topsMenu = null;

	// Ask rating menu
	public AskRatingMenuController askRatingMenuPrefab;
	[HideInInspector]
	public MenuController askRatingMenu = null;

	// Abort session menu
	public AbortSessionMenuController abortSessionMenuPrefab;
	[HideInInspector]
	public MenuController abortSessionMenu = null;

	// League standings menu
	public LeagueStandingsMenuController leagueStandingsMenuPrefab;
	[HideInInspector]
	public MenuController leagueStandingsMenu = null;

	// Achievements menu
	public AchievementsMenuController achievementsMenuPrefab;
	[HideInInspector]
	public MenuController achievementsMenu = null;

	// Shop Root menu
	public ShopRootMenuController shopRootMenuPrefab;
	[HideInInspector]
	public MenuController shopRootMenu = null;

	// Throwers menu
	public ThrowersMenuController throwersMenuPrefab;
	[HideInInspector]
	public MenuController throwersMenu = null;

	// Thrower menu
	public ThrowerMenuController throwerMenuPrefab;
	[HideInInspector]
	public MenuController throwerMenu = null;

	// Equipment menu
	public EquipmentMenuController equipmentMenuPrefab;
	[HideInInspector]
	public MenuController equipmentMenu = null;

	// Equipment info menu
	public EquipmentInfoMenuController equipmentInfoMenuPrefab;
	[HideInInspector]
	public MenuController equipmentInfoMenu = null;

	// Thrower upgrade menu
	public ThrowerUpgradeMenuController throwerUpgradeMenuPrefab;
	[HideInInspector]
	public MenuController throwerUpgradeMenu = null;

	// Thrower goodie menu
	public ThrowerGoodieMenuController throwerGoodieMenuPrefab;
	[HideInInspector]
	public MenuController throwerGoodieMenu = null;

	// Super skill info menu
	public SuperSkillInfoMenuController superSkillInfoMenuPrefab;
	[HideInInspector]
	public MenuController superSkillInfoMenu = null;


	// Incentive equipment menu
	public IncentiveEquipmentMenuController incentiveEquipmentMenuPrefab;
	[HideInInspector]
	public MenuController incentiveEquipmentMenu = null;

	// League changed menu
	public LeagueChangedMenuController leagueChangedMenuPrefab;
	[HideInInspector]
	public MenuController leagueChangedMenu = null;

	// Offer competition menu
	public OfferCompetitionMenuController offerCompetitionMenuPrefab;
	[HideInInspector]
	public MenuController offerCompetitionMenu = null;

	// Competition results menu
	public CompetitionResultMenuController competitionResultMenuPrefab;
	[HideInInspector]
	public MenuController competitionResultMenu = null;

	// Player info menu
	public PlayerInfoMenuController playerInfoMenuPrefab;
	[HideInInspector]
	public MenuController playerInfoMenu = null;

	// Connecting menu
	public OnlineAbortMenuController connectingMenuPrefab;
	[HideInInspector]
	public MenuController connectingMenu = null;

	// Reconnecting menu
	public ReconnectingMenuController reconnectingMenuPrefab;
	[HideInInspector]
	public MenuController reconnectingMenu = null;

	// Login rejected menu
	public LoginRejectedMenuController loginRejectedMenuPrefab;
	[HideInInspector]
	public MenuController loginRejectedMenu = null;

	// Online start menu
	public OnlineStartMenuController onlineStartMenuPrefab;
	[HideInInspector]
	public MenuController onlineStartMenu = null;

	// Enter online competition menu
	public EnterOnlineCompetitionMenuController enterOnlineCompetitionMenuPrefab;
	[HideInInspector]
	public MenuController enterOnlineCompetitionMenu = null;
	
	// Online game starts menu
	public OnlineGameStartsMenuController onlineGameStartsMenuPrefab;
	[HideInInspector]
	public MenuController onlineGameStartsMenu = null;

	// Start friend game menu
	public StartFriendGameMenuController startFriendGameMenuPrefab;
	[HideInInspector]
	public MenuController startFriendGameMenu = null;

	// Friend game waiting menu
	public FriendGameWaitingMenuController friendGameWaitingMenuPrefab;
	[HideInInspector]
	public MenuController friendGameWaitingMenu = null;

	// Join friend game menu
	public JoinFriendGameMenuController joinFriendGameMenuPrefab;
	[HideInInspector]
	public MenuController joinFriendGameMenu = null;

	// Online game abort menu
	public OnlineGameAbortMenuController onlineGameAbortMenuPrefab;
	[HideInInspector]
	public MenuController onlineGameAbortMenu = null;

	// Online Standings menu
	public OnlineStandingsMenuController onlineStandingsMenuPrefab;
	[HideInInspector]
	public MenuController onlineStandingsMenu = null;

	// Online Game Finished menu
	public OnlineGameFinishedMenuController onlineGameFinishedMenuPrefab;
	[HideInInspector]
	public MenuController onlineGameFinishedMenu = null;

	// Report Abuse menu
	public ReportAbuseMenuController reportAbuseMenuPrefab;
	[HideInInspector]
	public MenuController reportAbuseMenu = null;

	// Abuse notify menu
	public AbuseNotifyMenuController abuseNotifyMenuPrefab;
	[HideInInspector]
	public MenuController abuseNotifyMenu = null;

	/// <summary>
	/// Colors etc for npc upgrade level texts
	/// </summary>
	public VertexGradient whiteGradient;
	public VertexGradient greenGradient;
	public VertexGradient goldGradient;
	public VertexGradient whiteGoldGradient;
	public VertexGradient silverGradient;
	public VertexGradient redGradient;

	/// <summary>
	/// Backing field for the GestureReader property, filled lazily from this GameObject.
	/// </summary>
	private TouchScreenGestureReader _gestureReader;

	/// <summary>
	/// Press and move both go to GestureMoveHandler, so any touch lifts the frame rate, while
	/// release schedules the delayed drop back to the low rate.
	/// </summary>
	void Start() {
		GestureReader.AddPressHandler(GestureMoveHandler);
		GestureReader.RegisterMoveHandler(GestureMoveHandler);
		GestureReader.RegisterReleaseHandler(GestureReleaseHandler);
	}
		
	/// <summary>
	/// Time of the most recent release; each SetLowFPSAfterRelease coroutine compares it with its
	/// own copy so only the latest release can lower the rate. Example: releases at 10.0 s and 11.0
	/// s; the first coroutine wakes about 2.2 s later, sees 11.0 instead of 10.0 and does nothing;
	/// the second may lower the rate.
	/// </summary>
	private float lastReleaseTime;
	void GestureReleaseHandler(GestureInfo gi) {
		var releaseTime = Time.realtimeSinceStartup;
		lastReleaseTime = releaseTime;
		StartCoroutine(SetLowFPSAfterRelease(releaseTime));
	}
	/// <summary>
	/// Lowers the rate only if no newer release happened, the rate isn't already low, some menu is
	/// enabled and the gesture reader is still enabled; DisableMenus turns the reader off, so a
	/// release just before closing all menus cannot lower the rate afterwards.
	/// </summary>
	IEnumerator SetLowFPSAfterRelease(float ourLastReleaseTime) {
		yield return new WaitForSeconds(2.2f);
		if (lastReleaseTime == ourLastReleaseTime && Application.targetFrameRate != lowMenuFPS && IsAnyMenuActive && GestureReader.enabled) {
			Application.targetFrameRate = lowMenuFPS;
		}
	}

	/// <summary>
	/// Also the press handler; it writes targetFrameRate only when the value actually changes.
	/// </summary>
	void GestureMoveHandler(GestureInfo gi) {
		if (Application.targetFrameRate != highMenuFPS) {
			Application.targetFrameRate = highMenuFPS;
		}
	}

	#region Menu API
	/// <summary>
	/// Every Show method relies on ShowMenu returning early when that menu is already enabled, so
	/// calling it twice keeps the existing instance instead of stacking a second copy.
	/// </summary>
	public void ShowNationalitySelectionMenu() {
		ShowMenu(nationalitySelectionMenuPrefab, ref nationalitySelectionMenu);
	}

	public void ShowUpdateGameMenu() {
		ShowMenu(updateGameMenuPrefab, ref updateGameMenu);
	}

	/// <summary>
	/// The prefab field is typed BuyMenuController, so the clone is one too and the cast succeeds;
	/// the properties are set only after ShowMenu has called ActivateWindow, and if the menu was
	/// already open they overwrite values on the existing instance.
	/// </summary>
	public void ShowBuyMenu(JavelinEquipment wantedEquipment, bool goingOnline) {
		ShowMenu(buyMenuPrefab, ref buyMenu);
		var buyMenuC = buyMenu as BuyMenuController;
		buyMenuC.WantedEquipment = wantedEquipment;
		buyMenuC.GoingOnline = goingOnline;
	}

	/// <summary>
	/// Each overload sets a single property; on a fresh instance the rest keep prefab defaults, but
	/// on a menu that was already open any property set by an earlier overload stays as it was.
	/// </summary>
	public void ShowBuyMenu(Thrower wantedThrower) {
		ShowMenu(buyMenuPrefab, ref buyMenu);
		var buyMenuC = buyMenu as BuyMenuController;
		buyMenuC.WantedThrower = wantedThrower;
	}

	public void ShowBuyMenu(OurWebScore wantedCompetition) {
		ShowMenu(buyMenuPrefab, ref buyMenu);
		var buyMenuC = buyMenu as BuyMenuController;
		buyMenuC.WantedCompetition = wantedCompetition;
	}

	public void ShowBuyMenu(OnlineGameWebObject onlineFriendGame) {
		ShowMenu(buyMenuPrefab, ref buyMenu);
		var buyMenuC = buyMenu as BuyMenuController;
		buyMenuC.OnlineFriendGame = onlineFriendGame;
	}

	/// <summary>
	/// The two int overloads need distinct names because their signatures would otherwise collide;
	/// this one fills OnlineBuyInCoins, the next one CreateFriendGameCoins.
	/// </summary>
	public void ShowBuyMenuOG(int onlineBuyInCoins) {
		ShowMenu(buyMenuPrefab, ref buyMenu);
		var buyMenuC = buyMenu as BuyMenuController;
		buyMenuC.OnlineBuyInCoins = onlineBuyInCoins;
	}

	public void ShowBuyMenuFG(int friendGameBuyInCoins) {
		ShowMenu(buyMenuPrefab, ref buyMenu);
		var buyMenuC = buyMenu as BuyMenuController;
		buyMenuC.CreateFriendGameCoins = friendGameBuyInCoins;
	}


	public void ShowPurchasedMenu() {
		ShowMenu(purchasedMenuPrefab, ref purchasedMenu);
	}

	/// <summary>
	/// These overloads mirror the ShowBuyMenu ones and set the same named properties on the
	/// purchased menu instance.
	/// </summary>
	public void ShowPurchasedMenu(JavelinEquipment wantedEquipment, bool goingOnline) {
		ShowMenu(purchasedMenuPrefab, ref purchasedMenu);
		var purchasedMenuC = purchasedMenu as PurchasedMenuController;
		purchasedMenuC.WantedEquipment = wantedEquipment;
		purchasedMenuC.GoingOnline = goingOnline;
	}

	public void ShowPurchasedMenu(Thrower wantedThrower) {
		ShowMenu(purchasedMenuPrefab, ref purchasedMenu);
		var purchasedMenuC = purchasedMenu as PurchasedMenuController;
		purchasedMenuC.WantedThrower = wantedThrower;
	}

	public void ShowPurchasedMenu(OurWebScore wantedCompetition) {
		ShowMenu(purchasedMenuPrefab, ref purchasedMenu);
		var purchasedMenuC = purchasedMenu as PurchasedMenuController;
		purchasedMenuC.WantedCompetition = wantedCompetition;
	}

	public void ShowPurchasedMenu(OnlineGameWebObject onlineFriendGame) {
		ShowMenu(purchasedMenuPrefab, ref purchasedMenu);
		var purchasedMenuC = purchasedMenu as PurchasedMenuController;
		purchasedMenuC.OnlineFriendGame = onlineFriendGame;
	}

	public void ShowPurchasedMenuOG(int onlineBuyInCoins) {
		ShowMenu(purchasedMenuPrefab, ref purchasedMenu);
		var purchasedMenuC = purchasedMenu as PurchasedMenuController;
		purchasedMenuC.OnlineBuyInCoins = onlineBuyInCoins;
	}

	public void ShowPurchasedMenuFG(int friendGameCoins) {
		ShowMenu(purchasedMenuPrefab, ref purchasedMenu);
		var purchasedMenuC = purchasedMenu as PurchasedMenuController;
		purchasedMenuC.CreateFriendGameCoins = friendGameCoins;
	}

	public void ShowThrowResultMenu() {
		ShowMenu(throwResultMenuPrefab, ref throwResultMenu);
	}

	/// <summary>
	/// The combine menu is shown before the credential's method is checked, so for a method other
	/// than Facebook, Game Center or Google Play Games the menu stays open without either player
	/// set and only an error is logged.
	/// </summary>
	public void ShowPlayerCombineMenu(OurPlayerAccount localPlayer, Credential cred, OurPlayerAccount remotePlayer) {
		ShowMenu(playerCombineMenuPrefab, ref playerCombineMenu);
		var combCont = playerCombineMenu as PlayerCombineMenuController;
		if (cred.Method == AuthMethod.Facebook) {
			combCont.SetMenuFB(localPlayer, remotePlayer);
		} else if (cred.Method == AuthMethod.GameCenter) {
			combCont.SetMenuGC(localPlayer, remotePlayer);
		} else if (cred.Method == AuthMethod.GooglePlayGames) {
			combCont.SetMenuGPG(localPlayer, remotePlayer);
		} else {
			SLog.e("MenuManager::ShowPlayerCombineMenu - setting combine menu for auth method " + cred.Method + " not implemented!");
			return;
		}
	}

	public void ShowAskRatingMenu() {
		ShowMenu(askRatingMenuPrefab, ref askRatingMenu);
	}

	public void ShowStartMenu() {
		ShowMenu(startMenuPrefab, ref startMenu);
	}

	public void ShowGameInfoMenu() {
		ShowMenu(gameInfoMenuPrefab, ref gameInfoMenu);
	}

	public void ShowAdjustControlsMenu() {
		ShowMenu(adjustControlsMenuPrefab, ref adjustControlsMenu);
	}

	public void ShowProfileMenu() {
		ShowMenu(profileMenuPrefab, ref profileMenu);
	}

	/// <summary>
	/// Goes through the parameterless overload so the early return for an already open profile menu
	/// applies, then stores the competition on whichever instance is current.
	/// </summary>
	public void ShowProfileMenu(OurWebScore wantedCompetition) {
		ShowProfileMenu();
		var profileMenuC = profileMenu as PlayerProfileMenuController;
		profileMenuC.WantedCompetition = wantedCompetition;
	}

	public void ShowAccountIssueMenu() {
		ShowMenu(accountIssueMenuPrefab, ref accountIssueMenu);
	}

	public void ShowSettingsMenu() {
		ShowMenu(settingsMenuPrefab, ref settingsMenu);
	}

	public void ShowLanguageMenu() {
		ShowMenu(languageMenuPrefab, ref languageMenu);
	}

	public void ShowAbortSessionMenu() {
		ShowMenu(abortSessionMenuPrefab, ref abortSessionMenu);
	}

	/// <summary>
	/// Unlike the property-based menus, mode and thrower id are static and are set before ShowMenu,
	/// so they are already in place when the new instance is created and activated; if the upgrade
	/// menu is already open, the statics change but no new instance is made.
	/// </summary>
	public void ShowStrengthUpgradeMenu(string throwerId) {
		ThrowerUpgradeMenuController.CurrentMode = ThrowerUpgradeMenuController.Mode.Strength;
		ThrowerUpgradeMenuController.ThrowerId = throwerId;
		ShowMenu(throwerUpgradeMenuPrefab, ref throwerUpgradeMenu);
	}

	public void ShowSpeedUpgradeMenu(string throwerId) {
		ThrowerUpgradeMenuController.CurrentMode = ThrowerUpgradeMenuController.Mode.Speed;
		ThrowerUpgradeMenuController.ThrowerId = throwerId;
		ShowMenu(throwerUpgradeMenuPrefab, ref throwerUpgradeMenu);
	}
		
	/// <summary>
	/// Without an argument the standings open in Daily mode; the mode is static and persists for
	/// later openings.
	/// </summary>
	public void ShowLeagueStandingsMenu(LeagueStandingsMenuController.Mode mode = LeagueStandingsMenuController.Mode.Daily) {
		LeagueStandingsMenuController.CurrentMode = mode;
		ShowMenu(leagueStandingsMenuPrefab, ref leagueStandingsMenu);
	}
		
	/// <summary>
	/// Defaults to LeagueLevel when no mode is passed.
	/// </summary>
	public void ShowTopsMenu(TopsMenuController.Mode mode = TopsMenuController.Mode.LeagueLevel) {
		TopsMenuController.CurrentMode = mode;
		ShowMenu(topsMenuPrefab, ref topsMenu);
	}

	public void ShowAchievementsMenu() {
		ShowMenu(achievementsMenuPrefab, ref achievementsMenu);
	}

	public void ShowShopRootMenu() {
		ShowMenu(shopRootMenuPrefab, ref shopRootMenu);
	}
		
	public void ShowThrowersMenu() {
		ShowMenu(throwersMenuPrefab, ref throwersMenu);
	}

	public void ShowThrowerMenu(string throwerId) {
		ThrowerMenuController.ThrowerId = throwerId;
		ShowMenu(throwerMenuPrefab, ref throwerMenu);
	}

	public void ShowEquipmentMenu() {
		ShowMenu(equipmentMenuPrefab, ref equipmentMenu);
	}

	public void ShowEquipmentInfoMenu(JavelinEquipment equipment) {
		ShowMenu(equipmentInfoMenuPrefab, ref equipmentInfoMenu);
		var equipInfoC = equipmentInfoMenu as EquipmentInfoMenuController;
		equipInfoC.Equipment = equipment;
	}

	/// <summary>
	/// Uses the same prefab and instance field as ShowEquipmentInfoMenu, so only one of the two
	/// views can be open at a time; GoingOnline is set to true here and otherwise left at the
	/// prefab's default.
	/// </summary>
	public void ShowOnlinePassMenu(JavelinEquipment equipment) {
		ShowMenu(equipmentInfoMenuPrefab, ref equipmentInfoMenu);
		var equipInfoC = equipmentInfoMenu as EquipmentInfoMenuController;
		equipInfoC.Equipment = equipment;
		equipInfoC.GoingOnline = true;
	}

	/// <summary>
	/// Rage, Zen and Bunny share one prefab and instance field and differ only in the static mode
	/// set before the menu is shown.
	/// </summary>
	public void ShowThrowerRageMenu(string throwerId) {
		ThrowerGoodieMenuController.ThrowerId = throwerId;
		ThrowerGoodieMenuController.CurrentMode = ThrowerGoodieMenuController.Mode.Rage;
		ShowMenu(throwerGoodieMenuPrefab, ref throwerGoodieMenu);
	}

	public void ShowThrowerZenMenu(string throwerId) {
		ThrowerGoodieMenuController.ThrowerId = throwerId;
		ThrowerGoodieMenuController.CurrentMode = ThrowerGoodieMenuController.Mode.Zen;
		ShowMenu(throwerGoodieMenuPrefab, ref throwerGoodieMenu);
	}

	public void ShowThrowerBunnyMenu(string throwerId) {
		ThrowerGoodieMenuController.ThrowerId = throwerId;
		ThrowerGoodieMenuController.CurrentMode = ThrowerGoodieMenuController.Mode.Bunny;
		ShowMenu(throwerGoodieMenuPrefab, ref throwerGoodieMenu);
	}

	/// <summary>
	/// Equipment is static, so the parameterless overload below shows whatever equipment was stored
	/// by the last call to this one.
	/// </summary>
	public void ShowSuperSkillInfoMenu(JavelinEquipment equipment) {
		SuperSkillInfoMenuController.Equipment = equipment;
		ShowMenu(superSkillInfoMenuPrefab, ref superSkillInfoMenu);
	}
		
	public void ShowSuperSkillInfoMenu() {
		ShowMenu(superSkillInfoMenuPrefab, ref superSkillInfoMenu);
	}
		
	/// <summary>
	/// The analytics event carries the equipment id and is sent even when ShowMenu returned early
	/// because the menu was already open.
	/// </summary>
	public void ShowIncentiveEquipmentMenu(JavelinEquipment equipment) {
		ShowMenu(incentiveEquipmentMenuPrefab, ref incentiveEquipmentMenu);
		var iemc = incentiveEquipmentMenu as IncentiveEquipmentMenuController;
		iemc.Equipment = equipment;
		GameAnalytics.NewDesignEvent("IncentiveEquipmentMenu:ShowMenu:" + equipment.equipmentId);
	}

	public void ShowLeagueChangedMenu() {
		ShowMenu(leagueChangedMenuPrefab, ref leagueChangedMenu);
	}

	public void ShowOfferCompetitionMenu(OurWebScore wantedCompetition) {
		ShowMenu(offerCompetitionMenuPrefab, ref offerCompetitionMenu);
		var ocmc = offerCompetitionMenu as OfferCompetitionMenuController;
		ocmc.CompetitorsEntry = wantedCompetition;
	}

	public void ShowCompetitionResultMenu() {
		ShowMenu(competitionResultMenuPrefab, ref competitionResultMenu);
	}

	/// <summary>
	/// The only caller that passes pushActive: the menus open now are hidden rather than destroyed
	/// and stacked, so PopMenu can bring them back when this one closes.
	/// </summary>
	public void ShowPlayerInfoMenu(string accountId) {
		PlayerInfoMenuController.AccountId = accountId;
		ShowMenu(playerInfoMenuPrefab, ref playerInfoMenu, true);
	}

	public void ShowConnectingMenu() {
		ShowMenu(connectingMenuPrefab, ref connectingMenu);
	}

	public void ShowReconnectingMenu() {
		ShowMenu(reconnectingMenuPrefab, ref reconnectingMenu);
	}

	public void ShowLoginRejectedMenu() {
		ShowMenu(loginRejectedMenuPrefab, ref loginRejectedMenu);
	}

	public void ShowOnlineStartMenu() {
		ShowMenu(onlineStartMenuPrefab, ref onlineStartMenu);
	}

	public void ShowEnterOnlineCompetitionMenu(int buyIn) {
		ShowMenu(enterOnlineCompetitionMenuPrefab, ref enterOnlineCompetitionMenu);
		var enterMenu = enterOnlineCompetitionMenu as EnterOnlineCompetitionMenuController;
		enterMenu.BuyIn = buyIn;
	}

	public void ShowOnlineGameStartsMenu() {
		ShowMenu(onlineGameStartsMenuPrefab, ref onlineGameStartsMenu);
	}

	public void ShowFriendGameWaitingMenu() {
		ShowMenu(friendGameWaitingMenuPrefab, ref friendGameWaitingMenu);
	}

	public void ShowStartFriendGameMenu() {
		ShowMenu(startFriendGameMenuPrefab, ref startFriendGameMenu);
	}

	public void ShowJoinFriendGameMenu() {
		ShowMenu(joinFriendGameMenuPrefab, ref joinFriendGameMenu);
	}


	/// <summary>
	/// Reuses the online game abort menu and replaces its explanation text with a translated
	/// string; the next method does the same with a different key.
	/// </summary>
	public void ShowFriendRoomDroppedMenu() {
		ShowMenu(onlineGameAbortMenuPrefab, ref onlineGameAbortMenu);
		var abortMenuC = onlineGameAbortMenu as OnlineGameAbortMenuController;
		abortMenuC.explanation.text = OurTools.Translate("Online_Friend room dropped explanation");
	}

	public void ShowFriendRoomOrganizerLeftMenu() {
		ShowMenu(onlineGameAbortMenuPrefab, ref onlineGameAbortMenu);
		var abortMenuC = onlineGameAbortMenu as OnlineGameAbortMenuController;
		abortMenuC.explanation.text = OurTools.Translate("Online_Friend room organizer left explanation");
	}

	public void ShowOnlineStandingsMenu() {
		ShowMenu(onlineStandingsMenuPrefab, ref onlineStandingsMenu);
	}

	/// <summary>
	/// If the HUD chat field is visible and holds text, that text is moved into the finished menu's
	/// chat field and its chat is opened, so a message typed during play is not lost; the HUD field
	/// is emptied before the menu opens.
	/// </summary>
	public void ShowOnlineGameFinishedMenu() {
		string keepChatText = null;
		if (Dir.hud.chatInputField.gameObject.activeInHierarchy && !string.IsNullOrEmpty(Dir.hud.chatInputField.text)) {
			keepChatText = Dir.hud.chatInputField.text;
			Dir.hud.chatInputField.text = string.Empty;
		}
		ShowMenu(onlineGameFinishedMenuPrefab, ref onlineGameFinishedMenu);
		if (keepChatText != null) {
			var menu = onlineGameFinishedMenu as OnlineGameFinishedMenuController;
			menu.chatInputField.text = keepChatText;
			menu.OnChatButtonPressed();
		}
	}

	/// <summary>
	/// The analytics event is sent before ShowMenu, so it also counts calls made while the menu is
	/// already open.
	/// </summary>
	public void ShowReportAbuseMenu(ConsoleMessage reportedMessage) {
		GameAnalytics.NewDesignEvent("ReportAbuseMenu::ShowMenu");
		ShowMenu(reportAbuseMenuPrefab, ref reportAbuseMenu);
		var controller = reportAbuseMenu as ReportAbuseMenuController;
		controller.ReportedMessage = reportedMessage;
	}

	public void ShowAbuseNotifyMenu() {
		ShowMenu(abuseNotifyMenuPrefab, ref abuseNotifyMenu);
	}

	#endregion
	/// <summary>
	/// ActiveMenus returns null when nothing is active, so null and empty lists are both no-ops;
	/// every menu in the list is closed and destroyed.
	/// </summary>
	void DisableMenus(List<MenuController> menus) {
		if (menus == null || menus.Count == 0) {
			return;
		}
		for (int i = 0; i < menus.Count; i++) {
			DisableMenu(menus[i]);
		}
	}
		
	/// <summary>
	/// Closes every menu kind, destroying inactive ones immediately, including menus hidden on the
	/// push stack. A new menu kind must be added here, in IsAnyMenuActive and in ActiveMenus. The
	/// gesture reader is switched off so a pending release coroutine cannot lower the rate, and
	/// screen rotation is locked again after ShowMenu unlocked it.
	/// </summary>
	public void DisableMenus() {
		Application.targetFrameRate = highMenuFPS;
		GestureReader.enabled = false;
		DisableMenu(startMenu);
		DisableMenu(settingsMenu);
		DisableMenu(languageMenu);
		DisableMenu(gameInfoMenu);
		DisableMenu(adjustControlsMenu);
		DisableMenu(profileMenu);
		DisableMenu(accountIssueMenu);
		DisableMenu(nationalitySelectionMenu);
		DisableMenu(updateGameMenu);
		DisableMenu(buyMenu);
		DisableMenu(purchasedMenu);
		DisableMenu(throwResultMenu);
		DisableMenu(topsMenu);
		DisableMenu(playerCombineMenu);
		DisableMenu(askRatingMenu);
		DisableMenu(abortSessionMenu);
		DisableMenu(leagueStandingsMenu);
		DisableMenu(achievementsMenu);
		DisableMenu(shopRootMenu);
		DisableMenu(throwersMenu);
		DisableMenu(throwerMenu);
		DisableMenu(equipmentMenu);
		DisableMenu(equipmentInfoMenu);
		DisableMenu(throwerUpgradeMenu);
		DisableMenu(throwerGoodieMenu);
		DisableMenu(superSkillInfoMenu);
		DisableMenu(incentiveEquipmentMenu);
		DisableMenu(leagueChangedMenu);
		DisableMenu(offerCompetitionMenu);
		DisableMenu(competitionResultMenu);
		DisableMenu(playerInfoMenu);
		DisableMenu(connectingMenu);
		DisableMenu(reconnectingMenu);
		DisableMenu(loginRejectedMenu);
		DisableMenu(onlineStartMenu);
		DisableMenu(enterOnlineCompetitionMenu);
		DisableMenu(onlineGameStartsMenu);
		DisableMenu(friendGameWaitingMenu);
		DisableMenu(startFriendGameMenu);
		DisableMenu(joinFriendGameMenu);
		DisableMenu(onlineGameAbortMenu);
		DisableMenu(onlineStandingsMenu);
		DisableMenu(onlineGameFinishedMenu);
		DisableMenu(reportAbuseMenu);
		DisableMenu(abuseNotifyMenu);
		Dir.gm.LockScreenRotation();
	}
		
	/// <summary>
	/// Stops at the first enabled menu; a menu that is still visible but deactivating does not
	/// count as active.
	/// </summary>
	public bool IsAnyMenuActive {
		get {
			return IsMenuEnabled(startMenu) ||
			IsMenuEnabled(settingsMenu) ||
			IsMenuEnabled(languageMenu) ||
			IsMenuEnabled(gameInfoMenu) ||
			IsMenuEnabled(adjustControlsMenu) ||
			IsMenuEnabled(profileMenu) ||
			IsMenuEnabled(accountIssueMenu) ||
			IsMenuEnabled(nationalitySelectionMenu) ||
			IsMenuEnabled(updateGameMenu) ||
			IsMenuEnabled(buyMenu) ||
			IsMenuEnabled(purchasedMenu) ||
			IsMenuEnabled(throwResultMenu) ||
			IsMenuEnabled(topsMenu) ||
			IsMenuEnabled(playerCombineMenu) ||
			IsMenuEnabled(askRatingMenu) ||
			IsMenuEnabled(abortSessionMenu) ||
			IsMenuEnabled(leagueStandingsMenu) ||
			IsMenuEnabled(achievementsMenu) ||
			IsMenuEnabled(shopRootMenu) ||
			IsMenuEnabled(throwersMenu) ||
			IsMenuEnabled(throwerMenu) ||
			IsMenuEnabled(equipmentMenu) ||
			IsMenuEnabled(equipmentInfoMenu) ||
			IsMenuEnabled(throwerUpgradeMenu) ||
			IsMenuEnabled(throwerGoodieMenu) ||
			IsMenuEnabled(superSkillInfoMenu) ||
			IsMenuEnabled(incentiveEquipmentMenu) ||
			IsMenuEnabled(leagueChangedMenu) ||
			IsMenuEnabled(offerCompetitionMenu) ||
			IsMenuEnabled(competitionResultMenu) ||
			IsMenuEnabled(playerInfoMenu) ||
			IsMenuEnabled(connectingMenu) ||
			IsMenuEnabled(reconnectingMenu) ||
			IsMenuEnabled(loginRejectedMenu) ||
			IsMenuEnabled(onlineStartMenu) ||
			IsMenuEnabled(enterOnlineCompetitionMenu) ||
			IsMenuEnabled(onlineGameStartsMenu) ||
			IsMenuEnabled(friendGameWaitingMenu) ||
			IsMenuEnabled(startFriendGameMenu) ||
			IsMenuEnabled(joinFriendGameMenu) ||
			IsMenuEnabled(onlineGameAbortMenu) ||
			IsMenuEnabled(onlineStandingsMenu) ||
			IsMenuEnabled(onlineGameFinishedMenu) ||
			IsMenuEnabled(reportAbuseMenu) ||
			IsMenuEnabled(abuseNotifyMenu);
		}
	}

	/// <summary>
	/// Returns null rather than an empty list when no menu is active. The list is in the fixed
	/// field order below, not in the order the menus were shown, which is why ShowMenu warns when
	/// pushing more than one.
	/// </summary>
	public List<MenuController> ActiveMenus {
		get {
			if (!IsAnyMenuActive) {
				return null;
			}
			List<MenuController> list = new List<MenuController>();
			AddIfEnabled(list, startMenu);
			AddIfEnabled(list, settingsMenu);
			AddIfEnabled(list, languageMenu);
			AddIfEnabled(list, gameInfoMenu);
			AddIfEnabled(list, adjustControlsMenu);
			AddIfEnabled(list, profileMenu);
			AddIfEnabled(list, accountIssueMenu);
			AddIfEnabled(list, nationalitySelectionMenu);
			AddIfEnabled(list, updateGameMenu);
			AddIfEnabled(list, buyMenu);
			AddIfEnabled(list, purchasedMenu);
			AddIfEnabled(list, throwResultMenu);
			AddIfEnabled(list, topsMenu);
			AddIfEnabled(list, playerCombineMenu);
			AddIfEnabled(list, askRatingMenu);
			AddIfEnabled(list, abortSessionMenu);
			AddIfEnabled(list, leagueStandingsMenu);
			AddIfEnabled(list, achievementsMenu);
			AddIfEnabled(list, shopRootMenu);
			AddIfEnabled(list, throwersMenu);
			AddIfEnabled(list, throwerMenu);
			AddIfEnabled(list, equipmentMenu);
			AddIfEnabled(list, equipmentInfoMenu);
			AddIfEnabled(list, throwerUpgradeMenu);
			AddIfEnabled(list, throwerGoodieMenu);
			AddIfEnabled(list, superSkillInfoMenu);
			AddIfEnabled(list, incentiveEquipmentMenu);
			AddIfEnabled(list, leagueChangedMenu);
			AddIfEnabled(list, offerCompetitionMenu);
			AddIfEnabled(list, competitionResultMenu);
			AddIfEnabled(list, playerInfoMenu);
			AddIfEnabled(list, connectingMenu);
			AddIfEnabled(list, reconnectingMenu);
			AddIfEnabled(list, loginRejectedMenu);
			AddIfEnabled(list, onlineStartMenu);
			AddIfEnabled(list, enterOnlineCompetitionMenu);
			AddIfEnabled(list, onlineGameStartsMenu);
			AddIfEnabled(list, friendGameWaitingMenu);
			AddIfEnabled(list, startFriendGameMenu);
			AddIfEnabled(list, joinFriendGameMenu);
			AddIfEnabled(list, onlineGameAbortMenu);
			AddIfEnabled(list, onlineStandingsMenu);
			AddIfEnabled(list, onlineGameFinishedMenu);
			AddIfEnabled(list, reportAbuseMenu);
			AddIfEnabled(list, abuseNotifyMenu);
			return list;
		}
	}
		
	void AddIfEnabled(List<MenuController> list, MenuController menu) {
		if (IsMenuEnabled(menu)) {
			list.Add(menu);
		}
	}

	/// <summary>
	/// An inactive menu is destroyed at once when destroy is true. With destroy false it falls
	/// through to the coroutine, which then skips the close step and keeps the object. An active
	/// menu is closed through the coroutine in both cases.
	/// </summary>
	void DisableMenu(MenuController menu, bool destroy = true) {
		if (menu == null) {
			return;
		}
		if (!menu.gameObject.activeInHierarchy) {
			if (destroy) {
				Destroy(menu.gameObject);
				return;
			}
		}
		StartCoroutine(DisableMenuRoutine(menu, destroy));
	}
		
	/// <summary>
	/// For a live menu it starts the close, notifies listeners, then waits for the move animation
	/// plus 0.2 s; with a moveAnimationTime of 0.5 that is 0.7 s. It destroys the object only if it
	/// is inactive by then, so a menu reactivated during the wait, for example by PopMenu,
	/// survives.
	/// </summary>
	IEnumerator DisableMenuRoutine(MenuController menu, bool destroy) {
		if (menu == null) {
			yield break;
		}
		if (menu.gameObject.activeInHierarchy) {
			menu.DeactivateWindow();
			if (DisableMenuCallbacks != null) {
				DisableMenuCallbacks(menu);
			}
			if (EventCallbacks != null) {
				EventCallbacks(EventType.Disabled, menu);
			}
			yield return new WaitForSeconds(menu.moveAnimationTime + 0.2f);
		}
		// The menu may have been destroyed during the wait, so it is null-checked again before its
		// gameObject is touched.
		if (menu != null && !menu.gameObject.activeInHierarchy) {
			if (destroy) {
				Destroy(menu.gameObject);
			}
		}
	}

	/// <summary>
	/// Deactivating counts as not enabled, which lets ShowMenu create a fresh instance while the
	/// old one is still animating out.
	/// </summary>
	public bool IsMenuEnabled(MenuController menu) {
		if (menu != null && menu.gameObject.activeInHierarchy && menu.currentOperation != WindowController.WindowOperation.deactivating) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// True only while the window is active and in its activating operation.
	/// </summary>
	public bool IsMenuActivating(MenuController menu) {
		if (menu != null && menu.gameObject.activeInHierarchy && menu.currentOperation == WindowController.WindowOperation.activating) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// True only while the window is still active but in its deactivating operation.
	/// </summary>
	public bool IsMenuDeactivating(MenuController menu) {
		if (menu != null && menu.gameObject.activeInHierarchy && menu.currentOperation == WindowController.WindowOperation.deactivating) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Menus hidden by a pushActive ShowMenu, newest on top; any ShowMenu without pushActive clears
	/// it.
	/// </summary>
	Stack<MenuController> pushedMenus = new Stack<MenuController>();
	/// <summary>
	/// If the field points to a menu that is still deactivating, the field is overwritten with the
	/// new clone; the pending DisableMenuRoutine keeps its own reference and still destroys the old
	/// copy.
	/// </summary>
	void ShowMenu(MenuController prefab, ref MenuController instance, bool pushActive = false) {
		if (instance != null && instance.gameObject.activeInHierarchy && instance.currentOperation != WindowController.WindowOperation.deactivating) {
			return;
		}
		// Captured before instantiating, so the new instance is not in the list and is not closed
		// together with the old menus.
		var oldMenus = ActiveMenus;
		instance = Instantiate(prefab);
		// Keeps the menu alive across scene loads; only DisableMenu and DisableMenuRoutine destroy
		// it.
		DontDestroyOnLoad(instance);
		// The gesture reader is turned on only for menus that contain a ScrollRect, and only
		// DisableMenus turns it off again.
		if (instance.GetComponentInChildren<ScrollRect>()) {
			GestureReader.enabled = true;
		}
		// Lets OnMenuMoveComplete lower the frame rate once the opening move finishes.
		instance.OnMoved += OnMenuMoveComplete;
		// ActivateWindow is called on an object that has been explicitly made inactive first.
		instance.gameObject.SetActive(false);
		instance.ActivateWindow();
		if (pushActive) {
			// Pushed menus come back from the stack in reverse field order, not in the order they
			// were opened, so with two or more the order on return cannot be relied on.
			if (oldMenus != null && oldMenus.Count > 1) {
				SLog.e("MenuManager::ShowMenu - pushActive requested and multiple menus active: " + Strings.Dump(oldMenus) + ". " +
						"Popping menus won't work correctly as we don't know the order!");
			}
			for (int i = 0; oldMenus != null && i < oldMenus.Count; i++) {
				pushedMenus.Push(oldMenus[i]);
				// destroy is false so the hidden menu keeps its object and can be reactivated by
				// PopMenu.
				DisableMenu(oldMenus[i], false);
			}
		} else {
			if (pushedMenus.Count > 0) {
				pushedMenus.Clear();
			}
			DisableMenus(oldMenus);
		}
		if (EnableMenuCallbacks != null) {
			EnableMenuCallbacks(instance);
		}
		if (EventCallbacks != null) {
			EventCallbacks(EventType.Enabled, instance);
		}
		// Paired with LockScreenRotation in the public DisableMenus.
		Dir.gm.UnlockScreenRotation();
	}

	/// <summary>
	/// Needs at least one pushed menu and only logs an error otherwise. It reactivates the top
	/// menu's existing object and closes and destroys every menu that was active just before; the
	/// restored menu was inactive at that point, so it is not in that list. No enable callbacks
	/// fire for the restored menu.
	/// </summary>
	public void PopMenu() {
		var oldMenus = ActiveMenus;
		if (pushedMenus.Count == 0) {
			SLog.e("MenuManager::PopMenu - tried to pop menu while we have 0 pushed menus! Currently active: " + Strings.Dump(oldMenus) + ".");
			return;
		}
		var menuToPop = pushedMenus.Pop();
		menuToPop.ActivateWindow();
		for (int i = 0; oldMenus != null && i < oldMenus.Count; i++) {
			DisableMenu(oldMenus[i]);
		}
	}

	/// <summary>
	/// Callback from a MenuController instance on finished move, used to lower the target FPS on menu so as not to use battery when idle
	/// </summary>
	void OnMenuMoveComplete(MenuController instance) {
		// Moved is reported for every finished move, opening or closing, but the frame rate drop
		// is scheduled only when the menu is still in its activating operation at that moment.
		if (EventCallbacks != null) {
			EventCallbacks(EventType.Moved, instance);
		}
		if (instance != null && instance.gameObject.activeInHierarchy && instance.currentOperation == WindowController.WindowOperation.activating) {
			StartCoroutine(ReduceFPSRoutine(instance));
		}
	}

	/// <summary>
	/// After 0.1 s the rate is lowered only if the menu is still active and its operation has
	/// returned to none; touching the screen afterwards raises it again through GestureMoveHandler.
	/// </summary>
	IEnumerator ReduceFPSRoutine(MenuController instance) {
		yield return new WaitForSeconds(0.1f);
		if (instance != null && instance.gameObject.activeInHierarchy && instance.currentOperation == WindowController.WindowOperation.none) {
			Application.targetFrameRate = lowMenuFPS;
		}
	}

	/// <summary>
	/// The two values targetFrameRate is switched between: low once menus are idle, high during
	/// touches and while menus are closed.
	/// </summary>
	int lowMenuFPS = 30;
	int highMenuFPS = 60;
	/// <summary>
	/// Fetched with GetComponent on first use, so the gesture reader has to sit on the same
	/// GameObject as this manager.
	/// </summary>
	TouchScreenGestureReader GestureReader {
		get {
			if (_gestureReader == null) {
				_gestureReader = GetComponent<TouchScreenGestureReader>();
			}
			return _gestureReader;
		}
	}
}
