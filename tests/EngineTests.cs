using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The engine behaviours the game's jobs rest on.</summary>
public class EngineTests : EngineTest
{
    class Probe : MonoBehaviour
    {
        public GameObject Child;
        public List<string> Log = new List<string>();
        void Awake() { Log.Add("Awake"); }
        void Start() { Log.Add("Start"); }
        public IEnumerator Wait(float seconds)
        {
            yield return new WaitForSeconds(seconds);
            Log.Add("Waited");
        }
    }

    [Fact]
    public void ADestroyedObjectEqualsNullAtTheEndOfTheFrame()
    {
        GameObject go = new GameObject("Doomed");
        Probe probe = go.AddComponent<Probe>();
        Object.Destroy(go);
        Assert.True(go != null);
        EngineHost.Step(0.02f);
        Assert.True(go == null);
        Assert.False(probe);
        Assert.Null(GameObject.Find("Doomed"));
    }

    [Fact]
    public void AnInstantiatedCopyIsIndependentAndPointsIntoItself()
    {
        GameObject original = new GameObject("Original");
        GameObject child = new GameObject("Part");
        child.transform.SetParent(original.transform);
        Probe probe = original.AddComponent<Probe>();
        probe.Child = child;
        probe.Log.Clear();

        GameObject copy = (GameObject)Object.Instantiate(original, new Vector3(3, 0, 0), Quaternion.identity);
        Probe copied = copy.GetComponent<Probe>();
        Assert.Equal("Original(Clone)", copy.name);
        Assert.Same(copy.transform.Find("Part").gameObject, copied.Child);
        Assert.Equal(new[] { "Awake" }, copied.Log.ToArray());
        copied.Log.Add("changed");
        copy.transform.Find("Part").name = "Renamed";
        Assert.Empty(probe.Log);
        Assert.NotNull(original.transform.Find("Part"));
        Assert.Equal(0f, original.transform.position.x);
    }

    [Fact]
    public void WaitForSecondsFollowsTimeScale()
    {
        Probe probe = new GameObject("Waiter").AddComponent<Probe>();
        Time.timeScale = 0.5f;
        probe.StartCoroutine(probe.Wait(1f));
        EngineHost.Run(1.5f, 0.05f);
        Assert.DoesNotContain("Waited", probe.Log);
        EngineHost.Run(0.6f, 0.05f);
        Assert.Contains("Waited", probe.Log);
    }

    [Fact]
    public void LoadSceneKeepsOnlyTheDontDestroyOnLoadRoots()
    {
        GameObject kept = new GameObject("Kept");
        GameObject.DontDestroyOnLoad(kept);
        GameObject dropped = new GameObject("Dropped");
        string loaded = null;
        SceneManager.sceneLoaded += (scene, mode) => loaded = scene.name;
        SceneManager.LoadScene("Next");
        EngineHost.Step(0.02f);
        Assert.Equal("Next", loaded);
        Assert.Equal("Next", SceneManager.GetActiveScene().name);
        Assert.True(kept != null);
        Assert.True(dropped == null);
    }
}
