/*
 * Fills one standings row with a player's flag, name and three throw results read from the entry's
 * public data. Rows are coloured alternately, and the local player and the best throw are
 * highlighted. Set Rank before Entry, as the menus do: the Entry setter overwrites the throw
 * colours that Rank applied and, for the local player, the rank and name colours.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using SLog = ElriNex.SLog;

public class OnlineStandingsTopsRowController : MenuTopsRowController
{
    public TextMeshProUGUI total_throw1;
    public TextMeshProUGUI total_throw2;
    public TextMeshProUGUI total_throw3;

    public override int Rank {
        get { return _rank; }
        set {
            _rank = value;
            rankText.text = (value + 1).ToString();
            // Even zero-based ranks get gold and odd ones white-gold, so rank 0 shows "1" in gold
            // and rank 1 shows "2" in white-gold.
            var gradient = ((value % 2) != 0) ? Dir.mm.whiteGoldGradient : Dir.mm.goldGradient;
            rankText.colorGradient = gradient;
            nameText.colorGradient = gradient;
            total_throw1.colorGradient = gradient;
            total_throw2.colorGradient = gradient;
            total_throw3.colorGradient = gradient;
        }
    }

    /// <summary>
    /// A missing score gives empty text, exactly zero gives "-", and any other value uses the
    /// inherited scoreFormat.
    /// </summary>
    private string formatThrowScore(float? score) {
        if (score.HasValue == false) return string.Empty;
        var val = score.Value;
        if (val == 0f) return "-";
        return val.ToString(scoreFormat);
    }

    public override OurWebScore Entry {
        get { return _entry; }
        set {
            // The row keeps its previous entry and texts.
            if (value == null) {
                SLog.e("OnlineStandingsTopsRowController::Entry_set - trying to set Entry to null. This is unsupported.");
                return;
            }
            _entry = value;
            countryFlag.sprite = PhocaFlags.GetCountryFlagSprite(value.CountryCode);
            // The flag is hidden when the country code has no sprite.
            if (countryFlag.sprite == null) {
                countryFlag.enabled = false;
            }
            nameText.text = value.playerName;
            float? throw1Score = value.PubDataGetFloat("s_t1");
            float? throw2Score = value.PubDataGetFloat("s_t2");
            float? throw3Score = value.PubDataGetFloat("s_t3");
            total_throw1.text = formatThrowScore(throw1Score);
            total_throw2.text = formatThrowScore(throw2Score);
            total_throw3.text = formatThrowScore(throw3Score);

            // Starting at -1 lets any present score, including 0, become the best. With no scores
            // present, no throw is marked gold. For example, 52.3, 0 and a missing value give a
            // best of 52.3.
            float? bestScore = -1f;
            if (throw1Score.HasValue && throw1Score > bestScore) bestScore = throw1Score.Value;
            if (throw2Score.HasValue && throw2Score > bestScore) bestScore = throw2Score.Value;
            if (throw3Score.HasValue && throw3Score > bestScore) bestScore = throw3Score.Value;

            // Entry is read through the getter, which already holds value; a row matching the
            // local account's PublicId gets a green rank and name.
            if (Entry.playerId == Dir.acco.PublicId) {
                rankText.colorGradient = Dir.mm.greenGradient;
                nameText.colorGradient = Dir.mm.greenGradient;
            }

            total_throw1.colorGradient = Dir.mm.silverGradient;
            total_throw2.colorGradient = Dir.mm.silverGradient;
            total_throw3.colorGradient = Dir.mm.silverGradient;

            // Only the first throw equal to the best turns gold, so a tie between throws 2 and 3
            // marks throw 2.
            if (throw1Score.HasValue && throw1Score == bestScore) {
                total_throw1.colorGradient = Dir.mm.goldGradient;
            }else if(throw2Score.HasValue && throw2Score == bestScore) {
                total_throw2.colorGradient = Dir.mm.goldGradient;
            }else if(throw3Score.HasValue && throw3Score == bestScore) {
                total_throw3.colorGradient = Dir.mm.goldGradient;
            }
        }
    }
}
