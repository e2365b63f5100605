/*
 * Shows the campaign level popup, either mid-level or, with end set, as the level result. It
 * records the level's best score and star rating in SagaMapManager's sector data and saves that
 * data. Start caches the popup root and GamePauseHandler and counts a play. _continues counts
 * OnContinue calls in this scene and lowers the star rating. OpenPopup fills the panel and resets
 * all three stars to empty; only when end is true does it call UpdateStars and show Next, and then
 * it calls SaveSectors. OnRestart and OnNextLevel shrink the popup, unpause and hand control to
 * GameManager.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PostStoryHandler : MonoBehaviour
{
    private GameObject _lastUnit;
    private GameObject _popup;
    private GamePauseHandler _pauseHandler;
    private int _currentStars = 0;
    private int _continues = 0;

    // Use this for initialization
    private void Start()
    {
        _popup = GameObject.Find("CanvasTransition").transform.Find("Popup").gameObject;
        _pauseHandler = GameObject.Find("CanvasUI").GetComponent<GamePauseHandler>();
        _continues = 0;
        SaveManager.Instance.SetRatingPlays(SaveManager.Instance.GetRatingPlays() + 1);
    }

    // Update is called once per frame
    private void Update()
    {
    }

    /// <summary>
    /// Stars start at 1, gain one if the level was finished without continues, and gain one more if
    /// no object tagged "Rescue" remains. For example, one continue with no Rescue objects left
    /// gives 2 stars, so images "1" and "2" are filled.
    /// </summary>
    private void UpdateStars()
    {
        _currentStars = 1;
        if (_continues == 0)
        {
            _currentStars++;
        }

        GameObject[] rescues = GameObject.FindGameObjectsWithTag("Rescue");
        if (rescues.Length == 0)
        {
            _currentStars++;
        }

        for (int ii = 0; ii < _currentStars; ii++)
        {
            string key = "" + (ii + 1);
            _popup.transform.Find("PostStoryPopup").Find(key).gameObject.GetComponent<Image>().sprite = AssetManager.Instance.LoadSprite("UI/Version4/icon_star_full");
        }

        // Sector and level numbers are 1-based, hence the minus one on each index.
        SagaMapManager.SectorData sData = SagaMapManager.Instance.Sectors[GameManager.Instance.CurrentSector - 1];
        SagaMapManager.LevelData data = sData.levels[GameManager.Instance.CurrentLevel - 1];
        // Both values keep the maximum seen, so a weaker replay never lowers the stored stars or
        // score.
        if (data.stars < _currentStars)
        {
            data.stars = _currentStars;
        }
        if (data.score < GameManager.Instance.CurrentScore)
        {
            data.score = GameManager.Instance.CurrentScore;
        }
        // Assigning the modified copies back into both arrays makes the change reach
        // SagaMapManager's stored data even if these types are copied on read.
        sData.levels[GameManager.Instance.CurrentLevel - 1] = data;
        SagaMapManager.Instance.Sectors[GameManager.Instance.CurrentSector - 1] = sData;
    }

    public void OpenPopup(GameObject lastAlien, bool end = false)
    {
        _lastUnit = lastAlien;
        if(_lastUnit != null)
        {
            _lastUnit.GetComponent<CharControl>().ReleaseInput();
        }

        _popup.transform.Find("PowerUpPopup").gameObject.SetActive(false);
        _popup.transform.Find("PausePopup").gameObject.SetActive(false);
        _popup.transform.Find("GameOverPopup").gameObject.SetActive(false);
        _popup.transform.Find("PostStoryPopup").gameObject.SetActive(true);
        _popup.transform.Find("PreAchievements").gameObject.SetActive(false);

        SagaMapManager.SectorData sData = SagaMapManager.Instance.Sectors[GameManager.Instance.CurrentSector - 1];
        SagaMapManager.LevelData data = sData.levels[GameManager.Instance.CurrentLevel - 1];

        // Shows "sector - level", e.g. "2 - 5".
        _popup.transform.Find("PostStoryPopup").Find("Score").Find("Level").gameObject.GetComponent<Text>().text = "" + GameManager.Instance.CurrentSector + " - " + GameManager.Instance.CurrentLevel;
        _popup.transform.Find("PostStoryPopup").Find("Score").Find("Coins").gameObject.GetComponent<Text>().text = "" + GameManager.Instance.CurrentScore.ToString("D6");

        _popup.transform.Find("PostStoryPopup").Find("Best").Find("Level").gameObject.GetComponent<Text>().text = "" + GameManager.Instance.CurrentSector + " - " + GameManager.Instance.CurrentLevel;
        // The high score is applied before the best row reads data.score, so this run shows there
        // if it beat the old best.
        data.setHighScore(GameManager.Instance.CurrentScore);
        _popup.transform.Find("PostStoryPopup").Find("Best").Find("Coins").gameObject.GetComponent<Text>().text = "" + data.score.ToString("D6");

        if (GameManager.Instance.CoinMultiplier > 0) {
            Text fbtext = _popup.transform.Find ("PostStoryPopup").Find ("Score").Find ("Coins").gameObject.GetComponent<Text>();
            fbtext.text = fbtext.text+" + "+((int)(GameManager.Instance.CurrentScore*GameManager.Instance.CoinMultiplier*0.15f));
        }

        // This write-back must come before UpdateStars, which re-reads the level from Sectors and
        // would otherwise overwrite the new score with a stale copy.
        sData.levels[GameManager.Instance.CurrentLevel - 1] = data;
        SagaMapManager.Instance.Sectors[GameManager.Instance.CurrentSector - 1] = sData;

        // All three stars are reset on every open so stars from an earlier open do not linger;
        // only the end case fills them again.
        _popup.transform.Find("PostStoryPopup").Find("1").gameObject.GetComponent<Image>().sprite = AssetManager.Instance.LoadSprite("UI/Version4/icon_star_empty");
        _popup.transform.Find("PostStoryPopup").Find("2").gameObject.GetComponent<Image>().sprite = AssetManager.Instance.LoadSprite("UI/Version4/icon_star_empty");
        _popup.transform.Find("PostStoryPopup").Find("3").gameObject.GetComponent<Image>().sprite = AssetManager.Instance.LoadSprite("UI/Version4/icon_star_empty");
        if (end == true)
        {
            UpdateStars();
            // End-of-level layout: Quit and Restart move to make room for the Next button.
            _popup.transform.Find("PostStoryPopup").Find("Quit").gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(-120, -280);
            _popup.transform.Find("PostStoryPopup").Find("Restart").gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -280);
            _popup.transform.Find("PostStoryPopup").Find("Next").gameObject.SetActive(true);
        }
        // Saved after UpdateStars, so a finished level's stars are stored with it.
        SagaMapManager.Instance.SaveSectors();

        _pauseHandler.PauseGameTime(true);
        _popup.SetActive(true);

        GOMacros.SetScale(_popup.transform.Find("PostStoryPopup").gameObject, 0.0f, 0.0f, 0.0f);
        LeanTween.scale(_popup.transform.Find("PostStoryPopup").gameObject, new Vector3(1.0f, 1.0f, 1.0f), 0.15f);
    }

    /// <summary>
    /// Only shrinks the panel. It neither deactivates the popup root nor unpauses, so callers
    /// unpause themselves.
    /// </summary>
    public void ClosePopup()
    {
        LeanTween.scale(_popup.transform.Find("PostStoryPopup").gameObject, new Vector3(0.0f, 0.0f, 0.0f), 0.15f);
    }

    public void OnContinue(GameObject lastAlien)
    {
        _lastUnit = lastAlien;
        if(_lastUnit != null)
        {
            _lastUnit.GetComponent<CharControl>().ReleaseInput();
        }
        
        _pauseHandler.PauseGameTime(false);
        GameObject.Find("Main Camera").GetComponent<CameraTarget>().ResetCamera(GameManager.Instance.LastCheckpoint);
        // Each continue costs the no-continue star in UpdateStars.
        _continues++;

        GOMacros.SetScale(_lastUnit, 1.0f, 1.0f, 1.0f);
        _lastUnit.GetComponent<Entity>().ResetEntity();

        _lastUnit.GetComponent<CollisionControl2D>().setUseGravity(true);
        _lastUnit.transform.position = GameManager.Instance.LastCheckpoint;
    }

    public void OnRestart()
    {
        ClosePopup();
        _pauseHandler.PauseGameTime(false);
        GameManager.Instance.RestartCampaignLevel();
    }

    public void OnNextLevel()
    {
        // Campaign levels are updated before the popup closes and the next level loads.
        GameManager.Instance.UpdateCampaignLevels();
        ClosePopup();
        _pauseHandler.PauseGameTime(false);
        GameManager.Instance.NextCampaignLevel();
    }
}
