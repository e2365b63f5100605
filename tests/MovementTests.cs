/*
 * Drives the leader alien and bare CollisionControl2D bodies through stepped frames. It checks
 * speeds, positions, contacts and animation states against numbers worked out from the walk and
 * jump settings. The constructor builds the scene with AlienStage and lets the leader settle for
 * 0.2 s, so each test starts with it standing at x 0 on the floor. Input is faked through Input
 * keys, mouse and touches, or the on-screen pad's EventTriggers, before EngineHost advances time.
 * AlienStage.Build must run before Alien or Leader, because those look up GameStage, the camera
 * and the Power List by name. Most tests end by checking that no frame threw.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

/// <summary>J19: the leader walks, jumps, glides and jumps off walls; CollisionControl2D moves bodies.</summary>
public class MovementTests : EngineTest
{
    /// <summary>
    /// The leader and its two components are fetched in the constructor and used by the test
    /// methods.
    /// </summary>
    readonly GameObject _alien;
    readonly CharControl _control;
    readonly CollisionControl2D _body;

    public MovementTests()
    {
        AlienStage.Build();
        _alien = AlienStage.Leader(0);
        _control = _alien.GetComponent<CharControl>();
        _body = _alien.GetComponent<CollisionControl2D>();
        // A fifth of a second lets the leader land. Its resting y of 0.1 is the zero that Rise
        // measures from.
        EngineHost.Run(0.2f);
    }

    /// <summary>The highest point above the floor (y 0.1) over some frames.</summary>
    float Rise(int frames)
    {
        // Only the peak is kept, so a jump that has already come back down still reports its top.
        // A body that never leaves the floor reports 0.
        float top = 0;
        for (int i = 0; i < frames; i++) { EngineHost.Step(AlienStage.Frame); top = Mathf.Max(top, _alien.transform.position.y - 0.1f); }
        return top;
    }

    [Fact]
    public void ThePadButtonsWalkTurnOnASlideAndStopAtAWall()
    {
        // A 1 by 6 block centred at (6, 2) stands in the leader's way to the right.
        GameObject wall = AlienStage.Block("Wall", 6, 2, 1, 6);
        VirtualPadHandler pad = AlienStage.Pad();
        EngineHost.Step(AlienStage.Frame);
        // DoLeft starts a leftward walk. After 0.3 s it is at full speed, -8 to one decimal.
        pad.DoLeft();
        EngineHost.Run(0.3f);
        Assert.Equal(-8f, _body.GetVelocity().x, 1);
        // The held finger slides onto the right button.
        pad.transform.Find("Right").GetComponent<EventTrigger>().Raise(EventTriggerType.PointerEnter, null);
        EngineHost.Run(2f);
        // The right edge, 0.4 from the centre, rests on the wall's face at 5.5.
        Assert.Equal(5.1f, _alien.transform.position.x, 2);
        // objectX is the object that stopped horizontal movement. The state stays Walk while the
        // alien is pushed against it.
        Assert.Same(wall, _body.FrameCollisions.objectX);
        Assert.Equal("Walk", AlienStage.State(_alien));
        // StopMove drops the walk input. Half a second lets the speed fall to 0 and the state
        // return to Idle.
        pad.StopMove();
        EngineHost.Run(0.5f);
        Assert.Equal(0f, _body.GetVelocity().x, 2);
        Assert.Equal("Idle", AlienStage.State(_alien));
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void JumpsAreLimitedToTwoTheSecondWeakerAndHoldingGlides()
    {
        AlienStage.Press(KeyCode.Space);
        // jumpHeight 7 over 0.5 s: g = -56 and v = 28, of which a first jump takes 0.8.
        Assert.Equal(22.4f, _body.GetVelocity().y, 3);
        // The free peak is 22.4² / 112 ≈ 4.48, reached at 0.4 s. Twenty frames is a third of a
        // second, which is just short of it, hence the range.
        Assert.InRange(Rise(20), 3.5f, 4.8f);
        Assert.Equal("Jump", AlienStage.State(_alien));
        AlienStage.Press(KeyCode.Space);
        // The second jump is scaled by 1 - 0.5 × 0.55 = 0.725, so 22.4 × 0.725 = 16.24.
        Assert.Equal(22.4f * (1 - 0.5f * 0.55f), _body.GetVelocity().y, 3);
        EngineHost.Run(0.6f);
        float falling = _body.GetVelocity().y;
        // By 0.6 s after the second jump the alien is falling. A third press must give no lift, so
        // the speed only keeps dropping.
        AlienStage.Press(KeyCode.Space);
        Assert.True(_body.GetVelocity().y < falling && falling < 0);
        EngineHost.Run(1f);
        // After landing, y is back at 0.1 and the jump count resets to 0. The landing leaves a
        // JumpDust clone under GameStage, and the jump clip has played on one of AudioManager's
        // sources.
        Assert.Equal(0.1f, _alien.transform.position.y, 3);
        Assert.Equal(0, _control.CurrentJumps);
        Assert.Equal("Idle", AlienStage.State(_alien));
        Assert.NotNull(GameObject.Find("GameStage").transform.Find("JumpDust(Clone)"));
        Assert.Contains(AudioManager.Instance.GetComponents<AudioSource>(), s => s.Played.Any(c => c.name == "jump"));

        // Held, a jump adds 35 u/s² and trails a jet, left behind on release.
        Input.SetKey(KeyCode.Space, true);
        // Without the hold the peak would be about 4.48, so more than 8 over 60 frames shows the
        // lift. The trail is found while the key is still held, while it is a child of the alien.
        Assert.True(Rise(60) > 8f);
        Transform trail = _alien.transform.Find("PlayerJetTrail");
        Input.SetKey(KeyCode.Space, false);
        EngineHost.Step(AlienStage.Frame);
        Assert.Null(trail.parent);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void AtAWallTheAlienGrabsSlidesClimbsAndKicksOff()
    {
        // The wall spans x 2.5 to 3.5 and y 0 to 20, so it is tall enough that the alien stays
        // beside it through the whole climb.
        AlienStage.Block("Wall", 3, 10, 1, 20);
        AlienStage.Pad();
        // Holding D walks right into the wall. Two jumps 0.3 s apart carry the alien up against it
        // and use up both jumps.
        Input.SetKey(KeyCode.D, true);
        AlienStage.Press(KeyCode.Space);
        EngineHost.Run(0.3f);
        AlienStage.Press(KeyCode.Space);
        EngineHost.Run(0.6f);
        // After 0.6 s the alien hangs on the wall: the indicator is shown at local x 0.85,
        // WallStick is on and the state is Wall.
        Transform indicator = _alien.transform.Find("WallJumpIndicator(Clone)");
        Assert.True(indicator.gameObject.activeSelf);
        Assert.Equal(0.85f, indicator.localPosition.x);
        Assert.True(_control.WallStick);
        Assert.Equal("Wall", AlienStage.State(_alien));
        // At the 2 u/s cap, 0.5 s of sliding drops about 1 unit, hence the 0.8 to 1.2 range below.
        float y = _alien.transform.position.y;
        EngineHost.Run(0.5f);
        // Held toward the wall, the slide is capped at 2 u/s.
        Assert.InRange(y - _alien.transform.position.y, 0.8f, 1.2f);

        // Both jumps are used, yet the wall gives a full one.
        Assert.Equal(2, _control.CurrentJumps);
        // While still held against the wall, the jump goes straight up at full speed and lifts the
        // alien above where it had slid to.
        AlienStage.Press(KeyCode.Space);
        Assert.Equal(22.4f, _body.GetVelocity().y, 3);
        EngineHost.Run(0.3f);
        Assert.True(_alien.transform.position.y > y);
        // x stays at the wall's face 2.5 less the half-width 0.4, which is 2.1.
        Assert.Equal(2.1f, _alien.transform.position.x, 2);

        // Let go, still carried into the wall: the jump kicks off it, with an air jump left.
        Input.SetKey(KeyCode.D, false);
        // One frame with D released is enough to clear WallStick before the jump.
        EngineHost.Step(AlienStage.Frame);
        Assert.False(_control.WallStick);
        AlienStage.Press(KeyCode.Space);
        // The kick-off pushes 8 u/s away from the wall as well as 22.4 up. It then carries the
        // alien past x 0, hides the indicator and uses one jump, leaving CurrentJumps at 1.
        Assert.Equal(new Vector3(-8, 22.4f, 0), _body.GetVelocity());
        EngineHost.Run(0.3f);
        Assert.True(_alien.transform.position.x < 0f);
        Assert.False(indicator.gameObject.activeSelf);
        Assert.Equal(1, _control.CurrentJumps);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void TheMouseAndTouchesWalkOnTheLeftAndJumpOnTheRight()
    {
        // A left-button press at x 300 and a drag to x 250 walks left, and releasing the button
        // stops the walk.
        Input.mousePosition = new Vector3(300, 300, 0);
        Input.SetMouseButton(0, true);
        EngineHost.Step(AlienStage.Frame);
        Input.mousePosition = new Vector3(250, 310, 0);
        EngineHost.Run(0.5f);
        Assert.Equal(-8f, _body.GetVelocity().x, 1);
        Input.SetMouseButton(0, false);
        EngineHost.Run(0.5f);
        Assert.Equal(0f, _body.GetVelocity().x, 2);
        // The right mouse button, pressed for one frame, jumps. The following second lets the
        // alien land before the touch part begins.
        Input.SetMouseButton(1, true);
        EngineHost.Step(AlienStage.Frame);
        Input.SetMouseButton(1, false);
        Assert.Equal(22.4f, _body.GetVelocity().y, 3);
        EngineHost.Run(1f);

        // Finger 1 begins at x 200 and moves to x 300, a drag to the right that walks right. A
        // second finger at 90 % of the screen width then jumps while the first still walks.
        Input.SetTouches(new Touch { fingerId = 1, position = new Vector2(200, 200), phase = TouchPhase.Began });
        EngineHost.Step(AlienStage.Frame);
        Touch walk = new Touch { fingerId = 1, position = new Vector2(300, 200), phase = TouchPhase.Moved };
        Touch jump = new Touch { fingerId = 2, position = new Vector2(Screen.width * 0.9f, Screen.height * 0.5f) };
        Input.SetTouches(walk);
        EngineHost.Run(0.3f);
        Input.SetTouches(walk, jump);
        EngineHost.Step(AlienStage.Frame);
        Assert.Equal(new Vector3(8, 22.4f, 0), _body.GetVelocity());
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void TheAlienRidesAMovingPlatform()
    {
        // The lift's top is at 2.5. The alien, placed at 3.2, falls onto it and rests at 3.1: 0.6
        // above the surface, just as y 0.1 is 0.6 above the floor's top at -0.5.
        GameObject platform = AlienStage.Block("Lift", 0, 2, 4, 1);
        platform.tag = "MovingPlatform";
        ObstacleMove move = platform.AddComponent<ObstacleMove>();
        move.EndPoint = new Vector3(6, 0, 0);
        // With a 1 s period and a 10 s rest, the lift has finished its move to x 6 by 1.5 s and is
        // resting there, and the alien has been carried the same distance.
        move.Period = 1;
        move.RestTime = 10;
        _alien.transform.position = new Vector3(0, 3.2f, 0);
        EngineHost.Run(1.5f);
        Assert.Equal(6f, platform.transform.position.x, 3);
        Assert.Equal(6f, _alien.transform.position.x, 1);
        Assert.Equal(3.1f, _alien.transform.position.y, 2);
        Assert.Empty(EngineHost.Exceptions);
    }

    /// <summary>
    /// Records the CC callbacks as they are invoked on the box's GameObject. The list can repeat
    /// entries, so the test compares distinct ones.
    /// </summary>
    class Probe : MonoBehaviour
    {
        public System.Collections.Generic.List<string> Heard = new System.Collections.Generic.List<string>();
        void CCFloorCheck() { Heard.Add("floor"); }
        void CCCeilingCheck() { Heard.Add("ceiling"); }
        void CCRightWallCheck(GameObject wall) { Heard.Add("right " + wall.name); }
    }

    // A unit box with gravity that collides with obstacles.
    static CollisionControl2D Body(string name, Vector3 at)
    {
        GameObject box = new GameObject(name);
        box.transform.position = at;
        box.AddComponent<BoxCollider2D>();
        CollisionControl2D body = box.AddComponent<CollisionControl2D>();
        // The box collides only with the Obstacles layer, the one AlienStage.Block puts its blocks
        // on.
        body.CollisionMask = 1 << LayerMask.NameToLayer("Obstacles");
        body.UseGravity = true;
        return body;
    }

    [Fact]
    public void CollisionControlStopsABodyAtSurfacesAndTellsItWhatItTouched()
    {
        // The ceiling's underside is at 3.5 and the wall's left face at 4.5, so the unit box stops
        // with its centre at 3 and at 4. The floor's top at -0.5 leaves the box resting at 0.
        AlienStage.Block("Ceiling", 0, 4, 4, 1);
        AlienStage.Block("Wall", 5, 1, 1, 2);
        CollisionControl2D body = Body("Box", new Vector3(0, 2, 0));
        GameObject box = body.gameObject;
        Probe probe = box.AddComponent<Probe>();

        // Pressed to the ceiling until gravity turns the climb, then down onto the floor.
        body.setVelocityY(20);
        EngineHost.Run(0.2f);
        Assert.Equal(3f, box.transform.position.y, 3);
        EngineHost.Run(1f);
        // Compared as distinct entries in order: first the ceiling, then the floor.
        Assert.Equal(new[] { "ceiling", "floor" }, probe.Heard.Distinct().ToArray());
        Assert.Equal(0f, box.transform.position.y, 3);

        body.setVelocityX(10);
        EngineHost.Run(1f);
        Assert.Equal(4f, box.transform.position.x, 3);
        Assert.Contains("right Wall", probe.Heard);

        // Found sunk into the floor, it is lifted onto it in one step, not past it.
        box.transform.position = new Vector3(8, -0.2f, 0);
        body.setVelocityY(-1);
        EngineHost.Step(Time.fixedDeltaTime);
        Assert.Equal(0f, box.transform.position.y, 3);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void ABodyRestingOnTheFloorStaysGroundedAndABouncyOneReboundsOffIt()
    {
        // Each of six fixed steps in a row must report ground below, so contact is not lost on any
        // frame while standing.
        for (int i = 0; i < 6; i++)
        {
            EngineHost.Step(Time.fixedDeltaTime);
            Assert.True(_body.FrameCollisions.below);
        }

        // Dropped 3 units, it leaves the floor at half the speed it hit it with.
        CollisionControl2D ball = Body("Ball", new Vector3(10, 3, 0));
        ball.bounce = 0.5f;
        float impact = 0;
        // The speed is kept from before each step, so when below turns true, impact is the speed
        // it hit with. Sixty steps bound the wait.
        for (int i = 0; i < 60 && !ball.FrameCollisions.below; i++)
        {
            impact = ball.GetVelocity().y;
            EngineHost.Step(Time.fixedDeltaTime);
        }
        // Below -15 shows it fell at speed. The rebound must be half that size, going up.
        Assert.True(impact < -15);
        Assert.Equal(-impact / 2, ball.GetVelocity().y, 3);
    }

    [Fact]
    public void TheFirstFingerOfARunTappingTheRightSideJumpsWithoutWalking()
    {
        // Finger id 0 tapping at 90 % width only jumps, and the x speed stays 0.
        Input.SetTouches(new Touch { fingerId = 0, position = new Vector2(Screen.width * 0.9f, Screen.height * 0.5f), phase = TouchPhase.Began });
        EngineHost.Step(AlienStage.Frame);
        Assert.Equal(new Vector3(0, 22.4f, 0), _body.GetVelocity());
    }

    [Fact]
    public void WithNoLivingAlienThePadsJumpAndSwitchesDoNothing()
    {
        // 1000 damage kills the leader. The pad's jump and switch-up and the S key must then throw
        // nothing.
        _alien.GetComponent<Entity>().TakeDamage(1000, null, new GameObject("Soldier"));
        VirtualPadHandler pad = AlienStage.Pad();
        EngineHost.Step(AlienStage.Frame);
        pad.DoJump();
        pad.DoSwitchUp();
        AlienStage.Press(KeyCode.S);
        Assert.Empty(EngineHost.Exceptions);
    }
}

/// <summary>
/// The scene roots the alien looks up (camera, stage, the power list), a floor, and aliens made by
/// GameManager.CreateAlien and started as GameManager.OnSceneStart starts the carried ones.
/// </summary>
static class AlienStage
{
    /// <summary>
    /// One frame at 60 frames per second.
    /// </summary>
    public const float Frame = 1f / 60f;

    public static void Build()
    {
        GameObject cam = new GameObject("Main Camera");
        cam.tag = "MainCamera";
        cam.transform.position = new Vector3(0, 0, -10);
        cam.AddComponent<Camera>();
        cam.AddComponent<CameraTarget>();
        cam.AddComponent<AudioManager>();
        // GameStage is the parent that Alien and the pickups later attach to. The floor spans x
        // -40 to 40 with its top at -0.5.
        new GameObject("GameStage");
        GameObject list = new GameObject("Power List");
        list.transform.SetParent(new GameObject("CanvasUI").transform);
        list.AddComponent<PowerListHandler>();
        new GameObject("Text").transform.SetParent(list.transform);
        Block("Floor", 0, -1, 80, 1);
        // One frame lets the new objects start before the game is marked as started.
        EngineHost.Step(Frame);
        GameManager.Instance.GameStarted = true;
    }

    public static GameObject Block(string name, float x, float y, float w, float h)
    {
        GameObject go = new GameObject(name);
        go.layer = LayerMask.NameToLayer("Obstacles");
        go.transform.position = new Vector3(x, y, 0);
        go.AddComponent<BoxCollider2D>().size = new Vector2(w, h);
        return go;
    }

    /// <summary>An alien standing on the floor at x. Its weapon is left out: shooting is another job.</summary>
    public static GameObject Alien(int index, float x)
    {
        GameObject alien = GameManager.Instance.CreateAlien(index);
        // DestroyImmediate removes the weapons at once, before the remaining components are
        // switched on below.
        foreach (ShootBase weapon in alien.GetComponents<ShootBase>()) Object.DestroyImmediate(weapon);
        alien.SetActive(true);
        alien.transform.SetParent(GameObject.Find("GameStage").transform);
        // y 0.1 is the alien's resting height on the floor, and every MonoBehaviour left on the
        // alien is then enabled.
        alien.transform.position = new Vector3(x, 0.1f, 0);
        GOMacros.SetVisible(alien, true);
        foreach (MonoBehaviour mb in alien.GetComponents<MonoBehaviour>()) mb.enabled = true;
        return alien;
    }

    /// <summary>The leader gets the camera and the power list, and numbers its squad.</summary>
    public static GameObject Leader(float x)
    {
        GameObject alien = Alien(0, x);
        GameObject.FindGameObjectWithTag("MainCamera").GetComponent<CameraTarget>().targetObject = alien;
        PowerList().Source = alien;
        alien.GetComponent<CharControl>().cloneInit();
        return alien;
    }

    public static PowerListHandler PowerList()
    {
        return GameObject.Find("CanvasUI").transform.Find("Power List").GetComponent<PowerListHandler>();
    }

    /// <summary>The on-screen pad (CanvasGamepad/Controls with its Left and Right buttons), also read from the keys.</summary>
    public static VirtualPadHandler Pad()
    {
        GameObject controls = new GameObject("Controls");
        controls.transform.SetParent(new GameObject("CanvasGamepad").transform);
        foreach (string button in new[] { "Left", "Right" })
        {
            // The button names Left and Right are what tests find with transform.Find to raise
            // events on.
            GameObject go = new GameObject(button);
            go.transform.SetParent(controls.transform);
            go.AddComponent<EventTrigger>();
        }
        return controls.AddComponent<VirtualPadHandler>();
    }

    public static void Press(KeyCode key)
    {
        // The key is held for exactly one frame, so code reading it sees a single press.
        Input.SetKey(key, true);
        EngineHost.Step(Frame);
        Input.SetKey(key, false);
    }

    public static string State(GameObject alien)
    {
        // The state is the last non-null name the sprite's Animator was asked to play.
        return alien.GetComponent<CharControl>().AlienSprite.GetComponent<Animator>().Played.FindLast(s => s != null);
    }
}
