/*
 * Runs an enemy that guards its spawn point against the nearest object tagged Player. Each frame
 * Update measures the player's distance and both distances to spawn, then picks one branch. It
 * attacks within attackRange, and chases within chaseRange while both it and the player stay
 * within maxChaseDistance of spawn. It returns home when either leaves that range, and otherwise
 * waits out stopChasingTimer before returning. The helper methods set the NavMeshAgent's isStopped
 * flag and destination and the Animator's isRunning and isAttacking flags to match.
 */
using UnityEngine.AI;
using UnityEngine;

public class EnemyController : MonoBehaviour
{
    public float chaseRange = 10f;
    public float returnToSpawnDelay = 5f;
    public float maxChaseDistance = 50f;
    public float stoppingDistance = 0.5f;
    public float attackRange = 1f;
    public int attackDamage = 10;

    private Vector3 spawnPosition;
    private bool isReturningToSpawn;
    private float stopChasingTimer;

    private Transform currentTarget;

    private bool isAttacking;
    /// <summary>
    /// Being static, this rate is shared by every enemy, so a change affects all of them.
    /// </summary>
    public static float attackSpeed = 5f;
    private float attackTimer;

    private Animator animator;
    private NavMeshAgent navMeshAgent;
    private CharacterStats enemyCharacterStats;

    private void Start()
    {
        animator = GetComponent<Animator>();
        navMeshAgent = GetComponent<NavMeshAgent>();

        isAttacking = false;
        attackTimer = 1f / attackSpeed;

        stopChasingTimer = returnToSpawnDelay;
        isReturningToSpawn = false;

        // The chase limit and the return point are measured from where the enemy stands at Start.
        spawnPosition = transform.position;
    }

    private void Update()
    {
        currentTarget = GetClosestPlayer();

        if (currentTarget == null)
        {
            StopAttacking();
            ReturnToSpawnPosition();
            return;
        }

        float distanceToTarget = Vector3.Distance(currentTarget.position, transform.position);
        float distanceToSpawn = Vector3.Distance(transform.position, spawnPosition);
        float playerDistanceToSpawn = Vector3.Distance(currentTarget.position, spawnPosition);
        CharacterStats playerCharacterStats = currentTarget.GetComponentInChildren<CharacterStats>();

        if (distanceToTarget <= attackRange)
        {
            if (!isAttacking)
            {
                StartAttacking();
            }

            // StartAttacking and the countdown run in the same frame, so with attackSpeed 5 the
            // first hit lands about 0.2 seconds after the player enters range.
            if (isAttacking)
            {
                attackTimer -= Time.deltaTime;
                if (attackTimer <= 0f)
                {
                    attackTimer = 1f / attackSpeed;
                    playerCharacterStats.TakeDamage(attackDamage);
                }
            }

            Quaternion targetRotation = Quaternion.LookRotation((currentTarget.position - transform.position).normalized);
            transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, Time.deltaTime * 5f);
        }
        else if (distanceToTarget <= chaseRange && distanceToSpawn <= maxChaseDistance && playerDistanceToSpawn <= maxChaseDistance)
        {
            // With chaseRange 10 and maxChaseDistance 50, a player 8 away is chased while the
            // enemy is 20 and the player 25 from spawn, but not once the player is 55 from spawn.
            StopAttacking();
            ChasePlayer(currentTarget);
            // Each chasing frame refills the wait, so the countdown starts fresh when the player
            // next slips out of chase range.
            stopChasingTimer = returnToSpawnDelay;
        }
        else if (distanceToSpawn > maxChaseDistance || playerDistanceToSpawn > maxChaseDistance)
        {
            StopAttacking();
            ReturnToSpawnPosition();
        }
        else
        {
            StopAttacking();

            stopChasingTimer -= Time.deltaTime;

            // The timer is refilled only while chasing, so once it runs out every later frame of
            // this branch keeps sending the enemy home.
            if (stopChasingTimer <= 0f)
            {
                ReturnToSpawnPosition();
            }

            // Until the timer runs out isReturningToSpawn is false, so the enemy stands still for
            // returnToSpawnDelay, 5 seconds by default. It then walks home and stops within
            // stoppingDistance of spawn.
            if (isReturningToSpawn)
            {
                if (Vector3.Distance(transform.position, spawnPosition) <= stoppingDistance)
                {
                    StopReturningToSpawn();
                }
            }
            else
            {
                StopChasing();
            }
        }


    }

    private Transform GetClosestPlayer()
    {
        GameObject[] players = GameObject.FindGameObjectsWithTag("Player");
        Transform closestPlayer = null;
        float closestDistance = Mathf.Infinity;

        foreach (GameObject player in players)
        {
            float distance = Vector3.Distance(transform.position, player.transform.position);
            if (distance < closestDistance)
            {
                closestDistance = distance;
                closestPlayer = player.transform;
            }
        }

        return closestPlayer;
    }

    private void StartAttacking()
    {
        isAttacking = true;
        animator.SetBool("isAttacking", true);
        animator.SetBool("isRunning", false);
        // Halts the agent so the enemy stands while hitting; ChasePlayer or ReturnToSpawnPosition
        // releases it.
        navMeshAgent.isStopped = true;
        attackTimer = 1f / attackSpeed;
    }

    private void StopAttacking()
    {
        isAttacking = false;
        animator.SetBool("isAttacking", false);
        attackTimer = 1f / attackSpeed;
        // Every branch of Update except attacking calls this, so each such frame sets the agent
        // speed to 4.5.
        navMeshAgent.speed = 4.5f;
    }

    private void ChasePlayer(Transform target)
    {
        navMeshAgent.isStopped = false;
        navMeshAgent.SetDestination(target.position);
        animator.SetBool("isRunning", true);
        isReturningToSpawn = false;
    }

    private void StopChasing()
    {
        navMeshAgent.isStopped = true;
        animator.SetBool("isRunning", false);
    }

    private void ReturnToSpawnPosition()
    {
        // Halts the enemy once it is home, whichever branch sent it.
        if (Vector3.Distance(transform.position, spawnPosition) <= stoppingDistance)
        {
            StopReturningToSpawn();
            return;
        }

        isReturningToSpawn = true;
        navMeshAgent.isStopped = false;
        navMeshAgent.SetDestination(spawnPosition);
        animator.SetBool("isRunning", true);
    }

    private void StopReturningToSpawn()
    {
        isReturningToSpawn = false;
        navMeshAgent.isStopped = true;
        animator.SetBool("isRunning", false);
    }
}
