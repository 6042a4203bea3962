/*
 * Shows a reported chat message among the chat lines around it and sends the abuse report.
 * Assigning ReportedMessage rebuilds the visible rows from Dir.ncs and fills the context list.
 * Report then passes that message, the context and the typed comment to the account. After that it
 * hides the menus mid-match or hands control back to the online game flow.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

using System;
using System.Collections.Generic;

using GameAnalyticsSDK;

/***********************************************
*FILE NAME: ReportAbuseMenuController.cs
*
*FILE PATH: Assets/_Scripts/UI/ReportAbuseMenuController.cs
*
*DESCRIPTION: Handles the behaviors for the Report Abuse Window.
************************************************/
public class ReportAbuseMenuController : MenuController 
{
	//************************ INSPECTOR VARIABLES *************************\\
	[SerializeField]
	public ConsoleMessageRowController rowPrefab;

	[SerializeField]
	public VerticalLayoutGroup rowsContainer;

	[SerializeField]
	public InputField commentInputField;

	[SerializeField]
	public Text textInput;

	/// <summary>
	/// Setting this always rebuilds the rows, and the context that Report sends is whatever the
	/// last rebuild collected.
	/// </summary>
	public ConsoleMessage ReportedMessage {
		get {
			return _reportedMessage;
		}
		set {
			_reportedMessage = value;
			Refresh(Dir.ncs);
		}
	}

	//****************************** VARIABLES ******************************\\
	private ConsoleMessage _reportedMessage;
	/// <summary>
	/// Rows created by the last Refresh, kept so the next rebuild can destroy them before adding
	/// new ones.
	/// </summary>
	private List<ConsoleMessageRowController> rows = new List<ConsoleMessageRowController>();
	/// <summary>
	/// Messages shown around the reported one; stays empty when the reported message is not in the
	/// current chat log.
	/// </summary>
	private List<ConsoleMessage> context = new List<ConsoleMessage>();

	public override void ActivateWindow()
	{
		base.ActivateWindow();

		// Resets the comment prompt text each time the window opens.
		textInput.text = OurTools.Translate("Input_Tap to enter comment");
	}

	//************************ BUTTON EVENT PASS THROUGHS *************************\\
	public void Cancel()
	{
		// Mid-match the menus are simply hidden; in any other state control returns to the online
		// game flow.
		if (Dir.ogc.CurrentState == OnlineGameState.Playing)
		{
			Dir.mm.DisableMenus();
		}
		else
		{
			Dir.ogc.ContinueGameFlow(this);
		}
	}	

	public void Report()
	{
		GameAnalytics.NewDesignEvent("ReportAbuseMenu:Report");
		// Uses the context built by Refresh, so an empty list is sent when only the reported
		// message could be shown.
		Dir.acco.AddAbuseReport(ReportedMessage, context, commentInputField.text);
		// Notifies listeners only after the report has been added to the account.
		Dir.am.OnAccountUpdated(Dir.acco);
		if (Dir.ogc.CurrentState == OnlineGameState.Playing)
		{
			Dir.mm.DisableMenus();
		}
		else
		{
			Dir.ogc.ContinueGameFlow(this);
		}
	}
	//***************************** MONOBEHAVIORS *****************************\\
	void Update()
	{
		// Escape acts like Cancel, so no report is sent.
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			Cancel();
		}
	}	

	private void Refresh(NetworkCompetitionState ncs) {
		// Keeps the template itself hidden; only its clones are activated.
		rowPrefab.gameObject.SetActive(false);
		for (int i = 0; i < rows.Count; i++) {
			Destroy(rows[i].gameObject);
		}

		rows.Clear();
		context.Clear();

		// A null competition state, or a message missing from its log, falls through to the
		// single-row branch.
		if (ncs != null && ncs.consoleMessages.Contains(ReportedMessage)) {
			// Shows at most five messages: the last five, e.g. 12 messages gives indices 7 to 11, or,
			// when the reported one is older, it and the four after it; with fewer than five, all are shown.
			int first = Mathf.Max(Mathf.Min(ncs.consoleMessages.Count - 5, ncs.consoleMessages.IndexOf(ReportedMessage)), 0);
			for (int i = first; i < Mathf.Min(first + 5, ncs.consoleMessages.Count); i++) {
				ConsoleMessageRowController row = Instantiate(rowPrefab);
				row.gameObject.SetActive(true);
				row.SetRow(ncs.consoleMessages[i]);
				// Passing false keeps the prefab's local layout values instead of its world
				// position, so the layout group can place the row.
				row.transform.SetParent(rowsContainer.transform, false);

				rows.Add(row);

				// Marks the reported line in red among its neighbours.
				if (ReportedMessage.Equals(ncs.consoleMessages[i])) {
					row.chatSender.colorGradient = Dir.mm.redGradient;
					row.chatMessage.colorGradient = Dir.mm.redGradient;
				}

				context.Add(ncs.consoleMessages[i]);
			}
		} else {
			// Fallback: one red row with the reported message, and context stays empty.
			ConsoleMessageRowController row = Instantiate(rowPrefab);
			row.gameObject.SetActive(true);
			row.SetRow(ReportedMessage);
			row.transform.SetParent(rowsContainer.transform, false);

			rows.Add(row);

			row.chatSender.colorGradient = Dir.mm.redGradient;
			row.chatMessage.colorGradient = Dir.mm.redGradient;
		}

	}
}
