using UnityEngine;

/// <summary>
/// Plays one of its clips at random on the AudioSource of the same object.
/// </summary>
public class AudiosPlay : MonoBehaviour
{
    public AudioClip[] clips;

    public void RandomPlay()
    {
        AudioSource source = GetComponent<AudioSource>();
        if (source == null || clips == null || clips.Length == 0)
        {
            return;
        }
        source.clip = clips[Random.Range(0, clips.Length)];
        source.Play();
    }
}
