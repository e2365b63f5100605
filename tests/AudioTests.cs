/*
 * Drives AudioManager on a bare camera, and a GenericButton, through the engine host. The tests
 * check that background music loops at the volume given, that one-shot effects are recorded on the
 * camera's sources, and that ToggleSound stops the music, zeroes the listener, drops effects and
 * persists the setting across a Restart. Every helper looks the camera up by the name "Main
 * Camera", so BuildPlayScene must run before Music or EffectsPlayed are called.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>J17: music, effects, the sound setting and the button click.</summary>
public class AudioTests : EngineTest
{
    /// <summary>A play scene's camera with its AudioManager, started.</summary>
    static AudioManager BuildPlayScene()
    {
        // The manager sits on the camera object itself, which is why the helpers read AudioSources
        // from "Main Camera".
        GameObject camera = new GameObject("Main Camera", typeof(Camera), typeof(AudioManager));
        camera.tag = "MainCamera";
        // One step is taken before Instance is read, so the summary's "started" manager is what
        // the tests get.
        EngineHost.Step(0.01f);
        return AudioManager.Instance;
    }

    static AudioClip Clip(string path) { return (AudioClip)AssetManager.Instance.Load(path); }

    /// <summary>
    /// Single demands exactly one source holding the music clip, so the test fails if the clip ends
    /// up on none or on two.
    /// </summary>
    static AudioSource Music() { return GameObject.Find("Main Camera").GetComponents<AudioSource>().Single(s => s.clip == Clip("Audio/sample03")); }

    static int EffectsPlayed(string path)
    {
        // Sums every recorded play of the clip over all the camera's sources, so it does not
        // matter which source took it; e.g. one play before muting and one after unmuting gives 2.
        return GameObject.Find("Main Camera").GetComponents<AudioSource>().Sum(s => s.Played.Count(c => c == Clip(path)));
    }

    [Fact]
    public void MusicAndEffectsPlayAndTheSoundButtonMutesThem()
    {
        BuildPlayScene();
        // As GameManager.OnSceneStart and a coin pickup call it.
        AudioManager.Instance.PlayBackground(Clip("Audio/sample03"), 0.5f);
        AudioManager.Instance.PlayOneShot(Clip("Audio/coins"));
        Assert.True(Music().isPlaying);
        Assert.True(Music().loop);
        Assert.Equal(0.5f, Music().volume);
        Assert.Equal(1, EffectsPlayed("Audio/coins"));

        // The pause menu's sound button.
        AudioManager.Instance.ToggleSound();
        Assert.False(Music().isPlaying);
        Assert.Equal(0f, AudioListener.volume);
        Assert.False(SaveManager.Instance.GetAudioOn());
        // Played while muted, the effect is not recorded: the count stays at 1.
        AudioManager.Instance.PlayOneShot(Clip("Audio/coins"));
        Assert.Equal(1, EffectsPlayed("Audio/coins"));

        AudioManager.Instance.ToggleSound();
        Assert.True(Music().isPlaying);
        Assert.Equal(1f, AudioListener.volume);
        AudioManager.Instance.PlayOneShot(Clip("Audio/coins"));
        Assert.Equal(2, EffectsPlayed("Audio/coins"));
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void SoundLeftOffStaysOffAtTheNextStartUntilTurnedOn()
    {
        // The off setting is saved and the engine restarted, so the manager built next starts from
        // the stored value.
        SaveManager.Instance.SetAudioOn(false);
        PlayerPrefs.Save();
        Restart();

        BuildPlayScene();
        Assert.Equal(0f, AudioListener.volume);
        AudioManager.Instance.PlayBackground(Clip("Audio/sample03"), 0.5f);
        AudioManager.Instance.PlayOneShot(Clip("Audio/coins"));
        Assert.False(Music().isPlaying);
        // Neither the music nor the effect started while the listener was at 0.
        Assert.Equal(0, EffectsPlayed("Audio/coins"));

        // Turned on later, the music starts as PlayBackground would have started it.
        AudioManager.Instance.ToggleSound();
        Assert.True(Music().isPlaying);
        Assert.True(Music().loop);
        Assert.Equal(0.5f, Music().volume);
        Assert.Equal(1f, AudioListener.volume);

        PlayerPrefs.Save();
        Restart();
        Assert.True(SaveManager.Instance.GetAudioOn());
    }

    [Fact]
    public void PressingAButtonPlaysTheClickAndScalesIt()
    {
        GameObject button = new GameObject("Play", typeof(Image), typeof(Button), typeof(GenericButton));
        EngineHost.Step(0.01f);
        // Read after the step, so the trigger the button uses already exists.
        EventTrigger trigger = button.GetComponent<EventTrigger>();

        trigger.Raise(EventTriggerType.PointerDown, new PointerEventData());
        EngineHost.Run(0.2f);
        // The click is recorded on the AudioSource of the button's own object, under the clip name
        // "target".
        Assert.Equal(new[] { "target" }, button.GetComponent<AudioSource>().Played.Select(c => c.name));
        // Compared to three decimals: 0.2 s after the press the button has grown to 1.05.
        Assert.Equal(1.05f, button.transform.localScale.x, 3);

        trigger.Raise(EventTriggerType.PointerUp, new PointerEventData());
        EngineHost.Run(0.2f);
        // Released, it returns to scale 1 within 0.2 s.
        Assert.Equal(1f, button.transform.localScale.x, 3);
        Assert.Empty(EngineHost.Exceptions);
    }
}
