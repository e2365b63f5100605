/*
 * Tracks an entity's health, shield and despawn timer and shows them on a child lifebar.
 * TakeDamage passes damage through child IDamageModifier components, drains the shield first and
 * spills the rest into health. Update adds regeneration, counts down despawning and kills entities
 * that leave the play area. kill drops rewards for enemies and marks the entity dead. After a
 * delay it opens the continue popup, disables a boss, or sets _willDestroy so Update destroys the
 * object. PreloadAssets must run before Start builds the lifebar.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CollisionControl2D))]
public class Entity : MonoBehaviour, IPreloadable {
    private CollisionControl2D _collisionControl;
    private LifebarScript _lifeBarScript;
    private CharControl _charControl;
    private BuffList _buffList;

    public int health;
    public int shield;
    public int shield_regen;
    public int health_regen;
    public float timeOut; // How long before the enemy despawns

    private bool _isDead = false;
    private bool _willDestroy = false;

    private GameObject _clone; // Clone to respawn
    private int _curHealth;
    private int _curShield;
    private float _curTime; // Current time
    private float _regenTime; // R egenerating shield time
    private float _regenHealth, _regenShield; // Buff regen not yet added, under one point
    private GameObject _lifebar;

    CameraTarget _camTarget;
    private AudioClip _alienDieClip;

    // Pseudorandomize powerup drops
    private static float PRD_C = 0.0557f;
    private static int PRD_N = 1;
    private static int PRD_MAXN = 17;
    /// <summary>
    /// The drop chance is PRD_C times PRD_N, and PRD_N grows by one after each miss. It resets
    /// after a drop or at PRD_MAXN. Example: the first roll is 5.57%, the third 16.71% and the
    /// seventeenth 94.69%, after which the count returns to 1 whether or not it dropped. The
    /// counters are static, so all entities share one streak.
    /// </summary>
    private bool pseudoRandomPowerup() {
        float prd = PRD_C * PRD_N;
        bool isDrop = UnityEngine.Random.Range(0.0f, 1.0f) <= prd;

        if (PRD_N == PRD_MAXN || isDrop) {
            PRD_N = 1;
        } else {
            PRD_N++;
        }
        return isDrop;
    }
    UnityEngine.Object _coin;
    UnityEngine.Object _powerup;
    UnityEngine.Object _disintegrateAnim;
    UnityEngine.Object _bar;
    public bool IsPreloader = false;
    public void PreloadAssets()
    {
        _bar = AssetManager.Instance.Load("Sprites/Lifebar/Lifebar");
        _disintegrateAnim = AssetManager.Instance.Load("Particles/disintegrate/Disintegrate");

        _alienDieClip = AssetManager.Instance.Load("Audio/alien_die") as AudioClip;

        _powerup = AssetManager.Instance.Load("PowerUp");
        _coin = AssetManager.Instance.Load("Coins");

        // Lazy preload
        if(!GameManager.Instance.GameStarted)
        {
            Debug.Log("DISINTEGRATE");
            // Each asset is instantiated once and destroyed after 0.016 seconds, so it is created
            // during loading. CoinGet is loaded only here.
            Destroy((GameObject)Instantiate(_bar), 0.016f);
            Destroy((GameObject)Instantiate(_disintegrateAnim), 0.016f);
            Destroy((GameObject)Instantiate(_powerup), 0.016f);
            Destroy((GameObject)Instantiate(_coin), 0.016f);
            Destroy((GameObject)Instantiate(AssetManager.Instance.Load("Particles/CoinGet")), 0.016f);
        }
    }

	private void Awake ()
	{
		_willDestroy = false;
		_isDead = false;
	}
    // Use this for initialization
    private void Start ()
    {
        PreloadAssets();
        // ResetEntity runs before the lifebar exists, so its display refresh is skipped here.
        ResetEntity();
        _lifebar = (GameObject)Instantiate(_bar);
        _lifebar.transform.SetParent(gameObject.transform);
        _lifebar.name = "EntityLife";
        _lifeBarScript = _lifebar.GetComponent<LifebarScript>();
        _lifeBarScript.Init();

        if (gameObject.tag == "Player") {
            _lifebar.transform.localPosition = new Vector3(0, -0.4f, 0);
        } else {
            _lifebar.transform.localPosition = new Vector3(0, -1.25f, 0);
        }

        // _charControl and _buffList may be null and are checked before use.
        _collisionControl = GetComponent<CollisionControl2D>();
        _charControl = GetComponent<CharControl>();
        _buffList = GetComponent<BuffList>();
    }

    /// <summary>
    /// Restores full health, shield and despawn timer, and shows them on the lifebar. It must be
    /// called again after health or shield maxima change, as AlarmDroneShoot does.
    /// </summary>
    public void ResetEntity ()
    {
        _curTime = timeOut;
        _curHealth = health;
        _curShield = shield;
        if (_lifeBarScript != null) {
            _lifeBarScript.RefreshDisplayText(GetHealth(), GetShield());
        }

        ResetCameraReference();
    }

    public void ResetCameraReference() {
        GameObject cam = GameObject.FindWithTag("MainCamera");
        // TakeDamage needs this camera target for screen shake, so an object tagged MainCamera
        // must exist.
        _camTarget = cam.GetComponent<CameraTarget>();
    }

    void OnDestroy()
    {
    }

    // Update is called once per frame
    private void Update()
    {
        if (_willDestroy)
        {
            // Destroy takes effect at the end of the frame, so the rest of this Update still runs
            // once.
            Destroy(gameObject);
        }
        // Despawns an entity after a few seconds
        if (_curTime > -1) {
            _curTime -= Time.deltaTime;
            if (_curTime <= 0 && _isDead == false) {
                _curTime = -1;
                despawn();
            }
        }

        // Far outside the ±250 bounds and not overlapping a room collider, a living entity gets
        // lethal damage and dies through the normal kill path.
        if (gameObject.transform.position.x < -250.0f || gameObject.transform.position.x > 250.0f || gameObject.transform.position.y > 250.0f || gameObject.transform.position.y < -250.0f) {
            int mask = 1 << LayerMask.NameToLayer("Rooms");
            mask |= 1 << LayerMask.NameToLayer("Default");
            // OverlapPoint returns null when no collider on the Rooms or Default layer covers the
            // position.
            bool isOutsideRoom = Physics2D.OverlapPoint(gameObject.transform.position, mask) == null;

            if (isOutsideRoom && _isDead == false) {
                // The damage goes through the normal path, so modifiers, the shield and death
                // handling still apply.
                TakeDamage(10000, null, gameObject);
            }
        }

        // Powerup Passive Regen
        powerUpRegen();

        // Regenerating health and shield
        _regenTime += Time.deltaTime;

        // Regen ticks once per second, and resetting to 0 drops any time past the second. Health
        // regains only on ticks where the shield is already full. Example: shield 5 of 10 with
        // shield_regen 3 becomes 8, then 10, and health rises from the third tick.
        if (_regenTime >= 1.0f) {
            _regenTime = 0;

            if (_curShield < shield) {
                _curShield = Mathf.Min(shield, _curShield + shield_regen);
            } else {
                _curHealth = Mathf.Min(health, _curHealth + health_regen);
            }
            if (_lifeBarScript != null) {
                _lifeBarScript.RefreshDisplayText(GetHealth(), GetShield());
            }
        }

        // display lifeBar for damaged entity
        if ((GetPercHealth() < 1.0f || (GetPercShield() < 1.0f && _curShield != shield)) && _lifeBarScript != null && !_lifeBarScript.gameObject.IsVisible()) {
            _lifeBarScript.SetVisible(true);
        }
        if (gameObject.tag == "Player" && _lifeBarScript != null && !_lifeBarScript.gameObject.IsVisible()) {
            _lifeBarScript.SetVisible(true);
        }
    }

    public int GetHealth ()
    {
        return (_curHealth);
    }
    public int GetMaxHealth ()
    {
        return (health);
    }
    public float GetPercHealth ()
    {
        // Max keeps overkill from giving a negative fraction.
        return (Mathf.Max(0, (float)_curHealth / health));
    }
    public int GetShield ()
    {
        return (_curShield);
    }
    public int GetMaxShield ()
    {
        return (shield);
    }
    public float GetPercShield ()
    {
        if (shield == 0) {
            return (0);
        } else {
            return (Mathf.Max(0, (float)_curShield / shield));
        }
    }

    public void TakeDamage(int damage, Bullet bullet, GameObject source) {
        // A preloader instance ignores all damage, including the camera shake.
        if (!IsPreloader)
        {
        // Buff modification
            IDamageModifier[] modifiers = gameObject.GetComponentsInChildren<IDamageModifier>();
        foreach (IDamageModifier modifier in modifiers)
        {
            // Each modifier receives the previous modifier's result, so their order matters.
            damage = modifier.ModifyDamage(damage, bullet);
        }

        // Example: shield 4, health 20 and 10 damage leave shield at -6, so health becomes 14 and
        // shield 0. Exactly 4 damage leaves shield 0 and counts only as shield damage.
        _curShield -= damage;

        // Damage to health
        if (_curShield < 0) {
            _curHealth += _curShield;
            _curShield = 0;

            gameObject.SendMessage("EntityOnHealthDamage", bullet, SendMessageOptions.DontRequireReceiver);

            // A flash is added only if none is running, so repeated hits do not stack flashes.
            if (gameObject.GetComponent<FlashSprite> () == null) {
                gameObject.AddComponent<FlashSprite>().SetDuration(0.3f);
            }
        } else {
            gameObject.SendMessage("EntityOnShieldDamage", bullet, SendMessageOptions.DontRequireReceiver);
        }

        // _isDead keeps the kill sequence from running twice.
        if (_curHealth <= 0 && _isDead == false) {
            killedByObject(source);
            kill();
        }

        if (_lifeBarScript != null) {
            _lifeBarScript.RefreshDisplayText(GetHealth(), GetShield());
        }

        // Every damaging call shakes the camera, including the killing hit.
        if (gameObject.tag == "Player") {
            _camTarget.ShakeCamera(0.2f, 0.2f, 0.2f);
        } else {
            _camTarget.ShakeCamera(0.12f, 0.12f, 0.3f);
        }
        }
    }

    private void powerUpRegen() {
        // regens
        if (_buffList != null) {
            float newHealthPerc = _buffList.TotalHealth();
            float newShieldPerc = _buffList.TotalShield();

            _regenHealth += newHealthPerc * Time.deltaTime;
            _regenShield += newShieldPerc * Time.deltaTime;

            // The buff totals are per-second rates scaled by frame time. Whole points are added
            // and the fractions carried to the next frame, so small rates still add up.
            _curHealth = Mathf.Min(_curHealth + (int)_regenHealth, GetMaxHealth());
            _curShield = Mathf.Min(_curShield + (int)_regenShield, GetMaxShield());
            _regenHealth -= (int)_regenHealth;
            _regenShield -= (int)_regenShield;
        }
    }
    IEnumerator restartGame()
    {
        yield return null;
    }
    IEnumerator restartMenu()
    {
        yield return null;
    }

    private void killedByObject(GameObject killer) {
        if (_charControl != null) {
            string killerName = killer.name;
            // Cutting at the first '(' logs an instantiated name such as Drone(Clone) as Drone.
            string[] killerNameSplit = killerName.Split('(');
            Debug.Log(gameObject.name + " killed by " + killerNameSplit[0] + ".");
            AnalyticsManager.Instance.LogAlienDeath(gameObject.name, killerNameSplit[0], (int)GameManager.Instance.Mode, GameManager.Instance.GetGameModeLevel());
        }
    }
    // Handles death assets
    private void kill() {
        if (IsPreloader) return;
        AudioManager.Instance.PlayOneShot(_alienDieClip, 1.0f);

        bool isEnemy = (gameObject.tag == "Enemy");

        if (isEnemy) {
            AchievementManager.Instance.AddAchievementCounter("Eliminate", 1);
            GameObject disintegrate = (GameObject)Instantiate(_disintegrateAnim);
            disintegrate.transform.SetParent(gameObject.transform);
            disintegrate.transform.localPosition = Vector3.zero;
            // GetComponentInChildren also finds a flash on this object itself.
            Destroy(gameObject.GetComponentInChildren<FlashSprite>());
        }

        // The roll is made only for enemies, so the shared streak advances on enemy kills alone. A
        // miss drops five temporary coins instead.
        if (isEnemy && pseudoRandomPowerup()) {
            GameObject pickup = (GameObject)Instantiate(_powerup);
            pickup.transform.SetParent(GameObject.Find("GameStage").transform);
            pickup.transform.position = gameObject.transform.position;
            pickup.GetComponent<CollisionControl2D>().AddVelocity(new Vector3(UnityEngine.Random.Range(-2.5f, 2.5f), UnityEngine.Random.Range(5.0f, 15.0f), 0.0f));
        } else if (isEnemy) { // Drop coins instead
            for (int i = 0; i < 5; i++) {
                GameObject coin = (GameObject)Instantiate(_coin);
                coin.GetComponent<PickUpCoin>().Temporary = true;
                coin.transform.SetParent(GameObject.Find("GameStage").transform);
                coin.transform.position = gameObject.transform.position;
                coin.GetComponent<CollisionControl2D>().AddVelocity(new Vector3(UnityEngine.Random.Range(-15.0f, 15.0f), UnityEngine.Random.Range(20.0f, 30.0f), 0.0f));
            }
        }

        // Tag change for clean filtering. Change into layers instead maybe?
        string prevTag = gameObject.tag;
        gameObject.tag = "Untagged";
        _isDead = true;
        // Stopping motion and enabling gravity lets the body fall during the death delay.
        _collisionControl.setVelocityX(0);
        _collisionControl.setVelocityY(0);
        _collisionControl.setUseGravity(true);

        float prevY = gameObject.transform.position.y;
        // The tag was cleared first, so a dying player does not count itself. isLastPlayer holds
        // only when no other Player-tagged object remains.
        bool isLastPlayer = ((GameObject.FindGameObjectsWithTag("Player").Length == 0) && (prevTag == "Player"));
        bool isBoss = gameObject.GetComponent<BossDeathDrops>() != null;

        Action afterDeath = () => {
            if (isLastPlayer)
            {
                Debug.Log("GAME OVER");
                // The y position from the moment of death is restored, undoing the fall, before
                // the continue popup opens.
                Vector3 temp = gameObject.transform.position;
                temp.y = prevY;
                gameObject.transform.position = temp;
                checkContinue();
            }
            else if (isBoss)
            {
                // A boss only disables this component, so its object stays and Update stops
                // running.
                enabled = false;
            }
            else
            {
                if (!_willDestroy)
                {
                    _willDestroy = true;
                }
            }
        };

        // Enemies are removed after 0.85 seconds, and players and others after 2.5 seconds.
        float timeToDie = (prevTag == "Enemy") ? 0.85f : 2.5f;
        LeanTween.delayedCall(timeToDie, afterDeath);

        if (_charControl != null) {
            _charControl.OnDeath();
        }

        if(GetComponentInChildren<ReticleAnimations>())
        {
            gameObject.GetComponentInChildren<ReticleAnimations>().RemoveSelf();
        }

        gameObject.SendMessage("EntityOnDeath", null, SendMessageOptions.DontRequireReceiver);
    }

    private void checkContinue() {
        // A popup that already exists, found by its instantiated name, prevents a second one.
        if(GameObject.Find("PopupContinue(Clone)"))
        {
            Debug.Log("HAS CONTINUE");
            return;
        }
		// Game time is paused before the popup shows. The popup is parented without keeping its
		// world position, so it lays out inside the canvas.
		GameObject.Find("CanvasUI").GetComponent<GamePauseHandler>().PauseGameTime(true);

		GameObject popup = (GameObject)Instantiate(AssetManager.Instance.Load("UI/Popup/PopupContinue"), Vector3.zero, default(Quaternion));
		popup.transform.SetParent(GameObject.Find("CanvasTransition").transform, false);
		popup.GetComponent<PopupContinueHandler>().SetCallBacks(new Action(onContinue), new Action(onQuit));
    }

    private void onContinue() {
        if (GameManager.Instance.Mode == GameMode.ENDLESS || GameManager.Instance.Mode == GameMode.BOSSRUSH) {
            GameObject.Find("CanvasUI").GetComponent<GameOverHandler>().OnContinue(gameObject);
        } else {
            GameObject.Find("CanvasUI").GetComponent<PostStoryHandler>().OnContinue(gameObject);
        }
        // Restoring the tag and _isDead lets this entity be counted, damaged and killed again.
        gameObject.tag = "Player";
        _isDead = false;
        _collisionControl.setUseGravity(true);
    }

    private void onQuit() {
        if (GameManager.Instance.Mode == GameMode.ENDLESS || GameManager.Instance.Mode == GameMode.BOSSRUSH) {
            GameObject.Find("CanvasUI").GetComponent<GameOverHandler>().OpenPopup(gameObject);
        } else {
            GameObject.Find("CanvasUI").GetComponent<PostStoryHandler>().OpenPopup(gameObject, false);
        }
    }

    private void respawn() {
        Vector3 respawnPosition = this.transform.position;

        // Respawn at random location around 10units
        respawnPosition.x += UnityEngine.Random.Range(-10, 10);
        respawnPosition.y += UnityEngine.Random.Range(-2, 3);

        // Instantiates an exact clone of the initial GameObject
        // Respawning of an Entity will return it to inital stats
        GameObject respawn = (GameObject)Instantiate(_clone, respawnPosition, this.transform.rotation);
        // The copy despawns after 3 seconds through the Update countdown.
        respawn.GetComponent<Entity>().timeOut = 3; // Respawn for 3 seconds
        respawn.GetComponent<CollisionControl2D>().setUseGravity(false);
    }

    private void despawn() {
        // Marking the entity dead first keeps later damage from starting a kill. Half a second
        // later the object is flagged for destruction.
        _isDead = true;
        _collisionControl.setVelocityY(0);
        _collisionControl.setUseGravity(true);
        new Sequence().RunActions(
             LeanTween.delayedCall(0.5f, () =>
             {
                 _willDestroy = true;
             })
        );
    }

    public bool IsDead() {
        return (_isDead);
    }

    public void RemoveLifebar() {
        // Nulling the references makes later refresh and visibility checks skip the lifebar.
        if (_lifeBarScript == null || _lifebar == null) {
            return;
        }
        _lifeBarScript.SetVisible(false);
        Destroy(_lifeBarScript);
        Destroy(_lifebar);
        _lifebar = null;
        _lifeBarScript = null;
    }
}
