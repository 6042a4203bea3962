/*
 * Fills one day's row of the super-skill breakdown: per-level distances, a training bonus, a
 * factor and the day's total. It uses the assigned account, or Dir.acco when none was set. Setting
 * Date does all the work, so Acco must be assigned first. Each counter gets a weekday-based
 * countId, is initialised to a starting value, and is then re-initialised to count from what it
 * shows to the current value.
 */
using UnityEngine;
using TMPro;
using System;
using GameAnalyticsSDK;
using ElriNex;


public class SuperSkillCalculationRowController : MonoBehaviour {

	public TextMeshProUGUI dayName;
  public TextMeshProUGUI[] levelScores;
  public ContinuingCounterField trainingBonus;
  public ContinuingCounterField factor;
  public ContinuingCounterField total;

  OurPlayerAccount _acco;
  DateTime _date;

  public OurPlayerAccount Acco {
    get {
      // Falls back to the global account when no account was assigned.
      return _acco == null ? Dir.acco : _acco;
    }
    set {
      _acco = value;
    }
  }

  public DateTime Date {
    get {
      return _date;
    }
    set {
      _date = value;
      int dayOfWeek = value.GetDayOfWeek();
      // Counter ids depend only on the weekday, so every Monday row uses the same three ids.
      trainingBonus.countId = "bonus" + dayOfWeek;
      factor.countId        = "factor" + dayOfWeek;
      total.countId         = "total" + dayOfWeek;
      if (value.Date == Dir.gm.Now.Date) {
        dayName.text = OurTools.Translate("League_Today");
        
        // For today with a static equipment set, the counters start from values without that
        // equipment's bonus and growth increase, so the later re-init counts up through its
        // effect.
        JavelinEquipment temporaryAssignEquipment = SuperSkillInfoMenuController.Equipment;
        if (temporaryAssignEquipment == null) {
          trainingBonus.Init();
          factor.Init();
          total.Init();
        } else {
          float immediateBonus = Acco.GetSuperSkillBonus(value, Dir.gm.Now, true) - temporaryAssignEquipment.immediateSuperSkillAdd;
          float valueFactor = Acco.GetSuperSkillFactor(value, Dir.gm.Now, true) - temporaryAssignEquipment.superSkillGrowthIncrease;
          float distanceSum = 0;
          for (int l = 0; l < Dir.gm.levels.Count; l++) {
            distanceSum += Acco.GetSuperSkillDistance(Dir.gm.levels[l], value, Dir.gm.Now, true);
          }
          trainingBonus.Init(immediateBonus, immediateBonus);
          factor.Init(valueFactor, valueFactor);
          // The starting total is (distance sum + bonus) × factor; distances of 40, a bonus of 2
          // and a factor of 1.5 give 63.
          total.Init((distanceSum + immediateBonus) * valueFactor, (distanceSum + immediateBonus) * valueFactor);
        }
      } else {
        dayName.text = OurTools.Translate($"DayOfWeek_{dayOfWeek}");
        // Past days start at their final values, so the re-init below shows no counting.
        trainingBonus.Init(Acco.GetSuperSkillBonus(value, Dir.gm.Now, true), Acco.GetSuperSkillBonus(value, Dir.gm.Now, true));
        factor.Init(Acco.GetSuperSkillFactor(value, Dir.gm.Now, true), Acco.GetSuperSkillFactor(value, Dir.gm.Now, true));
        total.Init(Acco.GetTotalSuperSkill(value, Dir.gm.Now), Acco.GetTotalSuperSkill(value, Dir.gm.Now));
      }
      // Each counter counts from whatever it currently shows to the day's value.
      trainingBonus.Init(
        trainingBonus.ShownValue, 
        Acco.GetSuperSkillBonus(value, Dir.gm.Now, true));
      factor.Init(
        factor.ShownValue, 
        Acco.GetSuperSkillFactor(value, Dir.gm.Now, true));
      total.Init(
        total.ShownValue, 
        Acco.GetTotalSuperSkill(value, Dir.gm.Now));
      // levelScores needs at least as many entries as Dir.gm.levels, and each score is shown with
      // two decimals.
      for (int levelIndex = 0; levelIndex < Dir.gm.levels.Count; levelIndex++) {
        levelScores[levelIndex].text = Acco.GetSuperSkillDistance(Dir.gm.levels[levelIndex], value, Dir.gm.Now, true).ToString("F2");
      }
      
    }
  }
}
