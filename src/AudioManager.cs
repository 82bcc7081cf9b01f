using Gallanix;
using UnityEngine;

/// <summary>
/// Plays each clip once on a throwaway AudioSource, removed when the clip ends. randomPitch varies
/// the pitch (0.9-1.1) so repeated shots and pickups differ; spatial makes a sound at the listener
/// 3D rather than flat 2D. Sounds at a point are always 3D. A null clip plays nothing.
/// </summary>
public static class AudioManager
{
    public static void PlayClip(AudioClip clip, bool randomPitch, bool spatial)
    {
        Play(clip, Camera.main != null ? Camera.main.transform.position : Vector3.zero, randomPitch, spatial);
    }

    public static void PlayClip(AudioClip clip, bool randomPitch)
    {
        PlayClip(clip, randomPitch, false);
    }

    public static void PlayClip(AudioClip clip, Vector3 point)
    {
        Play(clip, point, false, true);
    }

    public static void PlayClip(AudioClip clip, Vector3 point, bool randomPitch)
    {
        Play(clip, point, randomPitch, true);
    }

    static void Play(AudioClip clip, Vector3 point, bool randomPitch, bool spatial)
    {
        if (clip == null)
        {
            return;
        }
        GameObject g = new GameObject("Audio: " + clip.name);
        g.transform.position = point;
        AudioSource source = g.AddComponent<AudioSource>();
        source.clip = clip;
        source.pitch = randomPitch ? Nyx.Range(0.9f, 1.1f) : 1;
        source.spatialBlend = spatial ? 1 : 0;
        source.Play();
        Object.Destroy(g, clip.length / source.pitch);
    }
}
