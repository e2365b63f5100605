/*
 * Exercises the effect scripts in a bare play scene: floating pickup text, the hit flash, entity
 * and boss lifebars, the reticle and disintegration, the teleport weld, camera image effects and
 * the tutorial projector. Stage supplies the tagged main camera and a GameStage object. Enemy
 * spawns a Soldier prefab with the chosen health and shield and steps one frame. Each test then
 * advances EngineHost time and reads positions, colours, scales and texts.
 */
using UnityEngine;
using Xunit;

/// <summary>J32 effects: floating text, flashes, lifebars and the other effect scripts.</summary>
public class EffectTests : EngineTest
{
    /// <summary>A play scene's camera and stage.</summary>
    static void Stage()
    {
        GameObject cam = new GameObject("Main Camera", typeof(Camera), typeof(CameraTarget), typeof(AudioManager));
        cam.tag = "MainCamera";
        new GameObject("GameStage");
    }

    static Entity Enemy(int health, int shield)
    {
        Stage();
        GameObject enemy = (GameObject)Object.Instantiate(Resources.Load("Enemies/Soldier"));
        Entity entity = enemy.GetComponent<Entity>();
        entity.health = health;
        entity.shield = shield;
        // One frame is stepped before returning, so the lifebar already shows the health and
        // shield set here when a test reads it.
        EngineHost.Step(1f / 60f);
        return entity;
    }

    static string Shown(Entity entity, string text)
    {
        GameObject o = entity.transform.Find("EntityLife/" + text).gameObject;
        // An inactive text counts as not shown and yields null; this is how a hidden SH or HP is
        // asserted.
        return o.activeSelf ? o.GetComponent<TextMesh>().text : null;
    }

    [Fact]
    public void AFloatingTextRisesAndGoes()
    {
        Stage();
        GameObject pickup = (GameObject)Object.Instantiate(Resources.Load("PowerUp"), new Vector3(3, 4, 0), Quaternion.identity);
        EngineHost.Step(1f / 60f);
        FloatingTextScript text = pickup.GetComponentInChildren<FloatingTextScript>();
        // Any of these four captions is accepted.
        Assert.Contains(text.GetComponent<TextMesh>().text, new[] { "REGEN", "RAPID FIRE", "INTERCEPTOR", "SEEKER" });

        EngineHost.Run(0.6f);
        // In 0.6 s the text has risen from y 4 to y 6 without drifting sideways.
        Assert.Equal(new Vector3(3, 6, 0), text.transform.position);
        // The text mesh's colour is tinted by its material's.
        Assert.Equal(1f, text.GetComponent<TextMesh>().color.a * text.GetComponent<Renderer>().material.color.a);
        // Eight more seconds are enough for the text to be destroyed.
        EngineHost.Run(8f);
        Assert.True(text == null);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void AFlashEndsWithTheSpriteVisible()
    {
        Entity enemy = Enemy(5, 0);
        SpriteRenderer sprite = enemy.GetComponent<SpriteRenderer>();
        // One point of damage on 5 health starts the flash. Over 30 frames, half a second, the
        // sprite must be off at least once, end on, and have its FlashSprite removed.
        enemy.TakeDamage(1, null, enemy.gameObject);
        bool blinked = false;
        for (int i = 0; i < 30; i++)
        {
            EngineHost.Step(1f / 60f);
            blinked |= !sprite.enabled;
        }
        Assert.True(blinked);
        Assert.True(sprite.enabled);
        Assert.Null(enemy.GetComponent<FlashSprite>());
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void TheLifebarFollowsHealth()
    {
        Entity enemy = Enemy(5, 2);
        // The shield regains one point a second here, so the SH text returns after the hit below.
        enemy.shield_regen = 1;
        GameObject bar = enemy.transform.Find("EntityLife").gameObject;
        Assert.False(bar.IsVisible());
        Assert.Equal("5", Shown(enemy, "HP"));
        Assert.Equal("2", Shown(enemy, "SH"));

        // 3 damage on 5 health and 2 shield: the shield takes 2 and its text hides, health drops
        // to 4, and the hit makes the bar visible.
        enemy.TakeDamage(3, null, enemy.gameObject);
        EngineHost.Step(1f / 60f);
        Assert.True(bar.IsVisible());
        Assert.Equal("4", Shown(enemy, "HP"));
        Assert.Null(Shown(enemy, "SH"));
        // After a second the shield is back to 1 and its text shows again. The 10 damage that
        // follows kills the enemy and hides HP.
        EngineHost.Run(1f);
        Assert.Equal("1", Shown(enemy, "SH"));
        enemy.TakeDamage(10, null, enemy.gameObject);
        Assert.Null(Shown(enemy, "HP"));
    }

    [Fact]
    public void AReticleFadesInAsItClosesAndOutWithTheEnemyWhoDisintegrates()
    {
        Entity enemy = Enemy(1, 0);
        SpriteRenderer body = enemy.GetComponent<SpriteRenderer>();
        // A sprite is assigned so the check below can see the same sprite handed to the
        // disintegration child.
        body.sprite = new Sprite();
        GameObject reticle = (GameObject)Object.Instantiate(Resources.Load("Sprites/Reticle/Reticle"));
        reticle.transform.SetParent(enemy.transform);
        SpriteRenderer left = reticle.transform.Find("Left").GetComponent<SpriteRenderer>();
        // At 0.15 s the left bracket is partly faded in. By 0.35 s it is opaque and has closed in
        // to x = -0.7.
        EngineHost.Run(0.15f);
        Assert.InRange(left.color.a, 0.3f, 0.7f);
        EngineHost.Run(0.2f);
        Assert.Equal(1f, left.color.a);
        Assert.Equal(-0.7f, left.transform.localPosition.x, 3);

        // The one-point hit kills. Within 0.3 s the reticle is fading out, the body uses the
        // disInMask material, and a DisintegrateAnim child shows the body's sprite. The reticle is
        // gone 0.5 s after the kill and the enemy 1.0 s after it.
        enemy.TakeDamage(1, null, enemy.gameObject);
        EngineHost.Run(0.3f);
        Assert.InRange(left.color.a, 0.3f, 0.7f);
        Assert.Same(body.sprite, enemy.GetComponentInChildren<DisintegrateAnim>().GetComponent<SpriteRenderer>().sprite);
        Assert.Equal("disInMask", body.sharedMaterial.name);
        EngineHost.Run(0.2f);
        Assert.True(reticle == null);
        EngineHost.Run(0.5f);
        Assert.True(enemy == null);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void ATeleportWeldBurnsItsDecalThenBurstsIntoShrinkingTrailsAndGoes()
    {
        Stage();
        GameObject weld = (GameObject)Object.Instantiate(Resources.Load("Particles/teleport_weld/tp_anim"));
        GameObject decal = weld.transform.Find("decal").gameObject, burst = weld.transform.Find("TorriNex").gameObject;
        // At 0.55 s the decal and the TorriNex burst are both inactive. By 0.9 s both are on: the
        // decal partly faded, and five to seven trails whose first particle start size is below 1.
        EngineHost.Run(0.55f);
        Assert.False(decal.activeSelf || burst.activeSelf);
        EngineHost.Run(0.35f);
        Assert.True(decal.activeSelf && burst.activeSelf);
        Assert.InRange(decal.GetComponent<SpriteRenderer>().color.a, 0.3f, 0.8f);
        TrailFalloff[] trails = burst.GetComponentsInChildren<TrailFalloff>();
        Assert.InRange(trails.Length, 5, 7);
        Assert.True(trails[0].GetComponent<ParticleSystem>().startSize < 1f);
        // Within eight seconds the whole weld object is destroyed.
        EngineHost.Run(8f);
        Assert.True(weld == null);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void TheBossBarFollowsItsTargetInsteadOfItsOwnLifebar()
    {
        Entity boss = Enemy(10, 10);
        GameObject life = new GameObject("BossLife", typeof(RectTransform));
        GameObject window = new GameObject("Window", typeof(RectTransform));
        window.transform.SetParent(life.transform);
        Transform hp = new GameObject("HP", typeof(RectTransform)).transform, sh = new GameObject("SH", typeof(RectTransform)).transform;
        hp.SetParent(window.transform);
        sh.SetParent(window.transform);
        BossLifeHandler bar = life.AddComponent<BossLifeHandler>();
        EngineHost.Step(1f / 60f);
        // With no target set, the bar hides itself on its first frame.
        Assert.False(life.activeSelf);

        // As the boss room shows it when the boss arrives.
        life.SetActive(true);
        bar.SetTarget(boss.gameObject);
        // 5 damage takes half of the 10 shield, so the HP scale stays 1 and SH goes to 0.5. The
        // next 10 take the last 5 shield and 5 health, giving 0.5 and 0. Each scale matches the
        // current value over the starting one.
        boss.TakeDamage(5, null, boss.gameObject);
        EngineHost.Step(1f / 60f);
        Assert.Equal(new Vector2(1f, 0.5f), new Vector2(hp.localScale.x, sh.localScale.x));
        boss.TakeDamage(10, null, boss.gameObject);
        EngineHost.Step(1f / 60f);
        Assert.Equal(new Vector2(0.5f, 0f), new Vector2(hp.localScale.x, sh.localScale.x));
        // The boss's own EntityLife child is gone, and the bar on BossLife shows its life instead.
        Assert.Null(boss.transform.Find("EntityLife"));
    }

    [Fact]
    public void CameraEffectsBlitItsImageEachFrame()
    {
        GameObject cam = new GameObject("Main Camera", typeof(Camera), typeof(BWEffect));
        cam.tag = "MainCamera";
        EngineHost.Step(1f / 60f);
        // LastBlit holds the last blit's source, destination and material. Index 2, the material,
        // is null while intensity keeps its starting value.
        Assert.Null(Graphics.LastBlit[2]);

        cam.GetComponent<BWEffect>().intensity = 0.5f;
        EngineHost.Step(1f / 60f);
        // At intensity 0.5 the blit uses the Hidden/BWDiffuse shader, with _bwBlend set to the
        // same 0.5.
        Material bw = (Material)Graphics.LastBlit[2];
        Assert.Equal("Hidden/BWDiffuse", bw.shader.name);
        Assert.Equal(0.5f, bw.floats["_bwBlend"]);

        // A second effect takes the first one's image and draws to the screen.
        CRTEffect crt = cam.AddComponent<CRTEffect>();
        crt.material = new Material(Shader.Find("CRT"));
        EngineHost.Step(1f / 60f);
        // The last blit now has a null destination and the CRT material, and its source is a
        // non-null image.
        Assert.Equal(new object[] { Graphics.LastBlit[0], null, crt.material }, Graphics.LastBlit);
        Assert.NotNull(Graphics.LastBlit[0]);
    }

    [Fact]
    public void TheTutorialHintOpensNearAPlayerAndClosesWhenTheyLeave()
    {
        // With gamepad 0 the projector swaps its text for AltText, as the first assertion below
        // shows.
        SaveManager.Instance.SetGamepad(0);
        GameObject projector = new GameObject("Projector");
        Transform box = new GameObject("TextBox").transform;
        box.SetParent(projector.transform);
        TextMesh text = new GameObject("Text", typeof(TextMesh)).GetComponent<TextMesh>();
        text.transform.SetParent(box);
        text.text = "Swipe to walk";
        Animator body = new GameObject("Body", typeof(SpriteRenderer), typeof(Animator)).GetComponent<Animator>();
        body.transform.SetParent(projector.transform);
        projector.AddComponent<ProjectorBehaviour>().AltText = "Press the arrows to walk";
        GameObject player = new GameObject("Alien", typeof(BoxCollider2D));
        player.layer = LayerMask.NameToLayer("Players");
        player.transform.position = new Vector3(8, 0, 0);
        // With the player eight units away, the box stays at zero scale.
        EngineHost.Run(0.5f);
        Assert.Equal(Vector3.zero, box.localScale);
        Assert.Equal("Press the arrows to walk", text.text);

        // At 1.5 units the hint opens: full scale, the proj_open animation, and a Portrait under
        // the box.
        player.transform.position = new Vector3(1.5f, 0, 0);
        EngineHost.Run(0.3f);
        Assert.Equal(Vector3.one, box.localScale);
        Assert.Equal("proj_open", body.Played[body.Played.Count - 1]);
        Assert.NotNull(box.Find("Portrait"));

        // At 4 units the hint stays open, so closing takes more distance than opening.
        player.transform.position = new Vector3(4, 0, 0);
        EngineHost.Run(0.3f);
        Assert.Equal(Vector3.one, box.localScale);
        // At 6 units it closes with proj_close, and a Portrait is then found directly under the
        // projector.
        player.transform.position = new Vector3(6, 0, 0);
        EngineHost.Run(0.3f);
        Assert.Equal(0f, box.localScale.x);
        Assert.Equal("proj_close", body.Played[body.Played.Count - 1]);
        Assert.NotNull(projector.transform.Find("Portrait"));
        Assert.Empty(EngineHost.Exceptions);
    }
}
