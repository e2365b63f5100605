using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class DialogBoxHandler : MonoBehaviour {

    private GameObject _textObject;
    private GameObject _box;

    private List<string> _allText;
    private int _currentText;

	/// <summary>
	/// Awake runs inside Instantiate, before CreateDialog sets the message, so the text is paged in
	/// Start.
	/// </summary>
	void Awake() {
        _box = gameObject.transform.Find("Box").gameObject;

        _allText = new List<string>();

        _textObject = _box.transform.Find("Text").gameObject;
        
    }

    /// <summary>
    /// The arrow bobs between y 30 and 35 every 0.5 s, using the same paired-delegate loop as the
    /// character display.
    /// </summary>
    void Start() {
        splitText(45, 3);
        _textObject.GetComponent<Text>().text = _allText[0];
        OpenPopup();

        GameObject arrow = gameObject.transform.Find("Box").Find("Arrow").gameObject;
        System.Action up = delegate () {
        };
        System.Action down = delegate () {
        };
        up = delegate () {
            LeanTween.move(arrow.GetComponent<RectTransform>(), new Vector3(-35, 30.0f, 0.0f), 0.5f).setEase(LeanTweenType.easeOutSine).setOnComplete(down);
        };
        down = delegate () {
            LeanTween.move(arrow.GetComponent<RectTransform>(), new Vector3(-35, 35.0f, 0.0f), 0.5f).setEase(LeanTweenType.easeOutSine).setOnComplete(up);
        };
        up();
    }
	
	void Update() {
	
	}

    /// <summary>
    /// Pages words into lines under chars characters and pages of lines lines. Each line starts
    /// with a space. A single word as long as the limit still goes on its own line, since an empty
    /// line always takes the first word. Empty text yields no pages, and Start's _allText[0] then throws.
    /// </summary>
    private void splitText(int chars, int lines) {
        int maxChars = chars;
        int maxLines = lines;
        List<string> allWords = new List<string>(_textObject.GetComponent<Text>().text.Split(new string[] { " " }, System.StringSplitOptions.RemoveEmptyEntries));
        List<string> textLines = new List<string>();

        string page = "";

        while(allWords.Count > 0) {
            string tempText = "";
            while(allWords.Count > 0 && (tempText.Length == 0 || tempText.Length + allWords[0].Length < maxChars)) {
                tempText = tempText + " " + allWords[0];
                allWords.RemoveAt(0);
            }
            textLines.Add(tempText);
            if(textLines.Count == maxLines) {
                page = "";
                for(int i = 0; i < maxLines; i++) {
                    page += textLines[i];
                    if(i < maxLines - 1) {
                        page += "\n";
                    }
                }
                textLines.Clear();
                textLines.TrimExcess();
                _allText.Add(page);
                Debug.Log(page);
            }
        }

        // Leftover lines form a shorter last page; with 2 of 3 lines, both get a trailing newline.
        if(textLines.Count > 0) {
            page = "";
            for(int i = 0; i < textLines.Count; i++) {
                page += textLines[i];
                if(i < maxLines - 1) {
                    page += "\n";
                }
            }
            textLines.Clear();
            textLines.TrimExcess();
            _allText.Add(page);
            Debug.Log(page);
        }

        _currentText = 0;
    }


    public void OpenPopup() {
        GOMacros.SetScale(_box, 0, 0, 0);
        LeanTween.scale(_box, new Vector3(1, 1, 1), 0.15f);
    }

    /// <summary>
    /// Unload runs before Destroy so the next queued dialog is shown or play resumes.
    /// </summary>
    public void ClosePopup() {
        LeanTween.scale(_box, new Vector3(0, 0, 0), 0.15f).setOnComplete(delegate() {
            DialogManager.Instance.Unload(gameObject);
            Destroy(gameObject);
        });
    }

    public void AdvanceText() {
        _currentText++;
        if(_currentText < _allText.Count) {
            _textObject.GetComponent<Text>().text = _allText[_currentText];
        } else {
            ClosePopup();
        }
    }
}
