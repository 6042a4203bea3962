/*
 * Abstract base for a game session controller. Subclasses supply turn, throw and flow logic; the
 * base treats the game as finished at zero throws left, reads the session score through a checked
 * wrapper, and decides when to offer incentive equipment.
 */
using ElriNex;

public abstract class GameController : UnityEngine.MonoBehaviour
{
	public float incentiveEquipmentOfferProbability = 0.2f;

	private AntiXiitFloat _sessionTotalScore;

	public abstract void StartGame ();

	public abstract bool IsGameOn {
		get;
	}

	public abstract bool IsCompetitorsTurn {
		get;
	}

	public abstract bool HandleFinalScore();

	public bool IsFinished {
		get {
			return ThrowsLeft == 0;
		}
	}

	public abstract void ContinueGameFlow(MenuController menu);

	public abstract void AbortGame();

	public abstract float SessionSuperSkillBonus {
		get;
	}

	public abstract int TurnNumber {
		get;
	}

	public abstract int ThrowsLeft {
		get;
	}

	public abstract OurPlayerAccount ActivePlayer {
		get;
	}

	public float SessionTotalScore
	{
		get
		{
			if (_sessionTotalScore == null)
			{
				return 0;
			}
			try
			{
				return _sessionTotalScore.ReadValue ();
			}
			catch (XiitException ex)
			{
				// A failed check is reported to the account and the stored score reset to zero.
				Dir.acco.AddXiit ("JavelinRules's session total score modified: " + ex.Message + ".");
				_sessionTotalScore = 0f;
				return 0;
			}
		}
		protected set
		{
			_sessionTotalScore = value;
		}
	}

	protected JavelinEquipment IncentiveOffer {
		get {
			float superSkillBonus = Dir.acco.GetSuperSkillBonus(Dir.gm.Now, Dir.gm.Now, true);
			// Needs server time, and a bonus of 50 when no flip is recorded, or 30 above the last
			// flip: last flip 50, bonus 75 fails, 80 passes.
			if (Dir.gm.ServerTime.HasValue && ((Dir.acco.LastIncentiveFlipSSB == 0.0f && superSkillBonus >= 50) || (Dir.acco.LastIncentiveFlipSSB != 0.0f && superSkillBonus - Dir.acco.LastIncentiveFlipSSB >= 30))) {
				Dir.acco.LastIncentiveFlipSSB = superSkillBonus;
				// Offers at the configured probability, or always once over 600 real seconds have
				// passed since the last offer.
				if (UnityEngine.Random.Range(0f, 1f) < this.incentiveEquipmentOfferProbability || (UnityEngine.Time.realtimeSinceStartup - Dir.acco.LastIncentiveOfferTime) > 600.0f) {
					Dir.acco.LastIncentiveOfferTime = UnityEngine.Time.realtimeSinceStartup;
					var availableEquipment = Dir.gm.AvailableIncentiveEquipment;
					// The offer time is already updated even when no equipment is available and
					// null is returned.
					if (availableEquipment.Count > 0) {
						return availableEquipment.RandomSelect();
					}
				}
			}
			return null;
		}
	}
}
