/*
 * One comparison target shown after a throw: an OurWebScore entry, an optional high-score list and
 * a target type. Progressed and Improved compare Dir.rules.FinalScore with the entry and with the
 * list's previous rank and score. Priority ranks targets by those flags and by closeness.
 * TranslatedText picks a translation key by the same flags and fills in its placeholders. Every
 * property reads global state on each access, so nothing is cached.
 */
using UnityEngine;

public class ThrowTarget : MonoBehaviour
{
    public enum TargetType { Next, NextOwn, Own, Best }

    public TargetType targetType;

    /// <summary>
    /// Not read anywhere in this class.
    /// </summary>
    public bool personal = false;

    public GameObject flagPrefab;
    public Sprite flagSprite;


    public GameObject Flag { get; set; }  // game object for the UI flag

    public OurHighScoreList TargetHighScoreList { get; set; }


    public OurWebScore Entry { get; set; }    // the score details to compare with
    /// <summary>
    /// Returns 0 when there is no entry.
    /// </summary>
    public float Score { get { return Entry != null ? Entry.score : 0; } }
    public bool Progressed 
    {
        get 
        {
            // A final score of 0 never counts as progress.
            if (Dir.rules.FinalScore == 0) return false;

			if (targetType != TargetType.Best && (TargetHighScoreList != null))
			{
				// Progress when the best index for Dir.hsm.EntryId is below the previous rank, for
				// example PrevRank 5 and best index 2.
				int? prevRank = TargetHighScoreList.PrevRank;
				int? bestIndex = TargetHighScoreList.GetBestIndex(Dir.hsm.EntryId);

				// we got a target list, we set a new best
				if (prevRank != null && bestIndex != null && prevRank > bestIndex)
					return true;
			}

            // Beating another player's entry counts as progress for any target type.
            if (Entry != null && Entry.playerId != Dir.hsm.EntryId && (Dir.rules.FinalScore > Entry.score))
                return true;

            // For Own targets, beating your own entry also counts.
            if (targetType == TargetType.Own && Entry != null && Dir.rules.FinalScore > Entry.score)
                return true;

			return false;
        }
    }    // whether we've progressed

    public bool Improved
    {
        get
        {
            if (Dir.rules.FinalScore == 0) return false;
            // Next targets never count as improved.
            if (targetType == TargetType.Next) return false;

            // Only NextOwn reaches this branch; it compares against the list's previous score.
            if (targetType != TargetType.Own && targetType != TargetType.Best && (TargetHighScoreList != null))
            {
                if (TargetHighScoreList.PrevScore != null && (Dir.rules.FinalScore > TargetHighScoreList.PrevScore))
                    return true;
            }

            if (targetType == TargetType.Own || targetType == TargetType.Best)
            {
                if (Entry != null && Dir.rules.FinalScore > Entry.score)
                    return true;
            }

			return false;
        }
    }    // whether we've improved

    public int priorityAchieved = 20;
    public int priorityImproved = 10;
    public int priorityNotAchieved = 1;
    public float Priority 
    {
        get 
        {
            if (Progressed) return priorityAchieved;
            if (Improved) return priorityImproved;

            // otherwise we sort based on how close to the final score we are
            var difference = Entry != null ? Mathf.Abs(Entry.score - Dir.rules.FinalScore) : 100;
            // For example, with priorityNotAchieved 1 and a difference of 30, this gives 1 + 0.001
            // - 0.3 = 0.701. With no entry, the difference is 100 and the result is 0.001. Larger
            // differences go negative.
            return 1 + priorityNotAchieved / 1000f - difference/100;
        }
    }

    string TranslationKey 
    {
        get 
        {
            // The key is this GameObject's name with a suffix chosen by the same order as
            // Priority.
            if (Progressed) return name + "_Progressed";
            if (Improved) return name + "_Improved";
            return name + "_NoAch";
        }
    }
    public string TranslatedText
    {
        get
        {
            var text = OurTools.Translate(TranslationKey);

            if (Entry != null)
            {
                var diff = Mathf.Abs(Entry.score - Dir.rules.FinalScore);
                // Scores are formatted to two decimals; the rank is 1-based.
                text = text.Replace("[TargetScore]", Entry.score.ToString("F2"));
                text = text.Replace("[TargetDiff]", diff.ToString("F2"));
                text = text.Replace("[TargetName]", Entry.playerName);
                if (TargetHighScoreList != null) text = text.Replace("[TargetRank]", ((TargetHighScoreList.GetIndex(Entry) + 1).ToString()));
            }

            if (Improved)
            {
                if (targetType == TargetType.Own || targetType == TargetType.Best)
                {
                    // Improved is true here only when Entry is non-null, so Entry.score can be
                    // read.
                    float prevScore = Entry.score;
                    float change = Dir.rules.FinalScore - prevScore;
                    text = text.Replace("[Improvement]", change.ToString("F2"));
                }
                else
                {
                    // For NextOwn, Improved already needs a list with a non-null PrevScore, so the
                    // 0 fallback is not reached on this path.
                    float prevScore = TargetHighScoreList.PrevScore ?? 0;
                    float improvement = Dir.rules.FinalScore - prevScore;
                    text = text.Replace("[Improvement]", improvement.ToString("F2"));
                }
            }

            if (Progressed && TargetHighScoreList != null)
            {
                // Gives the 1-based best rank of the local account's PublicId.
                text = text.Replace("[NewRank]", ((TargetHighScoreList.GetBestIndex(Dir.acco.PublicId) + 1).ToString()));
            }

            return text;
        }
    }
}
