/*
 * Each chop costs one health and spawns one WoodPrefab, so a tree with health 10 yields ten wood
 * pieces before it is destroyed.
 */
using UnityEngine;

public class Tree : MonoBehaviour
{
    public int health = 10;

    public GameObject WoodPrefab;
    public AudioClip OnChopSound;

    public void Chop()
    {
        SFX.instance.PlaySound(OnChopSound);
        health--;
        Instantiate(WoodPrefab, transform.position, Quaternion.identity);
        if (health <= 0)
        {
            Destroy(gameObject);
        }
    }
}
