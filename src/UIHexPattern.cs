/*
 * In Awake, builds up to two child Image objects under this object. The first is a tiled hexagon
 * pattern stretched to fill the parent. The second is a glow stretched slightly past the parent
 * and tinted green or red. Both use the same glow material from AssetManager and have raycasting
 * off, so they do not catch pointer input. GreenGlow takes precedence when both glow flags are
 * set. The created objects are kept in _hexes and _glow.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIHexPattern : MonoBehaviour {

	GameObject _hexes;
	GameObject _glow;

	public bool Hexes = true;
	public bool GreenGlow = true;
	public bool RedGlow = false;

	void Awake() {
		if (Hexes) {
			drawHex();
		}
		if (GreenGlow || RedGlow) {

			drawGlow();
		}
	}

	void Start() {
		
	}

	void drawHex() {

		// Adding an Image to the new object gives it a RectTransform, which the GetComponent calls
		// below depend on.
		_hexes = new GameObject();
		_hexes.transform.SetParent(gameObject.transform);
		_hexes.AddComponent<Image>();
		_hexes.name = "Hexes";

		_hexes.GetComponent<RectTransform>().localPosition = Vector3.zero;
		_hexes.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
		GOMacros.SetScale(_hexes, 1f, 1f, 1f);

		// Anchors spanning 0..1 with a zero sizeDelta make the pattern match the parent's
		// rectangle exactly.
		_hexes.GetComponent<RectTransform>().anchorMin = new Vector2(0f, 0f);
		_hexes.GetComponent<RectTransform>().anchorMax = new Vector2(1f, 1f);
		_hexes.GetComponent<RectTransform>().sizeDelta = new Vector2(0f, 0f);

		Image hexImage = _hexes.GetComponent<Image>();
		hexImage.sprite = AssetManager.Instance.LoadSprite("UI/Version6/asset_hexagon_pattern");
		hexImage.material = AssetManager.Instance.LoadMaterial("Particles/TorriNex/glow");
		hexImage.type = Image.Type.Tiled;
		hexImage.raycastTarget = false;

	}

	void drawGlow() {

		_glow = new GameObject();
		_glow.transform.SetParent(gameObject.transform);
		_glow.AddComponent<Image>();
		_glow.name = "Glow";

		_glow.GetComponent<RectTransform>().localPosition = Vector3.zero;
		// Raises the glow 15 units. The sizeDelta of 66 by 15 makes it that much wider and taller
		// than the parent.
		_glow.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, 15f);
		GOMacros.SetScale(_glow, 1f, 1f, 1f);

		_glow.GetComponent<RectTransform>().anchorMin = new Vector2(0f, 0f);
		_glow.GetComponent<RectTransform>().anchorMax = new Vector2(1f, 1f);
		_glow.GetComponent<RectTransform>().sizeDelta = new Vector2(66f, 15f);

		Image glowImage = _glow.GetComponent<Image>();
		glowImage.sprite = Resources.Load<Sprite>("Particles/TorriNex/glow");
		glowImage.material = AssetManager.Instance.LoadMaterial("Particles/TorriNex/glow");

		// If RedGlow is the only flag set, the glow is red.
		if (GreenGlow) {
			glowImage.color = new Color(0f, 0.71f, 0.54f, 0.79f);
		} else if (RedGlow) {
			glowImage.color = new Color(0.71f, 0f, 0f, 0.79f);
		}

		glowImage.raycastTarget = false;

	}

}
