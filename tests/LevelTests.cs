/*
 * Starts endless runs and checks the generated level: where the chosen leader spawns, what it is
 * attached to, the HUD texts, and the room chain. Rooms come from the RoomManager on the Main
 * Camera; each RoomBehaviour gives a center, a size, an exit offset and door offsets. The chain
 * must link each room's first door to the previous room's exit, no two rooms' insides may overlap,
 * and the stage must hold exactly one exit pickup and one Entrance.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class LevelTests : EngineTest
{
    [Fact]
    public void AnEndlessRunStartsAtTheEntranceOfAGeneratedLevel()
    {
        GameObject leader = StartEndlessRun(2);
        RoomManager rooms = GameObject.Find("Main Camera").GetComponent<RoomManager>();

        Assert.Equal("RandomMission", SceneManager.GetActiveScene().name);
        Assert.Equal(SaveManager.Instance.CharData[2].name, leader.name);
        Assert.Equal(rooms.EntrancePos.x, leader.transform.position.x); // and has dropped to the floor below it
        Assert.Same(GameObject.Find("GameStage").transform, leader.transform.parent);
        Assert.Same(leader, GameObject.Find("Main Camera").GetComponent<CameraTarget>().targetObject);
        Transform hud = GameObject.Find("CanvasUI").transform;
        Assert.Equal("1", hud.Find("Level").GetComponent<Text>().text);
        Assert.Equal("000000", hud.Find("Coins").GetComponent<Text>().text);
        Assert.True(leader.GetComponentInChildren<DragonBonesSprite>() != null);
    }

    [Fact]
    public void RoomsChainDoorToExitWithoutOverlapBetweenOneEntranceAndOneExit()
    {
        StartEndlessRun(0);
        RoomManager manager = GameObject.Find("Main Camera").GetComponent<RoomManager>();
        List<RoomBehaviour> rooms = manager.RoomList.Select(r => r.GetComponent<RoomBehaviour>()).ToList();

        // The count lies between RoomsMin and RoomsMax - 1, or is exactly RoomsMin when that is
        // larger: with 5 and 8 any of 5, 6 or 7 passes.
        Assert.InRange(rooms.Count, manager.RoomsMin, Mathf.Max(manager.RoomsMin, manager.RoomsMax - 1));
        for (int i = 1; i < rooms.Count; i++)
        {
            // Offsets are relative to each room's center, so world points are center plus offset,
            // and the two points may lie up to one unit apart.
            Vector2 exit = rooms[i - 1].CenterPosition + (Vector2)rooms[i - 1].Exit;
            Vector2 entry = rooms[i].CenterPosition + (Vector2)rooms[i].DoorPositions[0];
            Assert.True(Vector2.Distance(exit, entry) <= 1f, "room " + i + " does not meet the exit of the room before");
        }
        for (int i = 0; i < rooms.Count; i++)
        {
            for (int j = i + 1; j < rooms.Count; j++)
            {
                Bounds a = Inside(rooms[i]), b = Inside(rooms[j]);
                // Every pair is compared once, with j > i, so n rooms need n(n-1)/2 checks.
                Assert.False(a.Intersects(b), "rooms " + i + " and " + j + " overlap");
            }
        }
        Assert.Single(GameObject.Find("GameStage").GetComponentsInChildren<PickUpExit>());
        Assert.Single(GameObject.Find("GameStage").GetComponentsInChildren<Transform>(), t => t.name.StartsWith("Entrance"));
        // Only exceptions raised in room code fail this test.
        Assert.DoesNotContain(EngineHost.Exceptions, e => e.StackTrace.Contains("RoomBehaviour") || e.StackTrace.Contains("RoomManager"));
    }

    /// <summary>A room's inside: its area less the wall row it may share with a neighbour.</summary>
    static Bounds Inside(RoomBehaviour room)
    {
        // Each size shrinks by 2.1, 1.05 per side: a 10 by 8 room keeps a 7.9 by 5.9 inside around
        // the same center, so a shared wall does not count as overlap.
        return new Bounds(room.CenterPosition, room.Size - new Vector2(2.1f, 2.1f));
    }
}
