using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from a fresh engine, a seeded Random, an empty PlayerPrefs folder of its own
/// and no game singletons.
/// </summary>
public abstract class EngineTest : IDisposable
{
    readonly string _prefsDir = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid().ToString("N"));

    protected EngineTest()
    {
        Environment.SetEnvironmentVariable("PLAYERPREFS_DIR", _prefsDir);
        UnityEngine.Debug.Echo = false;
        EngineHost.Reset(1234);
        ForgetSingletons();
    }

    /// <summary>A new start of the game: the saved prefs are read again, every singleton rebuilt.</summary>
    protected static void Restart()
    {
        PlayerPrefs.Reload();
        ForgetSingletons();
    }

    /// <summary>
    /// What the character screen's Play does for an endless run, with the Player's scenes; returns
    /// the leader once the level has started.
    /// </summary>
    protected static GameObject StartEndlessRun(int character)
    {
        SceneManager.sceneLoaded += (scene, mode) => Scenes.Build(scene.name);
        GameManager.Instance.SetStarter(character);
        GameManager.Instance.StartNewEndlessGame();
        for (int i = 0; i < 600 && !GameManager.Instance.GameStarted; i++)
        {
            EngineHost.Step(1f / 60f);
        }
        CloseAchievements();
        return GameObject.FindGameObjectWithTag("Player");
    }

    /// <summary>The achievements shown before a run open, and the player closes them.</summary>
    protected static void CloseAchievements()
    {
        GameObject popup = GameObject.Find("CanvasTransition").transform.Find("Popup/PreAchievements").gameObject;
        for (int i = 0; i < 600 && !popup.activeInHierarchy; i++)
        {
            EngineHost.Step(1f / 60f);
        }
        GameObject.Find("CanvasUI").GetComponent<PreAchievementsHandler>().ClosePopup();
    }

    static void ForgetSingletons()
    {
        foreach (Type t in typeof(GameManager).Assembly.GetTypes())
        {
            FieldInfo f = t.GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic);
            if (f != null && !t.ContainsGenericParameters) f.SetValue(null, null);
        }
    }

    public void Dispose()
    {
        if (Directory.Exists(_prefsDir)) Directory.Delete(_prefsDir, true);
    }
}
