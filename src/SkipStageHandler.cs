/*
 * Runs the level-skip popup shown before an endless run. OnSkip changes the skip count by its
 * argument and shows the level and a price of 50 coins per 4 levels. OnStartGame charges that
 * price from the save and starts the endless game, or opens the coin shop when coins fall short.
 * OnPopUp shows the popup only outside campaign, boss rush and web demo, which go straight to
 * their scene or game; OnCancel fades and shrinks it away.
 */
using UnityEngine;
using UnityEngine.UI;

public class SkipStageHandler : MonoBehaviour {

    private Text _levelText;
    private Text _cost;

    private int _skipped = 0;
	
	void Start () {
        _levelText = gameObject.transform.Find("Image").Find("Level").gameObject.GetComponent<Text>();
        _cost = gameObject.transform.Find("Image").Find("Coins").gameObject.GetComponent<Text>();
	}
	
	void Update () {
	
	}

    public void OnSkip(int i){
        _skipped += i;
        
        // The label never shows below 1, and the count itself is clamped to 0 only afterwards:
        // from 0, OnSkip(-1) shows 01 and leaves 0.
        _levelText.text = Mathf.Max(1, _skipped).ToString("D2");
        _skipped = Mathf.Max(0, _skipped);

        GameManager.Instance.SkippedLevels = Mathf.Max(0, _skipped);
        // The shown price can be fractional: 1 level shows 12.5.
        _cost.text = "" + ((_skipped / 4f) * 50);
    }

    public void OnStartGame(){
        // The charged price is truncated: 5 levels give 62.5 and charge 62.
        int cost = (int)((_skipped / 4f) * 50);

        // Nothing is charged when coins fall short.
        if(SaveManager.Instance.GetCoins() >= cost){
            SaveManager.Instance.AddCoins(-cost);

            if(cost != 0) {
                AnalyticsManager.Instance.LogShopBuy(AnalyticsManager.ShopSkipLevels, AnalyticsManager.Instance.LevelsLabel(_skipped),
                                                     cost);
            }

            GameObject.Find("Main Camera").GetComponent<UISceneHandler>().StartEndlessGameManager();
        } else {
            GameObject.Find("Main Camera").GetComponent<UISceneHandler>().BuyCoins();
        }
    }

    public void OnCancel(){
        LeanTween.color(gameObject.transform.Find("Blur").gameObject.GetComponent<RectTransform>(), 
                        Color.clear, 
                        0.2f);
        LeanTween.color(gameObject.transform.Find("Dim").gameObject.GetComponent<RectTransform>(), 
                        Color.clear, 
                        0.2f);
        LeanTween.scale(gameObject.transform.Find("Image").gameObject, 
                        Vector3.zero, 
                        0.2f).setOnComplete(() => {
                            gameObject.SetActive(false);
                        });
    }

    public void OnPopUp(){
        if(GameManager.Instance.Mode == GameMode.CAMPAIGN){
            GameObject.Find("Main Camera").GetComponent<UISceneHandler>().LoadNewSceneWithTransition("MapScreen");
        } else if(GameManager.Instance.Mode == GameMode.BOSSRUSH){
            GameObject.Find("Main Camera").GetComponent<UISceneHandler>().StartBossGameManager();
        } else if(GameManager.WebDemoMode){
            GameObject.Find("Main Camera").GetComponent<UISceneHandler>().StartEndlessGameManager();
        } else {
            gameObject.SetActive(true);
            
            GameObject blur = gameObject.transform.Find("Blur").gameObject;
            GameObject dim = gameObject.transform.Find("Dim").gameObject;
            GameObject image = gameObject.transform.Find("Image").gameObject;
            
            // Starts from clear colours and zero scale each time, so the popup always animates in
            // from hidden.
            blur.GetComponent<Image>().color = Color.clear;
            dim.GetComponent<Image>().color = Color.clear;
            
            GOMacros.SetScale(image, 0f, 0f, 0f);
            
            LeanTween.color(blur.GetComponent<RectTransform>(), 
                            Color.white, 
                            0.2f);
            LeanTween.color(dim.GetComponent<RectTransform>(), 
                            Color.white, 
                            0.2f);
            LeanTween.scale(image, 
                            new Vector3(1.0f, 1.0f, 1.0f), 
                            0.2f);
        }
    }
}
