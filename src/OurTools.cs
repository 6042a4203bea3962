using System;

public static class OurTools {
	/// <summary>
	/// The text of key in the current language, with {0}, {1}... replaced by the arguments; the
	/// key itself when it has no text.
	/// </summary>
	public static string Translate(string key, params object[] args) {
		string text = Dir.lm != null ? Dir.lm.GetText(key) : null;
		if (text == null) {
			return key;
		}
		return args.Length == 0 ? text : string.Format(text, args);
	}

	/// <summary>
	/// A time span in its two largest units, such as "2d 5h", "5h 3m" or "3m 20s".
	/// </summary>
	public static string FormatTimespanShort(TimeSpan ts) {
		if (ts.TotalDays >= 1) {
			return (int)ts.TotalDays + "d " + ts.Hours + "h";
		}
		if (ts.TotalHours >= 1) {
			return ts.Hours + "h " + ts.Minutes + "m";
		}
		return ts.Minutes + "m " + ts.Seconds + "s";
	}
}
