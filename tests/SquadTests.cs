/*
 * Each test starts with a fresh squad built by the constructor: a leader from AlienStage and two
 * followers joined as rescued aliens, settled for 0.2 s. The tests check how followers trail the
 * leader and jump after it, how a key, flick or button swap hands the lead on along with the
 * camera target and the power list, how a death renumbers or shortens the line, and how followers
 * copy the leader's facing. The squad's order and numbering are read from CharControl.CloneList,
 * CloneNumber and CloneParent.
 */
using UnityEngine;
using Xunit;

/// <summary>J20: rescued aliens trail the leader; swaps and deaths hand the lead on.</summary>
public class SquadTests : EngineTest
{
    /// <summary>
    /// Set by the constructor, which xUnit runs again for each test, so no test sees another's
    /// squad.
    /// </summary>
    readonly GameObject _leader, _first, _second;

    public SquadTests()
    {
        // The stage is built before any alien is placed in it.
        AlienStage.Build();
        _leader = AlienStage.Leader(0);
        _first = Join(1);
        _second = Join(2);
        // 0.2 s lets the joined followers settle before a test starts.
        EngineHost.Run(0.2f);
    }

    /// <summary>A rescued alien joins as the power-up screen adds one (PowerUpScreenHandler.selectPower).</summary>
    GameObject Join(int index)
    {
        // Each follower spawns at the leader's x, with both inputs off so only the leader reads
        // controls.
        GameObject clone = AlienStage.Alien(index, _leader.transform.position.x);
        clone.GetComponent<CharControl>().ReceivePlayerInput = false;
        clone.GetComponent<CharControl>().ReceiveButtonInput = false;
        // The number is reset to 0 before CloneAdd, which gives the follower its place; the second
        // one joined ends with number 2.
        clone.GetComponent<CharControl>().CloneNumber = 0;
        _leader.GetComponent<CharControl>().CloneAdd(clone);
        clone.GetComponent<Entity>().ResetEntity();
        return clone;
    }

    static CharControl Control(GameObject alien) { return alien.GetComponent<CharControl>(); }

    static GameObject CameraTarget()
    {
        return GameObject.FindGameObjectWithTag("MainCamera").GetComponent<CameraTarget>().targetObject;
    }

    [Fact]
    public void RescuedAliensAreNumberedAndTrailTheLeader()
    {
        // CloneList keeps join order, and the second follower's parent is the leader.
        Assert.Equal(new[] { _first, _second }, Control(_leader).CloneList.ToArray());
        Assert.Equal(2, Control(_second).CloneNumber);
        Assert.Same(_leader, Control(_second).CloneParent);
        // Number 2 gives sorting order -2, which draws that follower behind the leader.
        Assert.Equal(-2, Control(_second).AlienSprite.GetComponent<SpriteRenderer>().sortingOrder);

        AlienStage.Pad();
        Input.SetKey(KeyCode.D, true);
        // D is held for 1.5 s, then 1 s more lets the line close up behind the stopped leader.
        EngineHost.Run(1.5f);
        Input.SetKey(KeyCode.D, false);
        EngineHost.Run(1f);
        float x = _leader.transform.position.x;
        Assert.True(x > 8f);
        // On the ground each keeps 1.75 units per place in the line.
        Assert.InRange(x - _first.transform.position.x, 1.5f, 2.2f);
        // The second place is 2 × 1.75 = 3.5 units back, inside 3.2 to 4.
        Assert.InRange(x - _second.transform.position.x, 3.2f, 4f);

        // They jump after the leader, 0.05 s apart.
        AlienStage.Press(KeyCode.Space);
        EngineHost.Run(0.07f);
        // At 0.07 s the first follower is airborne and the second is still below 0.2; by 0.17 s
        // both are up.
        Assert.True(_first.transform.position.y > 0.2f && _second.transform.position.y < 0.2f);
        EngineHost.Run(0.1f);
        Assert.True(_second.transform.position.y > 0.2f);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void APadSwapHandsTheLeadOnAndThePadCameraAndPowerListFollow()
    {
        AlienStage.Pad();
        float front = _leader.transform.position.x;
        // The swap makes the first follower leader (number -1, taking input), puts the second
        // follower and the old leader after it, and gives the old leader number 2.
        AlienStage.Press(KeyCode.W);
        Assert.Equal(-1, Control(_first).CloneNumber);
        Assert.True(Control(_first).ReceivePlayerInput);
        Assert.Equal(new[] { _second, _leader }, Control(_first).CloneList.ToArray());
        Assert.Equal(2, Control(_leader).CloneNumber);
        Assert.False(Control(_leader).ReceivePlayerInput);
        Assert.Same(_first, CameraTarget());
        Assert.Same(_first, AlienStage.PowerList().Source);
        EngineHost.Run(0.25f);
        // Within 0.25 s the new leader stands where the old front was, to two decimals.
        Assert.Equal(front, _first.transform.position.x, 2);

        Input.SetKey(KeyCode.D, true);
        EngineHost.Run(1f);
        Assert.True(_first.transform.position.x > front + 5f);
        // Holding D for 1 s moves the new leader more than 5 units on, with the old leader behind
        // it.
        Assert.True(_leader.transform.position.x < _first.transform.position.x);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void AFlickUpSwapsForwardAndTheMiddleButtonBackButNotWithinAFifthOfASecond()
    {
        // The touch moves 100 pixels up in 0.1 s, which counts as a flick and swaps forward to the
        // first follower.
        Input.SetTouches(new Touch { fingerId = 1, position = new Vector2(200, 200), phase = TouchPhase.Began });
        EngineHost.Step(AlienStage.Frame);
        Input.SetTouches(new Touch { fingerId = 1, position = new Vector2(210, 300), phase = TouchPhase.Ended, deltaTime = 0.1f });
        EngineHost.Step(AlienStage.Frame);
        Input.SetTouches();
        Assert.Same(_first, CameraTarget());
        for (int i = 0; i < 2; i++)
        {
            // The first middle-button press comes within a fifth of a second of the flick and is
            // ignored; after 0.25 s the second press swaps back to the leader.
            Input.SetMouseButton(2, true);
            EngineHost.Step(AlienStage.Frame);
            Input.SetMouseButton(2, false);
            Assert.Same(i == 0 ? _first : _leader, CameraTarget());
            EngineHost.Run(0.25f);
        }
        // Swapping back restores the original order behind the leader.
        Assert.Equal(new[] { _first, _second }, Control(_leader).CloneList.ToArray());
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void ADyingLeaderHandsOverAndADyingFollowerLeavesTheLine()
    {
        // 1000 damage from an object named like an enemy clone kills the leader at once.
        GameObject enemy = new GameObject("Soldier(Clone)");
        _leader.GetComponent<Entity>().TakeDamage(1000, null, enemy);
        Assert.True(Control(_first).ReceivePlayerInput);
        // The second follower moves up to number 1, while the first takes input, the camera target
        // and the power list.
        Assert.Equal(1, Control(_second).CloneNumber);
        Assert.Same(_first, CameraTarget());
        Assert.Same(_first, AlienStage.PowerList().Source);
        EngineHost.Run(0.6f);
        // A death effect appears under GameStage by 0.6 s, and the dead leader is destroyed within
        // 2 s more.
        Assert.NotNull(GameObject.Find("GameStage").transform.Find("AlienDeath(Clone)"));
        EngineHost.Run(2f);
        Assert.True(_leader == null);

        // A dead follower leaves the line, and the camera stays on the current leader.
        _second.GetComponent<Entity>().TakeDamage(1000, null, enemy);
        Assert.Empty(Control(_first).CloneList);
        Assert.Same(_first, CameraTarget());
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void FollowersTakeTheLeaderFacingWhenItIsKnockedIntoAWall()
    {
        // The squad stands gathered against a wall; facing left, the leader is knocked into it.
        AlienStage.Block("Wall", 0.9f, 2, 1, 4);
        // flipX true is the leader facing left.
        Control(_leader).AlienSprite.GetComponent<SpriteRenderer>().flipX = true;
        Control(_leader).AddKnockback(0.3f);
        _leader.GetComponent<CollisionControl2D>().setVelocityX(6);
        // After 0.3 s of being pushed into the wall, both followers show the same flipX as the
        // leader.
        EngineHost.Run(0.3f);
        Assert.True(Control(_first).AlienSprite.GetComponent<SpriteRenderer>().flipX);
        Assert.True(Control(_second).AlienSprite.GetComponent<SpriteRenderer>().flipX);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void AnUpKeyHeldForAWhileSwapsOnce()
    {
        AlienStage.Pad();
        // W is held for 0.4 s; the camera ends on the first follower, so one swap happened and not
        // a second swap back.
        Input.SetKey(KeyCode.W, true);
        EngineHost.Run(0.4f);
        Input.SetKey(KeyCode.W, false);
        Assert.Same(_first, CameraTarget());
    }
}
