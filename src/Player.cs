/*
 * Player actor that owns the HUD text, the damage feedback (glitch or tint effects, rumble, sound
 * and a low-pass filter) and the equipped weapon. Player.player and Player.position are statics
 * that other scripts read; position is refreshed in FixedUpdate only while the game is unpaused.
 * Damage goes through TakeDamage, which starts a coroutine that keeps canTakeDamage false until
 * its effect ends. Pausing stops every coroutine, so Update restores the effects and the damage
 * flag itself. Assigning experience levels the player up as many times as the new total allows.
 */
using UnityEngine;
using Kino;
using Gallanix;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

public class Player : Actor {
    public static Player player;
    public static Vector3 position;
    
    public Camera weaponCam;
    public Camera cam;
    public DeathScreen deathScreenPrefab;

    public AnimationCurve timeScale;
    public int level;

    public int baseMultiplier = 50;
    public int nextLevelXp = 100;
    public AnimationCurve healthScaling;
    public AudioLowPassFilter lowPassFilter;

    #region Private Variables
    public float fireRateModifier = 1;
    public float shotMultiplier = 1;

    private int cash;
    private int xp;

    public int levels;
    public int perks;
    #endregion

    #region Damage
    public AudioClip hitSound;

    public DigitalGlitch mainDigitalGlitch;
    public DigitalGlitch weaponDigitalGlitch;

    public AnalogGlitch mainAnalogGlitch;
    public AnalogGlitch weaponAnalogGlitch;

    public Image hitTintImage;

    public float hitTintAlpha = .25f;
    public float hitRumbleIntensity = .3f;
    public float hitGlitchTime = .1f;
    public float hitGlitchIntensity = .5f;
    public float extraHitInvulnerability = 0;

    private float baseGlitchIntensity;
    public bool canTakeDamage = true;
    #endregion

    #region Helix Stuff
    public Helix helix;
    #endregion

    #region UI Elements
    public Text healthIndicator;
    public Text sectorIndicator;
    public Text levelIndicator;
    public Text moneyIndicator;
    public Text jumpIndicator;

    /// <summary>
    /// Setting money also rewrites the money label; writing the backing field directly leaves the
    /// HUD unchanged.
    /// </summary>
    public int money {
        get {
            return cash;
        }
        set {
            cash = value;
            moneyIndicator.text = "money: ¤" + cash;
        }
    }

    public int experience {
        get {
            return xp;
        }
        // Thresholds are cumulative and xp is never reduced. Each pass adds one pending level and
        // raises nextLevelXp by floor(log base 2.171 of (2.171 + level + levels) times
        // baseMultiplier). With level 0, baseMultiplier 50 and xp reaching 100, levels becomes 1
        // and the threshold rises by floor(1.489 × 50) = 74, to 174.
        set {
            xp = value;
            while (xp >= nextLevelXp) {
                levels += 1;
                nextLevelXp += Mathf.FloorToInt(Mathf.Log(2.171f + (level + levels), 2.171f) * baseMultiplier);
                levelIndicator.text = string.Format("level: {0} ({1}!)", level, levels);
            }
        }
    }
    #endregion

    public Weapon weapon;

    private void Start() {
        base.Start();

        healthIndicator.color = GameSettings.fullHealthColor;
        healthIndicator.text = string.Format("health: {0}/{1}", health, maxHealth);
        levelIndicator.text = "level: " + level;

        levelIndicator.color = GameSettings.playerColor;
        sectorIndicator.color = GameSettings.playerColor;
        moneyIndicator.color = GameSettings.coinColor;
        moneyIndicator.text = string.Empty;
        jumpIndicator.color = GameSettings.playerColor;

        jumpIndicator.text = "[" + Utility.Multiply("*", helix.numJumps) + "]";

        // Player.player is set here, so it stays null until Start has run; Jumper checks for that.
        player = this;
        gameObject.GetComponent<Helix>().headbob = GameSettings.viewBob;

        // The glitch components run only in the Default damage-indicator mode.
        mainAnalogGlitch.enabled = weaponAnalogGlitch.enabled = mainDigitalGlitch.enabled = weaponDigitalGlitch.enabled =
            GameSettings.damageIndicator == DamageIndicatorMode.Default;

        hitTintImage.color = GameSettings.hitTintColor;
        // Keeps the configured tint colour but starts it fully transparent; HitTint raises the
        // alpha when the player is hit.
        hitTintImage.color = new Color(hitTintImage.color.r, hitTintImage.color.g, hitTintImage.color.b, 0);

        StartCoroutine(SpawnInvulnerability());

        lowPassFilter.enabled = false;
    }

    private void OnEnable() {
        healthIndicator.text = string.Format("health: {0}/{1}", health, maxHealth);
        levelIndicator.text = "level: " + level;
        StartCoroutine(SpawnInvulnerability());

        rigid.velocity = Vector3.zero;
    }

    private void OnDisable() {
        weapon.Reset();
    }

    public void Update() {
        if (ControlManager.Pause) {
            GameManager.PauseUnpause();
            // Stopping the coroutines cuts HitGlitch, HitTint or SpawnInvulnerability short before
            // they restore state. That is why the next lines reset the tint, the damage flag and
            // the glitch level by hand.
            StopAllCoroutines();
            hitTintImage.color = new Color(hitTintImage.color.r, hitTintImage.color.g, hitTintImage.color.b, 0);
            canTakeDamage = true;
            mainDigitalGlitch.intensity = weaponDigitalGlitch.intensity =
                mainAnalogGlitch.colorDrift = mainAnalogGlitch.horizontalShake = mainAnalogGlitch.verticalJump = baseGlitchIntensity;
        }

        jumpIndicator.text = "[" + Utility.Multiply("*", helix.numJumps) + "]";
        // Applied every frame, so a changed field-of-view setting takes effect at once on both
        // cameras.
        weaponCam.fieldOfView = cam.fieldOfView = GameSettings.fov;

        if (transform.position.y < -100) {
            // Falling below y = -100 kills the player outright, even while invulnerable.
            canTakeDamage = true;
            TakeDamage(Mathf.Infinity);
        }
    }

    public void FixedUpdate() {
        if (!GameManager.paused) {
            sectorIndicator.text = string.Format("{0} (sector {1}) // score: {2}", GameManager.sectorName, GameManager.sector, GameManager.score);
            position = transform.position;
            // Fire input is polled once per physics step; the weapon's canFire decides the actual
            // rate of fire.
            if (ControlManager.Fire) {
                weapon.Fire();
            }
        }
    }

    public void SetWeapon(Weapon w) {
        // The weapon is created at the world origin under the weapon camera, then given the
        // prefab's own local pose so it sits the same way in view.
        weapon = Instantiate(w, Vector3.zero, Quaternion.identity, weaponCam.transform);
        weapon.SetColor(GameSettings.playerColor);
        weapon.player = this;
        weapon.transform.localPosition = w.transform.localPosition;
        weapon.transform.localRotation = w.transform.localRotation;
        // The weapon sets the player's health pool, and the first key of healthScaling is set to
        // match it.
        maxHealth = weapon.health;
        health = weapon.health;
        // AnimationCurve.keys returns a copy, so the edited array must be assigned back.
        Keyframe[] keys = healthScaling.keys;
        keys[0].value = weapon.health;
        healthScaling.keys = keys;
    }

    public override void TakeDamage(float dmg, Vector3 point) {
        if (canTakeDamage) {
            base.TakeDamage(dmg, point);
            // Feedback and the invulnerability coroutine start only for positive damage. In any
            // mode other than Default or Tint no coroutine starts, so no invulnerability window
            // follows a hit.
            if (dmg > 0) {
                RumbleManager.Rumble(hitRumbleIntensity, 0.1f);
                AudioManager.PlayClip(hitSound, true);
                if (GameSettings.damageIndicator == DamageIndicatorMode.Default) {
                    StartCoroutine(HitGlitch());
                } else if (GameSettings.damageIndicator == DamageIndicatorMode.Tint) {
                    StartCoroutine(HitTint());
                }
            }
            healthIndicator.text = string.Format("health: {0}/{1}", health, maxHealth);
            // Health is read after base.TakeDamage. With maxHealth 10, health above 5 shows the
            // full colour and 2.5 up to 5 shows the mid colour. Health of 2.5 or less shows the
            // low colour, with a 0.025 glitch baseline and the low-pass filter on.
            if (health > maxHealth * .5f) {
                healthIndicator.color = GameSettings.fullHealthColor;
                baseGlitchIntensity = 0;
                mainDigitalGlitch.intensity = weaponDigitalGlitch.intensity =
                 mainAnalogGlitch.colorDrift = mainAnalogGlitch.horizontalShake = mainAnalogGlitch.verticalJump = baseGlitchIntensity;
                lowPassFilter.enabled = false;
            }

            if (health <= maxHealth * .5f && health > maxHealth * .25f) {
                healthIndicator.color = GameSettings.midHealthColor;
                baseGlitchIntensity = 0;
                mainDigitalGlitch.intensity = weaponDigitalGlitch.intensity =
                 mainAnalogGlitch.colorDrift = mainAnalogGlitch.horizontalShake = mainAnalogGlitch.verticalJump = baseGlitchIntensity;
                lowPassFilter.enabled = false;
            }

            if (health <= maxHealth * .25f) {
                healthIndicator.color = GameSettings.lowHealthColor;
                baseGlitchIntensity = 0.025f;
                mainDigitalGlitch.intensity = weaponDigitalGlitch.intensity =
                 mainAnalogGlitch.colorDrift = mainAnalogGlitch.horizontalShake = mainAnalogGlitch.verticalJump = baseGlitchIntensity;
                lowPassFilter.enabled = true;
            }
        }
    }

    public override void TakeDamage(float dmg) {
        // Uses the player's own position as the hit point.
        TakeDamage(dmg, transform.position);
    }

    public override void OnDeath() {
        base.OnDeath();
        print("Player died!");
        Instantiate(deathScreenPrefab);
    }

    /// <summary>
    /// Keeps the player invulnerable from spawn or re-enable until Helix reports it grounded.
    /// </summary>
    IEnumerator SpawnInvulnerability() {
        Helix helix = GetComponent<Helix>();
        canTakeDamage = false;

        while (!helix.isGrounded) {
            yield return null;
        }

        canTakeDamage = true;
    }

    IEnumerator HitTint() {
        canTakeDamage = false;
        // The alpha fades linearly to 0 over hitGlitchTime; with the defaults it is 0.125 at 0.05
        // seconds.
        hitTintImage.color = new Color(hitTintImage.color.r, hitTintImage.color.g, hitTintImage.color.b, hitTintAlpha);
        float timer = 0;
        while (timer < hitGlitchTime) {
            timer += Time.deltaTime;
            hitTintImage.color = new Color(hitTintImage.color.r, hitTintImage.color.g, hitTintImage.color.b, Mathf.Lerp(hitTintAlpha, 0, timer / hitGlitchTime));
            yield return null;
        }
        hitTintImage.color = new Color(hitTintImage.color.r, hitTintImage.color.g, hitTintImage.color.b, 0);
        // Invulnerability lasts hitGlitchTime plus extraHitInvulnerability.
        yield return new WaitForSeconds(extraHitInvulnerability);
        canTakeDamage = true;
    }

    IEnumerator HitGlitch() {
        canTakeDamage = false;
        // Jumps to hitGlitchIntensity and eases back to baseGlitchIntensity rather than to zero,
        // so the low-health glitch remains after the hit.
        mainDigitalGlitch.intensity = weaponDigitalGlitch.intensity =
           mainAnalogGlitch.colorDrift = mainAnalogGlitch.horizontalShake = mainAnalogGlitch.verticalJump = hitGlitchIntensity;
        float timer = 0;
        while (timer < hitGlitchTime) {
            timer += Time.deltaTime;
            mainDigitalGlitch.intensity = weaponDigitalGlitch.intensity =
                 mainAnalogGlitch.colorDrift = mainAnalogGlitch.horizontalShake = mainAnalogGlitch.verticalJump = Mathf.Lerp(hitGlitchIntensity, baseGlitchIntensity, timer / hitGlitchTime);
            yield return null;
        }

        mainDigitalGlitch.intensity = weaponDigitalGlitch.intensity =
            mainAnalogGlitch.colorDrift = mainAnalogGlitch.horizontalShake = mainAnalogGlitch.verticalJump = baseGlitchIntensity;
        yield return new WaitForSeconds(extraHitInvulnerability);
        canTakeDamage = true;
    }
}
