/*
 * A single shared helper that converts strings to and from Base64 over their UTF-16
 * (Encoding.Unicode) bytes; an empty input gives an empty output in both directions.
 */
using System;
using System.Text;

public class PrefUtils {

	private static PrefUtils instance = new PrefUtils();

	private PrefUtils() {
	}

	public static PrefUtils Instance {
		get {
			return instance;
		}
	}

	public string toBase64(string text) {
		if (!string.Empty.Equals(text)) {
			return Convert.ToBase64String(Encoding.Unicode.GetBytes(text));
		}
		return string.Empty;
	}

	public string toPlainText(string text) {
		if (!string.Empty.Equals(text)) {
			return Encoding.Unicode.GetString(Convert.FromBase64String(text));
		}
		return string.Empty;
	}
}
