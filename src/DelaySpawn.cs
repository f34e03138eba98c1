/*
 * Spawns one copy of Prefab at this object's position and rotation after Delay seconds.
 */
using UnityEngine;

public class DelaySpawn : MonoBehaviour
{
    public GameObject Prefab;

    public float Delay;

    void Start()
    {
        Invoke("Spawn", Delay);
    }

    void Spawn()
    {
        Instantiate(Prefab, transform.position, transform.rotation);
    }
}
