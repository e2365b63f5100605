/*
 * Checks that each alien's DragonBones rig is loaded from its character's folder and follows the
 * state names CharControl asks for. It also checks that a DragonBonesSprite mirrors its
 * SpriteRenderer and is advanced by the DragonBonesManager clock on the camera, stopping while
 * unseen. Armature reads the private _dbArmature field by reflection, so that Animation can report
 * which animation last played.
 */
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>J32 character rigs: DragonBonesFactory, DragonBonesSprite and DragonBonesManager's clock.</summary>
public class RigTests : EngineTest
{
    /// <summary>
    /// Indexed by the number passed to CreateAlien: character i loads
    /// Sprites/Aliens/&lt;name&gt;/DragonBones, and its armature bears that name.
    /// </summary>
    static readonly string[] Rigs = { "Eddie", "Rifle", "Missile", "Tank", "Sniper", "Energy", "Bomb", "Buzz", "Geist", "Razor", "Fire", "Tron" };

    static DragonBones.Armature Armature(DragonBonesSprite rig)
    {
        return (DragonBones.Armature)typeof(DragonBonesSprite).GetField("_dbArmature", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(rig);
    }

    static DragonBones.Animation Animation(DragonBonesSprite rig) { return Armature(rig).getAnimation(); }

    static DragonBonesSprite RigOf(GameObject alien)
    {
        return alien.transform.Find("HeadRotation/PlayerSprite").GetComponent<DragonBonesSprite>();
    }

    [Fact]
    public void EachCharacterGetsItsRigAndTheAliensRunJumpAndShootReachIt()
    {
        GameObject leader = StartEndlessRun(0);
        CharControl control = leader.GetComponent<CharControl>();
        DragonBones.Animation playing = Animation(RigOf(leader));
        EngineHost.Run(0.1f);
        Assert.Equal("idle", playing.lastAnimationName);
        // State names map to rig animations: Walk to run, Jump to jump and Shoot to shoot.
        control.AnimateSpriteState("Walk");
        Assert.Equal("run", playing.lastAnimationName);
        control.AnimateSpriteState("Jump");
        Assert.Equal("jump", playing.lastAnimationName);
        // What a weapon does as its bullet leaves (modifyBullet); a shot is not cut short.
        control.AnimateSpriteState("Shoot");
        // A Walk right after Shoot leaves shoot playing. Once 0.3 s has passed, Walk takes over.
        control.AnimateSpriteState("Walk");
        Assert.Equal("shoot", playing.lastAnimationName);
        EngineHost.Run(0.3f);
        control.AnimateSpriteState("Walk");
        Assert.Equal("run", playing.lastAnimationName);

        for (int i = 0; i < 12; i++)
        {
            // Squad members join as the power-up screen adds them.
            GameObject alien = GameManager.Instance.CreateAlien(i);
            alien.SetActive(true);
            DragonBonesSprite rig = RigOf(alien);
            Assert.Equal("Sprites/Aliens/" + Rigs[i] + "/DragonBones", rig.DragonBonesPath);
            Assert.Equal(Rigs[i], Armature(rig).name);
            Assert.NotNull(rig.transform.Find("Armature"));
            alien.GetComponent<CharControl>().AnimateSpriteState("Walk");
            Assert.Equal("run", Animation(rig).lastAnimationName);
        }
        Assert.DoesNotContain(EngineHost.Exceptions, e => e.StackTrace.Contains("DragonBones") || e.StackTrace.Contains("Animator"));
    }

    [Fact]
    public void ARigMirrorsItsSpriteRunsOnTheClockAndLeavesItWhileUnseen()
    {
        // A bare camera with DragonBonesManager supplies both the clock and the view that decides
        // whether the rig is seen.
        GameObject cam = new GameObject("Main Camera", typeof(Camera), typeof(DragonBonesManager));
        cam.tag = "MainCamera";
        cam.transform.position = new Vector3(0, 0, -10);
        GameObject drone = new GameObject("Drone");
        // The drone stays inactive while its components, path and scale are set, and is activated
        // only after.
        drone.SetActive(false);
        SpriteRenderer sprite = drone.AddComponent<SpriteRenderer>();
        Animator animator = drone.AddComponent<Animator>();
        DragonBonesSprite rig = drone.AddComponent<DragonBonesSprite>();
        rig.DragonBonesPath = "Sprites/Aliens/Bomb/DragonBones";
        rig.Scale = new Vector3(0.5f, 0.5f, 0);
        drone.SetActive(true);

        sprite.flipX = true;
        sprite.color = Color.red;
        sprite.sortingLayerName = "Characters";
        sprite.sortingOrder = 3;
        rig.PlayAnimationLoop("hover");
        EngineHost.Run(0.5f);
        Transform armature = drone.transform.Find("Armature");
        Renderer drawn = armature.GetComponent<Renderer>();
        // flipX on the sprite becomes a negative x scale on the armature, so 0.5 becomes -0.5.
        // Colour and sorting are copied as well.
        Assert.Equal(-0.5f, armature.localScale.x);
        Assert.Equal(Color.red, drawn.material.color);
        Assert.Equal("Characters", drawn.sortingLayerName);
        Assert.Equal(3, drawn.sortingOrder);

        DragonBones.AnimationState hover = Animation(rig).lastAnimationState;
        // Half a second on the clock puts the looping state 0.5 s in. Asking for the same loop
        // keeps that state, while PlayAnimation starts a new one at 0.
        Assert.Equal(0.5f, hover.currentTime, 3);
        rig.PlayAnimationLoop("hover");
        Assert.Same(hover, Animation(rig).lastAnimationState);
        rig.PlayAnimation("hover");
        hover = Animation(rig).lastAnimationState;
        Assert.Equal(0f, hover.currentTime);

        // Out of sight for a second it leaves the clock, and its animator stops with it.
        drone.transform.position = new Vector3(100, 0, 0);
        // Still enabled at 0.9 s and stopped by 1.1 s, so the cutoff falls near one second unseen.
        EngineHost.Run(0.9f);
        Assert.True(animator.enabled);
        EngineHost.Run(0.2f);
        float frozen = hover.currentTime;
        EngineHost.Run(1f);
        Assert.Equal(frozen, hover.currentTime);
        Assert.False(animator.enabled);
        drone.transform.position = Vector3.zero;
        // Back in view, the rig is advanced again within 0.1 s and its animator is switched back
        // on.
        EngineHost.Run(0.1f);
        Assert.True(hover.currentTime > frozen);
        Assert.True(animator.enabled);

        // A player is never taken off.
        drone.tag = "Player";
        drone.transform.position = new Vector3(100, 0, 0);
        EngineHost.Run(2f);
        Assert.True(animator.enabled);
    }
}
