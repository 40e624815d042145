using UnityEngine;

public class SpawnController : MonoBehaviour
{
    [Header("Prefab to Spawn")]
    public GameObject prefabToSpawn;

    [Header("Spawn Settings")]
    public Transform spawnLocation;
    public float respawnTime = 60f;
    private GameObject currentSpawnedObject;
    /// <summary>
    /// Zero means no death has been recorded. A destroyed object is recorded the same way.
    /// </summary>
    private float deathTime = 0f;

    // Start is called before the first frame update
    void Start()
    {
        SpawnObject();
    }

    // Update is called once per frame
    void Update()
    {
        // Check if the spawned object is dead
        if (currentSpawnedObject == null || IsObjectDead())
        {
            // Start counting time until respawn
            if (deathTime == 0f)
            {
                // Recorded only once per death or destroy: dying at 100 seconds with respawnTime 60
                // spawns again at 160.
                deathTime = Time.time;
            }

            // Check if enough time has passed to respawn
            if (Time.time >= deathTime + respawnTime)
            {
                // Spawn a new object
                SpawnObject();
                deathTime = 0f; // Reset the death time
            }
        }
    }

    // Check if the spawned object is dead
    bool IsObjectDead()
    {
        CharacterStats characterStats = currentSpawnedObject?.GetComponent<CharacterStats>();
        // Dead means health at or below zero. A deactivated object is still referenced, so it is
        // still checked.
        return characterStats != null && !(characterStats.currentHealth > 0);
    }

    /// <summary>
    /// Only the reference is replaced, and the previous instance is left in the scene.
    /// </summary>
    void SpawnObject()
    {
        // Instantiate the prefab at the specified spawn location
        currentSpawnedObject = Instantiate(prefabToSpawn, spawnLocation.position, spawnLocation.rotation);
    }
}
