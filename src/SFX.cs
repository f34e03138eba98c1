/*
 * Plays one-shot sounds through a global instance that Awake sets. Each clip gets a fresh copy of
 * the Player prefab, which is destroyed after the clip's length.
 */
using UnityEngine;

public class SFX : MonoBehaviour
{
    public static SFX instance;

    public GameObject Player;

    void Awake()
    {
        instance = this;
    }

    public void PlaySound(AudioClip clip)
    {
        if (clip == null) return;
        var audioObject = Instantiate(Player, transform.position, Quaternion.identity);
        audioObject.GetComponent<AudioSource>().PlayOneShot(clip);
        Destroy(audioObject, clip.length);
    }
}
