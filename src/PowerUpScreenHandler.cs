/*
 * Shows a three-choice upgrade popup that pauses play, rolls three indices into two parallel
 * 30-entry tables of names and sprite paths, and applies whichever option the player clicks.
 * Indices 0 to 11 are Aliens that join the owner as clones; indices 12 to 29 are stat buffs, each
 * listed twice. Start must run first, since it caches the shared popup container and pause
 * handler. ShowPopUp records the camera zoom and the owner, then has initPowers build the tables
 * and wire the click listeners. A click runs selectPower, then ClosePopUp, which restores the
 * zoom, resumes time and, for an ending scene, calls GameManager.OnSceneEnd once the shrink tween
 * finishes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

// Powerup options screen
public class PowerUpScreenHandler : MonoBehaviour
{
    // Pause functionality
    private GamePauseHandler _pauseHandler;
    /// <summary>
    /// The shared CanvasTransition/Popup container; its children PowerUpPopup, PausePopup,
    /// GameOverPopup, PostStoryPopup and PreAchievements are toggled so that only the power-up
    /// child shows here.
    /// </summary>
    private GameObject _selectScreen;

    // List of possible powers
    private List<string> _upgradeNames;
    /// <summary>
    /// Parallel to _upgradeNames: the sprite path at index i belongs to the option named at index
    /// i, so both lists must be filled in the same order.
    /// </summary>
    private List<string> _icons;

    /// <summary>
    /// The character whose stats grow and beside which Alien clones spawn; ShowPopUp sets it, and
    /// selectPower and ClosePopUp read it.
    /// </summary>
    private GameObject _owner;
    /// <summary>
    /// When true, ClosePopUp calls GameManager.OnSceneEnd after the popup has shrunk away.
    /// </summary>
    private bool _isEnding;
    /// <summary>
    /// Camera orthographic size captured when the popup opens and zoomed back to in ClosePopUp.
    /// </summary>
    private float _prevZoom;

    // Methods:
    void Start()
    {
        _pauseHandler = GameObject.Find("CanvasUI").GetComponent<GamePauseHandler>();
        _selectScreen = GameObject.Find("CanvasTransition").transform.Find("Popup").gameObject;

        // Both lists start empty; initPowers fills them before any index is read.
        _upgradeNames = new List<string>();
        _icons = new List<string>();
    }

    // Update is called once per frame
    void Update()
    {

    }

    private void updateList()
    {
    }

    // Initializes choices
    private void initPowers()
    {
        // Only the power-up child of the shared popup is shown; the other four are switched off in
        // case another screen last used the container.
        _selectScreen.transform.Find("PowerUpPopup").gameObject.SetActive(true);
        _selectScreen.transform.Find("PausePopup").gameObject.SetActive(false);
        _selectScreen.transform.Find("GameOverPopup").gameObject.SetActive(false);
        _selectScreen.transform.Find("PostStoryPopup").gameObject.SetActive(false);
        _selectScreen.transform.Find("PreAchievements").gameObject.SetActive(false);

        GameObject powerupScreen = _selectScreen.transform.Find("PowerUpPopup").gameObject;

        EventTrigger trigger = powerupScreen.transform.Find("Selection1").gameObject.GetComponent<EventTrigger>();
        EventTrigger trigger2 = powerupScreen.transform.Find("Selection2").gameObject.GetComponent<EventTrigger>();
        EventTrigger trigger3 = powerupScreen.transform.Find("Selection3").gameObject.GetComponent<EventTrigger>();

        // Clearing the old entries first keeps listeners from an earlier showing from stacking up,
        // so one click grants one option.
        trigger.triggers.Clear();
        trigger2.triggers.Clear();
        trigger3.triggers.Clear();

        // Indices 0 to 11 are the Aliens; the pick loops, displayOptions and selectPower all treat
        // any index up to 11 as one.
        _upgradeNames.Add("Eddy");
        _upgradeNames.Add("Rafael");
        _upgradeNames.Add("Queen Bey");
        _upgradeNames.Add("Lucy");
        _upgradeNames.Add("Matta");
        _upgradeNames.Add("Balsy");
        _upgradeNames.Add("Bomber");
        _upgradeNames.Add("Buzz");
        _upgradeNames.Add("Geist");
        _upgradeNames.Add("Raz");
        _upgradeNames.Add("Spice");
        _upgradeNames.Add("Nort");

        // Indices 12 to 29 are buffs, each added twice, so before rejection a given buff has 2
        // chances in 30 against 1 in 30 for each Alien; selectPower maps each pair, such as 12 and
        // 13, to the same stat.
        _upgradeNames.Add("+ Health");
        _upgradeNames.Add("+ Health");
        _upgradeNames.Add("+ Shield");
        _upgradeNames.Add("+ Shield");
        _upgradeNames.Add("+ Damage");
        _upgradeNames.Add("+ Damage");
        _upgradeNames.Add("+ Magnet");
        _upgradeNames.Add("+ Magnet");
        _upgradeNames.Add("+ Jumps");
        _upgradeNames.Add("+ Jumps");
        _upgradeNames.Add("+ Range");
        _upgradeNames.Add("+ Range");
        _upgradeNames.Add("+ Cooldown");
        _upgradeNames.Add("+ Cooldown");
        _upgradeNames.Add("+ Projectiles");
        _upgradeNames.Add("+ Projectiles");
        _upgradeNames.Add("+ Speed");
        _upgradeNames.Add("+ Speed");

        // Same order as the names: 0 to 11 are Alien portraits, and 12 to 29 are buff icons drawn
        // over a container sprite.
        _icons.Add("Sprites/Powerups/powerup_eddy");
        _icons.Add("Sprites/Powerups/powerup_rifle");
        _icons.Add("Sprites/Powerups/powerup_missile");
        _icons.Add("Sprites/Powerups/powerup_tank");
        _icons.Add("Sprites/Powerups/powerup_sniper");
        _icons.Add("Sprites/Powerups/powerup_energy");
        _icons.Add("Sprites/Powerups/powerup_bomber");
        _icons.Add("Sprites/Powerups/powerup_buzz");
        _icons.Add("Sprites/Powerups/powerup_geist");
        _icons.Add("Sprites/Powerups/powerup_razor");
        _icons.Add("Sprites/Powerups/powerup_fire");
        _icons.Add("Sprites/Powerups/powerup_tron");

        _icons.Add("Sprites/Powerups/asset_up_health");
        _icons.Add("Sprites/Powerups/asset_up_health");
        _icons.Add("Sprites/Powerups/asset_up_shield");
        _icons.Add("Sprites/Powerups/asset_up_shield");
        _icons.Add("Sprites/Powerups/asset_up_damage");
        _icons.Add("Sprites/Powerups/asset_up_damage");
        _icons.Add("Sprites/Powerups/asset_magnet");
        _icons.Add("Sprites/Powerups/asset_magnet");
        _icons.Add("Sprites/Powerups/asset_up_jump");
        _icons.Add("Sprites/Powerups/asset_up_jump");
        _icons.Add("Sprites/Powerups/asset_up_range");
        _icons.Add("Sprites/Powerups/asset_up_range");
        _icons.Add("Sprites/Powerups/asset_cooldown");
        _icons.Add("Sprites/Powerups/asset_cooldown");
        _icons.Add("Sprites/Powerups/asset_up_bullet");
        _icons.Add("Sprites/Powerups/asset_up_bullet");
        _icons.Add("Sprites/Powerups/asset_up_speed");
        _icons.Add("Sprites/Powerups/asset_up_speed");

        // Pick three options...
        int opt1 = UnityEngine.Random.Range(0, 30);

        // Random.Range with int arguments excludes the upper bound, so this gives 0 to 29. An
        // index is rerolled while it is an Alien missing from WebDemoCharacters, or while it
        // appears in AlienIndices or LockedAlienIndices.
        while (((!GameManager.WebDemoCharacters.Contains(opt1) && opt1<=11) || GameManager.Instance.AlienIndices().Contains(opt1) || GameManager.Instance.LockedAlienIndices().Contains(opt1)))
            opt1 = UnityEngine.Random.Range(0, 30);

        int opt2 = UnityEngine.Random.Range(0, 30);

        // Comparing names rather than indices also rejects the twin of a buff already drawn: if
        // opt1 is 14 ("+ Shield"), opt2 rerolls on 15 as well as on 14.
        while (_upgradeNames[opt1] == _upgradeNames[opt2] || ((!GameManager.WebDemoCharacters.Contains(opt2) && opt2 <= 11) || GameManager.Instance.AlienIndices().Contains(opt2) || GameManager.Instance.LockedAlienIndices().Contains(opt2)))
            opt2 = UnityEngine.Random.Range(0, 30);
        
        int opt3 = UnityEngine.Random.Range(0, 30);

        // The same test runs against both earlier picks, so the three options carry three
        // different names.
        while (_upgradeNames[opt1] == _upgradeNames[opt3] || _upgradeNames[opt2] == _upgradeNames[opt3] || ((!GameManager.WebDemoCharacters.Contains(opt3) && opt3 <= 11) || GameManager.Instance.AlienIndices().Contains(opt3) || GameManager.Instance.LockedAlienIndices().Contains(opt3)))
            opt3 = UnityEngine.Random.Range(0, 30);

        // In the Tutorial scene the draws above are replaced by three independent picks from
        // WebDemoCharacters, and these may repeat one another.
        if (SceneManager.GetActiveScene().name == "Tutorial")
        {
            int charCount = GameManager.WebDemoCharacters.Count;

            opt1 = GameManager.WebDemoCharacters[UnityEngine.Random.Range(0, charCount)];
            opt2 = GameManager.WebDemoCharacters[UnityEngine.Random.Range(0, charCount)];
            opt3 = GameManager.WebDemoCharacters[UnityEngine.Random.Range(0, charCount)];
        }

        // Each slot's Image and Text children are filled from the chosen index.
        displayOptions(opt1, powerupScreen.transform.Find("Selection1").Find("Image").gameObject.GetComponent<Image>(), powerupScreen.transform.Find("Selection1").Find("Text").gameObject.GetComponent<Text>());
        displayOptions(opt2, powerupScreen.transform.Find("Selection2").Find("Image").gameObject.GetComponent<Image>(), powerupScreen.transform.Find("Selection2").Find("Text").gameObject.GetComponent<Text>());
        displayOptions(opt3, powerupScreen.transform.Find("Selection3").Find("Image").gameObject.GetComponent<Image>(), powerupScreen.transform.Find("Selection3").Find("Text").gameObject.GetComponent<Text>());

        // used to add an event listener to each button
        EventTrigger.Entry pow1 = new EventTrigger.Entry();
        pow1.eventID = EventTriggerType.PointerClick;
        // The lambda captures opt1 after any Tutorial override, so the click applies the option
        // shown in that slot.
        pow1.callback.AddListener((eventData) => { selectPower(opt1); ClosePopUp(); });
        trigger.triggers.Add(pow1);

        EventTrigger.Entry pow2 = new EventTrigger.Entry();
        pow2.eventID = EventTriggerType.PointerClick;
        pow2.callback.AddListener((eventData) => { selectPower(opt2); ClosePopUp(); });
        trigger2.triggers.Add(pow2);

        EventTrigger.Entry pow3 = new EventTrigger.Entry();
        pow3.eventID = EventTriggerType.PointerClick;
        pow3.callback.AddListener((eventData) => { selectPower(opt3); ClosePopUp(); });
        trigger3.triggers.Add(pow3);
    }

    // Helper function that displays upgrade options.
    private void displayOptions(int i, Image img, Text text)
    {
        // If an Alien option.
        if (i <= 11)
        {
            // Aliens take their label from saved character data at the same index, not from
            // _upgradeNames.
            SaveManager.CharacterData c = SaveManager.Instance.CharData[i];

            text.text = c.name;

            img.sprite = AssetManager.Instance.LoadSprite(_icons[i]);
            img.SetNativeSize();
            // Alien portraits are drawn at 0.68 of their native size.
            img.gameObject.transform.localScale = new Vector3(0.68f, 0.68f, 1f);

            // A slot that last showed a buff still carries its Icon child; removing it keeps that
            // overlay off the portrait.
            if (img.gameObject.transform.Find("Icon"))
                Destroy(img.gameObject.transform.Find("Icon").gameObject);
        }
        else if (i <= 29)
        {
            // Buffs show a generic container at full scale, with the buff's own icon added on top
            // as a child overlay.
            text.text = _upgradeNames[i];

            img.sprite = AssetManager.Instance.LoadSprite("Sprites/Powerups/asset_powerup_container");
            img.SetNativeSize();
            img.transform.localScale = new Vector3(1f, 1f, 1f);

            // Any earlier Icon is destroyed before a new one is made, so repeated showings end
            // with one overlay per slot.
            if (img.gameObject.transform.Find("Icon"))
                Destroy(img.gameObject.transform.Find("Icon").gameObject);

            GameObject overlay = new GameObject();
            overlay.name = "Icon";
            overlay.transform.SetParent(img.gameObject.transform);
            overlay.transform.localScale = new Vector3(1f, 1f, 1f);
            // A zero local position centres the overlay on the container; SetNativeSize then sizes
            // it to its sprite.
            overlay.transform.localPosition = Vector3.zero;
            overlay.AddComponent<Image>().sprite = AssetManager.Instance.LoadSprite(_icons[i]);
            overlay.GetComponent<Image>().SetNativeSize();
        }
    }

    // Library call to show screen.
    public void ShowPopUp(GameObject newOwner, bool endScene = false)
    {
        // This is read before anything changes the zoom, so ClosePopUp can return the camera to
        // it.
        _prevZoom = GameObject.Find("Main Camera").GetComponent<Camera>().orthographicSize;

        // initPowers does not read _owner, so assigning it afterwards still serves the click
        // handlers, which run later.
        initPowers();
        _owner = newOwner;

        _isEnding = endScene;

        // Game time stays paused until ClosePopUp's shrink tween finishes.
        _pauseHandler.PauseGameTime(true);

        _selectScreen.SetActive(true);

        // Starting from zero scale makes the tween grow the popup into view over a third of a
        // second.
        GOMacros.SetScale(_selectScreen.transform.Find("PowerUpPopup").gameObject, 0f, 0f, 0f);
        LeanTween.scale(_selectScreen.transform.Find("PowerUpPopup").gameObject, new Vector3(1f, 1f, 1f), 0.33f);

        _owner.GetComponent<CharControl>().ReleaseInput();
    }

    // Chooses which Alien to add as the powerup
    private void selectPower(int i)
    {
        // If an Alien buff.
        if (i <= 11)
        {
            // The new Alien is placed at the owner's position under GameStage, takes no direct
            // player or button input, and is registered with the owner through CloneAdd.
            GameObject clone = GameManager.Instance.CreateAlien(i);
            GOMacros.SetVisible(clone, true);
            clone.SetActive(true);
            clone.transform.SetParent(GameObject.Find("GameStage").transform);
            clone.transform.position = _owner.transform.position;

            // VirtualPadHandler's findAlien only takes a Player whose CloneNumber is -1, so the 0
            // set below keeps the pad from steering this clone.
            clone.GetComponent<CharControl>().ReceivePlayerInput = false;
            clone.GetComponent<CharControl>().ReceiveButtonInput = false;
            clone.GetComponent<CharControl>().CloneNumber = 0; // so CharControl is aware of its clone status

            _owner.GetComponent<CharControl>().CloneAdd(clone);
            clone.GetComponent<Entity>().ResetEntity(); // so new health and shield are displayed

            // Two analytics events are logged: a generic "+ Alien" pick and the picked Alien's
            // name from _upgradeNames.
            AnalyticsManager.Instance.LogPowerup("+ Alien", GameManager.Instance.GetGameModeLevel());
            AnalyticsManager.Instance.LogPowerupAlien(_upgradeNames[i], GameManager.Instance.GetGameModeLevel());
        }
        // Else a buff.
        else if (i >= 12)
        {
            AnalyticsManager.Instance.LogPowerup(_upgradeNames[i], GameManager.Instance.GetGameModeLevel());

            List <GameObject> objList = new List<GameObject>();
            objList.Add(_owner);
            objList.AddRange(_owner.GetComponent<CharControl>().CloneList);

            // A buff already on the owner under this name is reused, so repeat picks raise one
            // level counter instead of adding new entries.
            BuffBase buffBase = _owner.GetComponent<BuffList>().GetBuffWithGenericName(_upgradeNames[i]);

            if (buffBase == null)
            {
                // On the first pick of this stat, a new BuffBase is applied to the owner with -1
                // as its third argument and tagged with the name for later lookup.
                buffBase = new BuffBase();
                buffBase.Apply(_owner, _owner, -1);
                buffBase.GenericName = _upgradeNames[i];
            }

            // Each branch covers one name pair: 12-13 health +3, 14-15 shield +3, 16-17 damage +2,
            // 18-19 magnet, 20-21 jumps, 22-23 range, 24-25 cooldown -0.08, 26-27 burst, 28-29
            // bullet speed; each changes components on _owner.
            if (i <= 13)
            { 
                _owner.GetComponent<Entity>().health += 3;
                _owner.GetComponent<Entity>().ResetEntity();

                // GenericBonus counts picks of this buff; each pick raises it by one, for example
                // from 2 to 3, which displays as "Lv.3".
                buffBase.GenericBonus++;

                buffBase.DisplayText = "Lv." + buffBase.GenericBonus;
                buffBase.DisplayIcon = (Sprite)AssetManager.Instance.Load(_icons[i]);
            }
            else if (i <= 15)
            {
                _owner.GetComponent<Entity>().shield += 3;
                _owner.GetComponent<Entity>().ResetEntity();

                buffBase.GenericBonus++;

                buffBase.DisplayText = "Lv." + buffBase.GenericBonus;
                buffBase.DisplayIcon = (Sprite)AssetManager.Instance.Load(_icons[i]);
            }
            else if (i <= 17)
            {
                _owner.GetComponent<ShootBase>().Damage += 2;

                buffBase.GenericBonus++;

                buffBase.DisplayText = "Lv." + buffBase.GenericBonus;
                buffBase.DisplayIcon = (Sprite)AssetManager.Instance.Load(_icons[i]);
            }
            else if (i <= 19)
            {
                // The first magnet pick adds a CoinMagnet with its default radius; later picks
                // widen it by 3.
                if (_owner.GetComponent<CoinMagnet>())
                {
                    _owner.GetComponent<CoinMagnet>().Radius += 3;
                }
                else
                    _owner.AddComponent<CoinMagnet>();

                buffBase.GenericBonus++;

                buffBase.DisplayText = "Lv." + buffBase.GenericBonus;
                buffBase.DisplayIcon = (Sprite)AssetManager.Instance.Load(_icons[i]);
            }
            else if (i <= 21)
            {
                _owner.GetComponent<CharControl>().MaxJumps++; 

                buffBase.GenericBonus++;

                buffBase.DisplayText = "Lv." + buffBase.GenericBonus;
                buffBase.DisplayIcon = (Sprite)AssetManager.Instance.Load(_icons[i]);
            }
            else if (i <= 23)
            {
                _owner.GetComponent<ShootBase>().TargetRange++;

                buffBase.GenericBonus++;

                buffBase.DisplayText = "Lv." + buffBase.GenericBonus;
                buffBase.DisplayIcon = (Sprite)AssetManager.Instance.Load(_icons[i]);
            }
            else if (i <= 25)
            {
                // Each pick cuts the owner's shot cooldown by 0.08; for example, two picks take
                // 0.5 down to 0.34.
                _owner.GetComponent<ShootBase>().Cooldown -= 0.08f;
                buffBase.GenericBonus++;

                buffBase.DisplayText = "Lv." + buffBase.GenericBonus;
                buffBase.DisplayIcon = (Sprite)AssetManager.Instance.Load(_icons[i]);
            }
            else if (i <= 27)
            {
                _owner.GetComponent<ShootBase>().Burst++;
                buffBase.GenericBonus++;

                buffBase.DisplayText = "Lv." + buffBase.GenericBonus;
                buffBase.DisplayIcon = (Sprite)AssetManager.Instance.Load(_icons[i]);
            }
            else if (i <= 29)
            { 
                _owner.GetComponent<ShootBase>().BulletSpeed++;

                buffBase.GenericBonus++;

                buffBase.DisplayText = "Lv." + buffBase.GenericBonus;
                buffBase.DisplayIcon = (Sprite)AssetManager.Instance.Load(_icons[i]);
            }
        }
    }

    // Hides the screen.
    public void ClosePopUp()
    {
        // The choice is made: the buttons' listeners go, so a click while the popup shrinks grants
        // nothing more.
        foreach (EventTrigger t in _selectScreen.transform.Find("PowerUpPopup").GetComponentsInChildren<EventTrigger>())
        {
            t.triggers.Clear();
        }
        // Time resumes and the container hides only when the 0.15 s shrink ends; for an ending
        // scene, OnSceneEnd also waits until then.
        LeanTween.scale(_selectScreen.transform.Find("PowerUpPopup").gameObject, new Vector3(0f, 0f, 0f), 0.15f).setOnComplete(()=>
        {
            _pauseHandler.PauseGameTime(false);
            _selectScreen.SetActive(false);

            if (_isEnding)
            {
                GameManager.Instance.OnSceneEnd();
            }
        });


        // The zoom back to the saved size and the rescue particle both start right away, while the
        // shrink is still running.
        GameObject.FindGameObjectWithTag("MainCamera").GetComponent<CameraTarget>().ZoomCamera(_prevZoom, 1f, _owner);


        // The particle is spawned at the owner, drawn on the Obstacles sorting layer, and given
        // ParticleAutoDestroy.
        GameObject rescue = Instantiate(Resources.Load<Object>("RescueParticle"), _owner.transform.position, new Quaternion()) as GameObject;
        
        ParticleSystem p = rescue.GetComponent<ParticleSystem>();
        p.Play();
        p.GetComponent<Renderer>().sortingLayerName = "Obstacles";
        rescue.AddComponent<ParticleAutoDestroy>();
    }

    /// <summary>
    /// Opens the popup for whatever the main camera is following, with endScene left false.
    /// </summary>
    public void CheatPopup()
    {
        ShowPopUp(GameObject.Find("Main Camera").GetComponent<CameraTarget>().targetObject);
    }
}
