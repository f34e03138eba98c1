/*
 * Spawns random enemy prefabs on a ring around City every spawnRate seconds, while the live enemy
 * count stays under the current level's MaxEnemyCount.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnemySpawner : MonoBehaviour
{
    public City City;

    public GameObject[] enemyPrefabs;

    public float spawnRate = 5f;
    float timer;

    [SerializeField]
    private float m_spawnRadiusMutl;

    void Update()
    {
        timer += Time.deltaTime;

        if (timer > spawnRate && m_enemies.Count < City.CurrentLevelConfig.MaxEnemyCount)
        {
            SpawnEnemy();
            // The timer resets only on a spawn, so at the cap it keeps running and the next spawn
            // comes on the first frame a slot frees.
            timer = 0f;
        }
        // Destroyed enemies compare equal to null, so pruning them frees capacity.
        m_enemies.RemoveWhere(x => x == null);
    }

    private HashSet<GameObject> m_enemies = new();
    void SpawnEnemy()
    {
        // create enemy on a ring around the city
        var dir = new Vector3(Random.Range(-1f, 1f), 0f, Random.Range(-1f, 1f)).normalized;
        var pos = City.transform.position + dir * City.CityRadius * m_spawnRadiusMutl;
        var enemy = Instantiate(enemyPrefabs[Random.Range(0, enemyPrefabs.Length)], pos, Quaternion.identity);
        m_enemies.Add(enemy);
    }
}
