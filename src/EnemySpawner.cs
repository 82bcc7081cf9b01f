/*
 * Enemy that, while the player is in line of sight, fills a timer and spins and emits particles
 * faster as it fills. When the timer reaches a spawn time drawn with Nyx.Range from minSpawnTime
 * and maxSpawnTime, it launches a weakened copy of an enemy prefab picked with Nyx.Choice and
 * draws a new time. The timer keeps its value while the player is out of sight.
 */
using Gallanix;
using UnityEngine;

public class EnemySpawner : Enemy {
    private float elapsedTime;
    private float spawnTime;
    public ParticleSystem particleSystem;
    private ParticleSystem.MainModule main;
    private ParticleSystem.EmissionModule emission;

    public float minSpawnTime = 1;
    public float maxSpawnTime = 5;

    public float minSpinRate = 1;
    public float maxSpinRate = 10;

    public float minEmissionRate = 500f;
    public float maxEmissionRate = 1000;

    public float kickForce = 50;

    internal void Start() {
        base.Start();
        spawnTime = Nyx.Range(minSpawnTime, maxSpawnTime);

        main = particleSystem.main;
        emission = particleSystem.emission;
        main.startColor = GameSettings.enemyColor;
    }

    void Update() {
        base.Update();
        if (PlayerInLineOfSight(transform.position)) {
            elapsedTime += Time.deltaTime;

            // elapsedTime / spawnTime runs from 0 to 1. With the defaults and a spawnTime of 4, at
            // 2 seconds the spin is 5.5 degrees per second and emission is 750 per second.
            transform.Rotate(0, Time.deltaTime * Mathf.Lerp(minSpinRate, maxSpinRate, elapsedTime / spawnTime), 0);
            emission.rateOverTime = Mathf.Lerp(minEmissionRate, maxEmissionRate, elapsedTime / spawnTime);

            if (elapsedTime >= spawnTime) {
                // reset
                spawnTime = Nyx.Range(minSpawnTime, maxSpawnTime);
                elapsedTime = 0;

                // spawn new enemy
                Enemy e = Nyx.Choice(Level.level.enemyPrefabs);
                // Re-picks until the chosen prefab is not named "Enemy Spawner", so a spawner
                // never spawns another. The prefab list needs at least one other prefab for this
                // loop to end.
                while(e.gameObject.name == "Enemy Spawner") {
                    e = Nyx.Choice(Level.level.enemyPrefabs);
                }
                Enemy spawned = Instantiate(e, transform.position, Quaternion.identity, Level.level.transform);
                
                // reduce rewards
                spawned.minXP = 0;
                spawned.maxXP = 1;

                // reduce health
                spawned.maxHealth /= 2;
                spawned.health = spawned.maxHealth;

                // shoot out
                spawned.GetComponent<Rigidbody>().AddForce(transform.forward * kickForce);

                Level.level.enemyCount++;
            }
        }
    }
}
