using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

// Fetches all achievements and instantiates them into a scroll view

public class AchievementLoader : MonoBehaviour
{
    /// <summary>
    /// Ordered shows every visible achievement; Progress and Random show at most three.
    /// </summary>
    private enum SortType
    {
        ORDERED,
        PROGRESS,
        RANDOM
    }

    /// <summary>
    /// Set as an int so it can be picked in the inspector; values follow SortType order.
    /// </summary>
    public int SortingType = (int)SortType.ORDERED;
    
    // Scroll Content that will be populated
    GameObject _content;

	// Use this for initialization
	void Start ()
    {
        _content = gameObject.transform.Find("Viewport").Find("Content").gameObject;

        drawAchievements();
    }

    // This is called once when the scene is first loaded
    void drawAchievements()
    {
        // Need containers for achievements (the glowing things)
        Object achievementContainer = AssetManager.Instance.Load("UI/AchievementSlot");
        
        // Works on a copy, so sorting or dropping entries never changes the manager's own
        // dictionary.
        Dictionary<string, AchievementManager.AchievementData> orderedAchievements = new Dictionary<string, AchievementManager.AchievementData>(AchievementManager.Instance.GetAchievements());

        // Now order if necessary
        if (SortingType == (int)SortType.PROGRESS)
        {
            sortByProgress(ref orderedAchievements);
        }
        if (SortingType == (int)SortType.RANDOM)
        {
            sortByRandom(ref orderedAchievements);
        }

        int count = 0;
        // Create all achievement containers
        foreach (KeyValuePair<string, AchievementManager.AchievementData> kvp in orderedAchievements)
        {
            // Make sure we don't show hidden achievements
            if (kvp.Value.hidden)
                continue;

            GameObject container = (GameObject)Instantiate(achievementContainer);
            container.transform.SetParent(_content.transform);
            container.SetScale(1, 1, 1);

            // Update prefab with correct information
            AchievementManager.Instance.UpdatePrefab(container, kvp.Value.id);
            count++;

            // Only visible achievements are counted, so hidden ones don't use up the three slots.
            if (count == 3 && SortingType != (int)SortType.ORDERED)
                break;
        }

        // Without a frame timer, sometimes the render layer doesn't update before it's needed
        LeanTween.delayedCall(0.016f, () =>
            {
                // Runs after about one frame so the new slots exist before the film layer draws
                // them.
                gameObject.GetComponent<ScrollFilmLayer>().DrawItems();
            });
    }

    // Sorting function for achievements based on progress
    void sortByProgress(ref Dictionary<string, AchievementManager.AchievementData> original)
    {
        // Sorts by progress over the nearest tier, highest first. Example: 30 of 50 gives 0.6,
        // placed before 10 of 40 at 0.25.
        List<AchievementManager.AchievementData> orderedList = new List<AchievementManager.AchievementData>(original.Values);

        // Insert sort the ordered list
        for (int i = 0; i < orderedList.Count - 1; i++)
        {
            for (int j = i + 1; j > 0; j--)
            {
                float lastProgress = (float)orderedList[j - 1].progress / (float)orderedList[j - 1].nearestTier();
                float currentProgress = (float)orderedList[j].progress / (float)orderedList[j].nearestTier();

                if (lastProgress < currentProgress)
                {
                    // Swap
                    AchievementManager.AchievementData temp = orderedList[j - 1];
                    orderedList[j - 1] = orderedList[j];
                    orderedList[j] = temp;
                }
            }
        }

        // Now go and edit dictionary
        original.Clear();
        foreach (AchievementManager.AchievementData ach in orderedList)
        {
            original.Add(ach.id, ach);
        }
    }

    // Shuffles achievements by swapping neighbours with a 50/50 chance
    void sortByRandom(ref Dictionary<string, AchievementManager.AchievementData> original)
    {
        List<AchievementManager.AchievementData> orderedList = new List<AchievementManager.AchievementData>(original.Values);

        // Walk the list like an insert sort, swap at random
        for (int i = 0; i < orderedList.Count - 1; i++)
        {
            for (int j = i + 1; j > 0; j--)
            {
                // Every swap is a coin flip, so the result is not a uniform shuffle.
                if (Random.Range(0f, 1f) < 0.5f)
                {
                    // Swap
                    AchievementManager.AchievementData temp = orderedList[j - 1];
                    orderedList[j - 1] = orderedList[j];
                    orderedList[j] = temp;
                }
            }
        }

        // Now go and edit dictionary, completed achievements are left out
        original.Clear();
        foreach (AchievementManager.AchievementData ach in orderedList)
        {
            // Achievements at their last tier are dropped, so Random only shows unfinished ones.
            if (ach.progress >= ach.nearestTier())
            {
                Debug.Log(ach.progress + " / " + ach.nearestTier());
                continue;
            }

            original.Add(ach.id, ach);
        }
    }
	
	// Update is called once per frame
	void Update () {
	
	}
}
