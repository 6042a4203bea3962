/*
 * Shows how super skill is built up. It rebuilds one calculation row per recent day that
 * contributes, adds an older-total row and places the overall super skill last. Each frame it sums
 * the rows' displayed totals into the overall text, so that figure counts along with the rows.
 * Equipment and Thrower are static and are read by both Continue and the rows; Continue combines
 * them with the game mode or throw phase to choose where to go next.
 */
using UnityEngine;
using ElriNex;
using TMPro;
using GameAnalyticsSDK;
using System;
using System.Collections.Generic;
using UnityEngine.UI;


public class SuperSkillInfoMenuController : MenuController {

  public VerticalLayoutGroup rowsContainer;
  public SuperSkillCalculationRowController calculationRowPrefab;
  public GameObject olderTotalRow;
  public TextMeshProUGUI olderTotalText;
  public GameObject superSkillRow;
  public TextMeshProUGUI superSkillText;

  float oldSuperskill;
  List<SuperSkillCalculationRowController> calculationRows = new List<SuperSkillCalculationRowController>();

  public static JavelinEquipment Equipment { get; set; }
  public static Thrower Thrower { get; set; }

  public void Continue() {
    // In training mode it returns to the thrower or equipment screen; if neither is set, nothing
    // happens.
    if (Dir.gm.CurrentMode == GameMode.PlayWorldRecordTraining) {
      if (Thrower != null) {
        Dir.mm.ShowThrowerMenu(Thrower.throwerId);
      } else if (Equipment != null) {
        Dir.mm.ShowEquipmentMenu();
      }
    } else {
      // Outside training, an equipment context resumes the game flow, and running, thrown or
      // record phases just close the menus.
      if (Equipment != null) {
        Dir.gc.ContinueGameFlow(this);
      } else if (Dir.rules.Phase == ThrowPhase.DisplayingRecords ||
                 Dir.rules.Phase == ThrowPhase.Running ||
                 Dir.rules.Phase == ThrowPhase.Thrown) {
          Dir.mm.DisableMenus();
      } else if (Dir.rules.Phase == ThrowPhase.Landed) {
        Dir.mm.ShowThrowResultMenu();
      } else {
        // Unlisted phases are logged as errors and still resume the game flow.
        SLog.e("SuperSkillInfoMenuController::Continue - not implemented for throw phase " + Dir.rules.Phase + 
          " in mode " + Dir.gm.CurrentMode + "!");
        Dir.gc.ContinueGameFlow(this);
      }
    }
  }

  public override void ActivateWindow() {
    SetMenu();
    base.ActivateWindow();
  }
  
  void SetMenu() {
    // Rows from the previous activation are destroyed first so they don't pile up.
    for (int i = 0; i < calculationRows.Count; i++) {
      Destroy(calculationRows[i].gameObject);
    }
    calculationRows.Clear();
    // The prefab itself stays hidden, and each clone is activated on its own.
    calculationRowPrefab.gameObject.SetActive(false);
    DateTime datePointer = Dir.gm.Now;
    DateTime today = Dir.gm.Now;
    // Walks back seven days from now, skipping days with no positive total except today, which
    // always gets a row.
    for (int i = 0; i < 7; datePointer = datePointer.AddDays(-1), i++) {
      if (Dir.acco.GetTotalSuperSkill(datePointer, today) <= 0 && datePointer.Date != Dir.gm.Now.Date) {
        continue;
      }
      SuperSkillCalculationRowController row = Instantiate(calculationRowPrefab);
      row.Acco = Dir.acco;
      // Acco is set before Date because the Date setter reads it.
      row.Date = datePointer;
      row.transform.SetParent(rowsContainer.transform, false);
      row.gameObject.SetActive(true);
      calculationRows.Add(row);
    }
    // The loop leaves the pointer on the day before the last one it went over.
    oldSuperskill = Dir.acco.GetTotalSuperSkill(datePointer, today);
    // A positive older total gets its row; otherwise the row is hidden.
    if (oldSuperskill > 0) {
      // Reparenting to this window and then back into the container moves the row after the day
      // rows just added.
      olderTotalRow.transform.SetParent(transform);
      olderTotalRow.transform.SetParent(rowsContainer.transform, false);
      olderTotalText.text = oldSuperskill.ToString("F2");
    } else {
      olderTotalRow.SetActive(false);
    }
    superSkillRow.transform.SetParent(transform);
    superSkillRow.transform.SetParent(rowsContainer.transform, false);
    // Update overwrites this each frame with its running sum.
    superSkillText.text = Dir.acco.SuperSkill.ToString("F2");
  }

  void Update() {
    if (Input.GetKeyDown(KeyCode.Escape)) {
      Continue();
    }
    // Sums the shown, possibly still counting, values, so the overall figure counts along with the
    // rows.
    double sumTotal = oldSuperskill;
    for (int i = 0; i < calculationRows.Count; i++) {
      sumTotal += calculationRows[i].total.ShownValue;
    }
    superSkillText.text = sumTotal.ToString("F2");
  }
}
