using UnityEngine;
using UnityEngine.UI;

public class MainMenuScores : MonoBehaviour {

	// Use this for initialization
	void Start () {
        // The score is zero-padded to six digits. 1234 shows as 001234.
        gameObject.transform.Find("High").GetComponent<Text>().text = "BEST SCORE:\nLVL " + SaveManager.Instance.GetHighLvlEndless() +
                                                     " - " + SaveManager.Instance.GetHighScoreEndless().ToString("D6");
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
