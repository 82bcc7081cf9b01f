using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Gallanix;

public class Enemy : Actor
{

    public static List<Experience> expOrbs;
    public static LayerMask lineOfSightMask;
    public int scoreValue = 10;
    public bool seenPlayer;


    public Drop[] possibleDrops;
    [Range(0,100)]
    public int chance = 50;

    public float shrinkAmount = 0.1f;

    internal Vector3 startScale;

    public Transform graphics;
    public MeshRenderer rend;

    public float healthChance = 0.5f; //50% chance of health drop

    public int minXP = 10;
    public int maxXP = 20;
    public int minCorpses = 3;
    public int maxCorpses = 6;
    public float minCorpseSize = 0.1f;
    public float maxCorpseSize = 0.7f;

    public AudioClip deathSound;
    public DeathExplosion deathExplosionPrefab;
    public Experience experiencePrefab;

    // Start is called before the first frame update
    internal void Start()
    {
        base.Start();
        // Static and shared by all enemies; each Start reassigns it with the same layers.
        lineOfSightMask = LayerMask.GetMask("Default", "Level");
        // Setting sharedMaterial recolours every renderer that uses that material, not only this
        // enemy.
        graphics.gameObject.GetComponent<MeshRenderer>().sharedMaterial.color = GameSettings.enemyColor;
        // Scaled once per instance here. health is reset below because base.Start already filled
        // it with the unscaled value.
        maxHealth *= Perk.enemyHealthMultiplier;

        health = maxHealth;
    }

    // Update is called once per frame
    protected void Update()
    {
		if(Level.level != null)
		{
			//Destroy enemies that fly outside of the maze
			if (transform.position.x > Level.level.size.x + 1 ||
				transform.position.x < -1 ||
				transform.position.y > Level.level.size.y + 1 ||
				transform.position.y < -1 ||
				transform.position.z > Level.level.size.z ||
				transform.position.z < -1)
			{

				// OnDeath runs here, so leaving the maze still adds score and spawns the
				// explosion, corpses and drops.
				OnDeath();
				Destroy(gameObject);
			}

            //Destroy invisible enemies after a certain point
            if (Level.level.enemyCount < 3)
            {
                if(!PlayerInLineOfSight(transform.position))
                {
                    // Removed without calling OnDeath, so no score, explosion or drops are
                    // produced.
                    Destroy(gameObject);
                }
            }
        }
    }

    public bool PlayerInLineOfSight(Vector3 pos)
    {
        if(Player.player != null && Player.player.cam != null)
        {
            // Linecast returns true when any Default or Level collider lies in between, so true
            // here means nothing blocks the view.
            bool seenPlayer = !Physics.Linecast(pos, Player.player.cam.transform.position, lineOfSightMask);
            if(!this.seenPlayer && seenPlayer)
            {
                // Latches; nothing here resets seenPlayer to false.
                this.seenPlayer = true;

            }

            return seenPlayer;

        }
        return false;
    }

    public override void TakeDamage(float dmg, Vector3 point)
    {
        base.TakeDamage(dmg, point);
        StartCoroutine(DamageShrink());
        StartCoroutine(DamageFlash());
    }

    public override void OnDeath()
    {
        // Runs first so the dead flag is already set before anything below spawns objects.
        base.OnDeath();

        //Update game state
        GameManager.score += scoreValue;

        //Reduce the number of active enemies
        Level.level.enemyCount--;

        //Spawn a fire-and-forget explosion prefab
        DeathExplosion explosion = Instantiate(deathExplosionPrefab, this.transform.position,
                                                Quaternion.identity, Level.level.transform);
        // The explosion is parented to the level, not the enemy, so it survives the Destroy that
        // follows OnDeath.
        explosion.Explode(GameSettings.enemyColor);
        //Play death noise
        AudioManager.PlayClip(deathSound, transform.position);

        //Turn off the activation glow for the enemy
        rend.material.SetInt("_UseAlt", 0);

        //Leave behind stuck corpses
        int corpses = Nyx.Range(minCorpses, maxCorpses);
        // Range excludes the maximum, so the defaults 3 and 6 give 3 to 5 corpses.
        for(int i = 0; i < corpses;++i)
        {
            // Clones the graphics object with its children, then adds a collider and rigidbody so
            // the pieces fall and settle.
            GameObject corpse = Instantiate(graphics.gameObject, transform.position + Nyx.InsideUnitSphere,Quaternion.identity, Level.level.transform);
            corpse.AddComponent<SphereCollider>();
            var corpseBody = corpse.AddComponent<Rigidbody>();
            corpse.GetComponent<MeshRenderer>().material.color = GameSettings.deadEnemyColor;
            // InsideUnitCircleV3 has z = 0, so the burst only pushes in the XY plane.
            corpseBody.AddForce(Nyx.InsideUnitCircleV3 * 500f);
            corpseBody.mass = 25f;
            float scaleMult = Nyx.Range(minCorpseSize, maxCorpseSize);
            corpse.transform.localScale = new Vector3(scaleMult, scaleMult, scaleMult);
            corpse.layer = 11; //Bodies layer
        }


        //Add experience for player
        int xp = Nyx.Range(minXP, maxXP);
        // Same exclusive maximum, so the defaults 10 and 20 give 10 to 19 orbs.
        for (int i = 0; i < xp; ++i)
        {
            Experience e = Instantiate(experiencePrefab, transform.position + Nyx.InsideUnitSphere,
                                Quaternion.identity, Level.level.transform);
            e.rend.material.color = GameSettings.xpColor;
            //Give it some initial burst
            e.rigid.AddForce(Nyx.InsideUnitCircleV3 * 500f);
        }
        foreach (Drop dropPrefab in possibleDrops)
        {
            // Each drop type rolls independently, so one death can produce several types.
            if (Nyx.value < dropPrefab.GetDropChance())
            {
                // Adding 1 to maxNumber makes the count include maxNumber.
                for (int i = 0, count = Nyx.Range(dropPrefab.minNumber, dropPrefab.maxNumber + 1); i < count; ++i)
                {

                    Drop drop = Instantiate(dropPrefab, transform.position + Nyx.InsideUnitSphere,
                                            Quaternion.identity, Level.level.transform);
                    //Give it some initial burst
                    Rigidbody rigid = drop.GetComponent<Rigidbody>();
                    rigid.AddForce(Nyx.InsideUnitCircleV3 * 500f);
                }
            }
        }


        //A lifesteal perk, which currently causes the player to gain a health.
        if(Nyx.value < Perk.lifestealChance)
        {
            Player.player.TakeDamage(-1);
        }





    }

    public IEnumerator DamageShrink()
    {
        // Snaps to 1 - shrinkAmount on each hit, then regrows one unit per second. With
        // shrinkAmount 0.1 it recovers in about 0.1 seconds and stops on the first frame where x
        // exceeds 1.
        transform.localScale = Vector3.one - new Vector3(shrinkAmount, shrinkAmount, shrinkAmount);
        while (transform.localScale.x <= 1f)
        {
            //You could on the other hand also use Vector3.Lerp() in combination with time.delta to
            //get a continuous animation if that fits the look and feel of your game better.
            transform.localScale += new Vector3(Time.deltaTime, Time.deltaTime, Time.deltaTime);

            yield return null;
        }
    }

    public IEnumerator DamageFlash()
    {
        // Toggles _UseAlt every other frame for 0.2 seconds, so the number of flashes depends on
        // frame rate.
        int i = 0;
        float time = 0.2f;
        while (time > 0)
        {
            if (i % 2 == 0)
            {
                // Reading rend.material gives this renderer its own material instance, so the
                // flash does not affect other enemies.
                if (rend.material.GetInt("_UseAlt") == 0)
                {
                    rend.material.SetInt("_UseAlt",1);
                }
                else
                {
                    rend.material.SetInt("_UseAlt", 0);
                }
            }
            ++i;
            time -= Time.deltaTime;
            yield return null;
        }
		
        //Fail safe
	    rend.material.SetInt("_UseAlt", 0);
    }


}
