using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// A row of a top list: rank, flag, name and score of one entry.
/// </summary>
public class MenuTopsRowController : MonoBehaviour {
	public TextMeshProUGUI rankText;
	public TextMeshProUGUI nameText;
	public TextMeshProUGUI scoreText;
	public Image countryFlag;
	public string scoreFormat = "F2";

	protected int _rank;
	protected OurWebScore _entry;

	public virtual int Rank {
		get { return _rank; }
		set {
			_rank = value;
			rankText.text = (value + 1).ToString();
		}
	}

	public virtual OurWebScore Entry {
		get { return _entry; }
		set {
			_entry = value;
			countryFlag.sprite = PhocaFlags.GetCountryFlagSprite(value.CountryCode);
			countryFlag.enabled = countryFlag.sprite != null;
			nameText.text = value.playerName;
			scoreText.text = value.score.ToString(scoreFormat);
		}
	}
}
