/*
 * Drives the level exit. When it spawns, it plays a sound and tints its particles and material
 * with GameSettings.exitColor. Each frame it scrolls its texture and turns to face the player. On
 * the player's first touch it pulls the player in for two seconds, then asks GameManager for the
 * next level; the static exitOpen is true only during that pull.
 */
using System.Collections;
using Gallanix;
using UnityEngine;

public class Exit : MonoBehaviour
{
    ParticleSystem particleSys;
    ParticleSystem.MainModule main;
    ParticleSystem.Particle[] particles;

    public MeshRenderer rend;

    public AudioClip exitSound;

    /// <summary>
    /// Set on the first player contact so later trigger events do not start the pull again.
    /// </summary>
    bool exited;

    public float suckSpeed = 25;
    public float animateSpeed = 2;

    public static bool exitOpen = false;

    void Start()
    {
        AudioManager.PlayClip(exitSound, transform.position);

        particleSys = GetComponent<ParticleSystem>();
        main = particleSys.main;
        main.startColor = GameSettings.exitColor;

        // sharedMaterial changes the material asset itself, so every renderer using it takes on
        // the exit colour.
        rend.sharedMaterial.color = GameSettings.exitColor;
    }

    void Update()
    {
        rend.sharedMaterial.mainTextureOffset = new Vector2(0, Time.time * animateSpeed);
        transform.LookAt(Player.position);
    }

    void OnTriggerEnter(Collider other)
    {
        if(other.gameObject.CompareTag("Player") && !exited)
        {
            exited = true;
            StartCoroutine(GoToNextLevel());
        }
    }

    IEnumerator GoToNextLevel()
    {
        Player.player.canTakeDamage = false;
        Player.player.helix.enabled = false;

        exitOpen = true;

        // Two seconds at suckSpeed 25 move the player at most 50 units toward the exit.
        float time = 2;
        while(time > 0)
        {
            time -= Time.deltaTime;
            Player.player.transform.position = Vector3.MoveTowards(Player.player.transform.position, transform.position, suckSpeed * Time.deltaTime);
            // Gravity is switched off on every frame of the pull and switched back on after it.
            Player.player.rigid.useGravity = false;
            yield return null;
        }

        Player.player.rigid.useGravity = true;
        Player.player.canTakeDamage = true;
        Player.player.helix.enabled = true;

        exitOpen = false;

        StartCoroutine(GameManager.manager.NextLevel());

        yield break;
    }
}
