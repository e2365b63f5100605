/*
 * Rewraps a Text's original content into lines of about CharsPerLine characters. Some lines are
 * padded with extra spaces between words. Start tries widths 28, 29 and 30 and keeps the wrapping
 * with the lowest badness. Badness sums the cube of each line's shortfall from the width.
 * _prevBadness persists across these calls, so the text is replaced only when a later width scores
 * lower.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class UITextJustify : MonoBehaviour {

	Text _text;

	string _originalText;
	public int CharsPerLine = 30;

	float _prevBadness = 99999f;

	void Awake() {

		_text = gameObject.GetComponent<Text>();
		_originalText = _text.text;

	}

	int averageLength(List<string> words) {
		int length = 0;
		foreach (string word in words) {
			length += word.Length;
		}
		// Integer average. It is called only with non-empty lines, since an empty list would
		// divide by zero.
		int average = length / words.Count;
		return average;
	}

	int totalLength(List<string> words) {
		int length = 0;
		foreach (string word in words) {
			length += word.Length;
		}
		// Counts one separating space per word.
		int total = length + words.Count;
		return total;
	}

	void Start() {
		
		// Overwrites the inspector value, and CharsPerLine ends at 30 whichever width won.
		CharsPerLine = 28;
		justify();
		CharsPerLine = 29;
		justify();
		CharsPerLine = 30;
		justify();

	}

	void Update() {
		
	}

	void justify() {
		
		float badness = 0f;

		string output = "";

		List<string> oParas = new List<string>(_originalText.Split('\n'));

		foreach (string para in oParas) {

			List<string> inputWords = new List<string>(para.Split(new string[] { " " }, System.StringSplitOptions.RemoveEmptyEntries));

			int oWhere = 0;
			while (inputWords.Count > 0) {

				List<string> lineWords = new List<string>();

				int lengthUsed = 0;
				string justifiedLine = "";

				// The first word is always taken, even if it is longer than the width. For
				// example, with width 10 and words abc def ghij, abc uses 4 and def reaches 8.
				// Then 8 + 4 is not below 10, so ghij starts the next line.
				while (inputWords.Count > 0 && (lineWords.Count == 0 || lengthUsed + inputWords[0].Length < CharsPerLine)) {
					lineWords.Add(inputWords[0]);
					lengthUsed += inputWords[0].Length + 1;
					inputWords.RemoveAt(0);
				}

				oWhere += lengthUsed;

				// lengthUsed is letters plus word count, so this works out to CharsPerLine minus
				// the letters: the number of spaces needed to fill the line.
				int toAdd = CharsPerLine - lengthUsed + lineWords.Count;

				int wPos = 0;

				// Builds the line from the last word backward. Padding spaces are prepended to the
				// tail built so far, which widens the gap before that word.
				for (int i = lineWords.Count - 1; i >= 0; i--) {

					if (i == 0) {
						justifiedLine = lineWords[i] + justifiedLine;
					} else {
						justifiedLine = " " + lineWords[i] + justifiedLine;

						//Switch to increase the wPos
						if (para.Length - oWhere > CharsPerLine * 0.33f && i != 0) {
							int toAddPerSpace = toAdd / lineWords.Count;
							for (int j = 0; j < toAddPerSpace && totalLength(lineWords) + wPos < CharsPerLine - averageLength(lineWords) / 2; j++) {
								wPos++;
								justifiedLine = " " + justifiedLine;
							}
						}
					}

				}

				// Cubing keeps the sign, so lines longer than the width lower the badness.
				badness += Mathf.Pow(CharsPerLine - justifiedLine.Length, 3f);
				output += justifiedLine + "\n";

			}
			// An empty paragraph yields no lines from the loop, so its blank line is added here to
			// keep paragraph breaks.
			if (para.Length == 0) {
				output += "\n";
			}
		}

		if (_prevBadness > badness) {
			_prevBadness = badness;
			Debug.Log(CharsPerLine + " " + badness);
			_text.text = output;
		}
				
	}
}
