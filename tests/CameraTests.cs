/*
 * Builds AlienStage's scene in the constructor and drives the main camera through the engine host:
 * the opening zoom from 12 to 8, following the leader, the shake after a hit, RoomZoomControl
 * areas that set size and offset while the leader is inside, and ZoomCamera onto a far object with
 * three kinds of parallax background following it. Size and Target fetch the camera's components
 * afresh on each read, so they always show the current values.
 */
using UnityEngine;
using Xunit;

/// <summary>J30: the camera follows the leader, shakes and zooms; areas zoom it; backgrounds scroll with it.</summary>
public class CameraTests : EngineTest
{
    /// <summary>
    /// Filled in the constructor; xUnit makes a new instance for each test, so every test gets a
    /// freshly built stage.
    /// </summary>
    readonly GameObject _camera, _leader;

    public CameraTests()
    {
        AlienStage.Build();
        _camera = GameObject.Find("Main Camera");
        _leader = AlienStage.Leader(0);
    }

    CameraTarget Target { get { return _camera.GetComponent<CameraTarget>(); } }
    float Size { get { return _camera.GetComponent<Camera>().orthographicSize; } }

    [Fact]
    public void TheCameraZoomsInAtTheStartThenFollowsTheLeaderAndShakesOnAHit()
    {
        // Read before any step; the range allows the size to have eased a hair below 12 already.
        Assert.InRange(Size, 11.99f, 12f);
        // One Frame short of 0.5 s, so that together with the frame already taken the zoom sits at
        // the 0.5 s mark.
        EngineHost.Run(0.5f - AlienStage.Frame);
        Assert.Equal(10f, Size, 3);   // eased halfway from 12 to 8 at 0.5 s
        EngineHost.Run(0.6f);
        // At 1.1 s in all, the size has settled at 8.
        Assert.Equal(8f, Size, 2);

        AlienStage.Pad();
        Input.SetKey(KeyCode.D, true);
        EngineHost.Run(1f);
        Input.SetKey(KeyCode.D, false);
        EngineHost.Run(5f);
        Vector3 at = _camera.transform.position;
        Assert.True(_leader.transform.position.x > 7f);
        // x is compared at 0 decimals and y at 1, so the follow may trail slightly; z stays at
        // -10.
        Assert.Equal(_leader.transform.position.x, at.x, 0);
        Assert.Equal(_leader.transform.position.y, at.y, 1);
        Assert.Equal(-10f, at.z);

        // A hit on the leader, with the camera object given as the source, starts the shake seen
        // one frame later.
        _leader.GetComponent<Entity>().TakeDamage(1, null, _camera);
        EngineHost.Step(AlienStage.Frame);
        Assert.NotEqual(at, _camera.transform.position);
        EngineHost.Run(3f);
        // After 3 s the shake is over and x is back to within rounding at one decimal.
        Assert.Equal(at.x, _camera.transform.position.x, 1);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void AnAreaZoomsTheCameraWhileTheLeaderIsInIt()
    {
        GameObject area = new GameObject("Boss Area");
        area.transform.position = new Vector3(8, 0, 0);
        area.transform.localScale = new Vector3(10, 10, 1);   // 6 × 6 units
        area.AddComponent<SpriteRenderer>();
        RoomZoomControl zoom = area.AddComponent<RoomZoomControl>();
        // Entering sets size 5 and offset (0, 2, 0); leaving sets 9 and clears the offset, as the
        // asserts below show.
        zoom.EnterZoom = 5;
        zoom.ExitZoom = 9;
        zoom.EnterOffset = new Vector3(0, 2, 0);
        AlienStage.Pad();
        EngineHost.Run(1.2f);

        Input.SetKey(KeyCode.D, true);
        EngineHost.Run(1f);
        Input.SetKey(KeyCode.D, false);
        // The walk stops inside the area, and 0.7 s more lets the zoom reach 5.
        EngineHost.Run(0.7f);
        Assert.Equal(5f, Size, 2);
        Assert.Equal(new Vector3(0, 2, 0), Target.TargetOffset);
        EngineHost.Run(4f);
        // The 2-unit offset appears as the camera sitting 2 above the leader.
        Assert.Equal(_leader.transform.position.y + 2f, _camera.transform.position.y, 1);

        // A second walk carries the leader out past the far edge of the area.
        Input.SetKey(KeyCode.D, true);
        EngineHost.Run(1f);
        Input.SetKey(KeyCode.D, false);
        EngineHost.Run(0.7f);
        Assert.Equal(9f, Size, 2);
        Assert.Equal(Vector3.zero, Target.TargetOffset);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void AZoomOntoAFarTargetPansTheCameraAndTheBackgroundsByTheirDepth()
    {
        GameObject light = new GameObject("Light");
        // XFactor 0.5 makes the light move half as far as the camera does.
        light.AddComponent<CameraParallax>().XFactor = 0.5f;
        GameObject quad = new GameObject("roomQuad");
        quad.AddComponent<MeshRenderer>().sharedMaterial = new Material(new Shader());
        quad.AddComponent<QuadTextureParallax>();
        GameObject tile = new GameObject("Tile");
        tile.AddComponent<LoopingBackgrounds>();
        EngineHost.Run(1.2f);
        Vector3 cam = _camera.transform.position, lit = light.transform.position;

        // An exit or station zooms the camera onto itself: here 70 units right.
        GameObject far = new GameObject("Text");
        far.transform.position = new Vector3(70, cam.y, 0);
        // Zoom to size 4 over 0.5 s, focused on the far object.
        Target.ZoomCamera(4f, 0.5f, far);
        EngineHost.Run(0.5f);
        Assert.Equal(4f, Size, 2);
        EngineHost.Run(10f);
        float moved = _camera.transform.position.x - cam.x;
        // About 70 units moved; the range allows 1 unit either way.
        Assert.InRange(moved, 69f, 71f);
        Assert.Equal(lit.x + moved * 0.5f, light.transform.position.x, 0);
        // The quad stays with the camera and shows the scroll through its texture offset instead,
        // which must have grown past 0.
        Assert.Equal(_camera.transform.position.x, quad.transform.position.x, 3);
        Assert.True(quad.GetComponent<Renderer>().sharedMaterial.textureOffsets["_MainTex"].x > 0);
        // Half a period (64) behind, the tile jumps a whole period (128) ahead.
        Assert.Equal(128f, tile.transform.position.x);
        Assert.Empty(EngineHost.Exceptions);
    }
}
