using UnityEngine;
using UnityEngine.UI;
using System.Linq;

/// <summary>
/// Shorthands on GameObjects, called both as GOMacros.X(go, ...) and as go.X(...).
/// </summary>
public static class GOMacros
{
    public static void SetScale(this GameObject go, float x, float y, float z)
    {
        go.transform.localScale = new Vector3(x, y, z);
    }

    public static void SetPosition(this GameObject go, float x, float y, float z)
    {
        go.transform.position = new Vector3(x, y, z);
    }

    /// <summary>
    /// Channels are 0-255. Sets the colour of the SpriteRenderer, the TextMesh (through its
    /// renderer's material, the colour LeanTween.alpha fades) or the UI Graphic (Image, Text) on
    /// the object.
    /// </summary>
    public static void SetColor(this GameObject go, int r, int g, int b, int a = 255)
    {
        Color color = new Color(r / 255f, g / 255f, b / 255f, a / 255f);
        SpriteRenderer sprite = go.GetComponent<SpriteRenderer>();
        if (sprite != null)
        {
            sprite.color = color;
        }
        TextMesh text = go.GetComponent<TextMesh>();
        if (text != null)
        {
            go.GetComponent<Renderer>().material.color = color;
        }
        Graphic graphic = go.GetComponent<Graphic>();
        if (graphic != null)
        {
            graphic.color = color;
        }
    }

    /// <summary>
    /// Shows or hides the renderers of the object and its children without deactivating it, so
    /// its scripts keep running.
    /// </summary>
    public static void SetVisible(this GameObject go, bool visible)
    {
        foreach (Renderer r in go.GetComponentsInChildren<Renderer>(true))
        {
            r.enabled = visible;
        }
    }

    public static bool IsVisible(this GameObject go)
    {
        return go.GetComponentsInChildren<Renderer>(true).Any(r => r.enabled);
    }

    /// <summary>
    /// Angle in degrees from one object to the other.
    /// </summary>
    public static float getAngleTo(this GameObject from, GameObject to)
    {
        Vector3 d = to.transform.position - from.transform.position;
        return Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg;
    }

    public static float getDistanceTo(this GameObject from, GameObject to)
    {
        return Vector2.Distance(from.transform.position, to.transform.position);
    }

    public static Vector2 getGlobalPos(this GameObject go)
    {
        return go.transform.position;
    }

    /// <summary>
    /// The point of a's collider nearest to b, where hit effects are spawned.
    /// </summary>
    public static Vector3 getPointOfContact(this GameObject a, GameObject b)
    {
        Collider2D col = a.GetComponent<Collider2D>();
        Vector3 p = b.transform.position;
        if (col == null)
        {
            return a.transform.position;
        }
        Bounds bounds = col.bounds;
        return new Vector3(Mathf.Clamp(p.x, bounds.min.x, bounds.max.x), Mathf.Clamp(p.y, bounds.min.y, bounds.max.y), a.transform.position.z);
    }

    public static void drawRayTo(this GameObject from, GameObject to, Color color)
    {
        Debug.DrawRay(from.transform.position, to.transform.position - from.transform.position, color);
    }

    /// <summary>
    /// One named sprite out of a multi-sprite atlas in Resources.
    /// </summary>
    public static Sprite loadSpritefromAtlas(MonoBehaviour owner, string atlasPath, string spriteName)
    {
        return Resources.LoadAll<Sprite>(atlasPath).FirstOrDefault(s => s.name == spriteName);
    }
}
