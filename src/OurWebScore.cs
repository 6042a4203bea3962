using ElriNex;

/// <summary>
/// A score with the player's country, kept in its public data under "cc".
/// </summary>
public class OurWebScore : WebScore {
	public string CountryCode {
		get { return PubDataGetString("cc"); }
		set { PubDataSet("cc", value); }
	}
}
