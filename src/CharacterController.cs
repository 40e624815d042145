/*
 * Drives the player's NavMeshAgent from right-mouse input and runs melee attacks against clicked
 * Enemy objects. Each frame HandleMovement raycasts the cursor to set a destination or an enemy,
 * and HandleAttack then deals timed damage in range or walks toward that enemy. UpdateAnimation
 * then copies agent speed and attack state onto Animator booleans. The targetEnemy field links
 * these steps, and both clicking the ground and StopAttacking clear it.
 */
using UnityEngine;
using UnityEngine.AI;

public class CharacterController : MonoBehaviour
{
    public float normalSpeed = 2f;
    public float runSpeed = 6f;
    public float doubleClickTime = 0.3f;
    public float attackRange = 1.5f;
    public float attackSpeed = 5f;
    public int attackDamage = 10;

    private float lastClickTime = -1f;
    private Transform currentTarget;
    private float attackTimer;

    private NavMeshAgent agent;
    private Animator animator;

    private bool isHoldingButton;

    private Transform targetEnemy;
    private bool isAttacking;

    private CharacterStats characterStats;

    void Start()
    {
        agent = GetComponent<NavMeshAgent>();
        animator = GetComponent<Animator>();
        characterStats = GetComponent<CharacterStats>();
        // At attackSpeed 5 the interval is 0.2 seconds, so up to five hits a second.
        attackTimer = 1f / attackSpeed;
    }

    void Update()
    {
        // Movement runs first, so an enemy picked by this frame's click is already in targetEnemy
        // when HandleAttack runs.
        HandleMovement();
        HandleAttack();

        UpdateAnimation();
    }

    void HandleMovement()
    {
        if (Input.GetMouseButtonDown(1))
        {
            // A press within doubleClickTime of the previous one walks at normalSpeed, and any
            // other press runs. Because lastClickTime starts at -1, the first press always counts
            // as single and runs.
            if (Time.time - lastClickTime <= doubleClickTime)
            {
                MoveToClickPoint(false);
            }
            else
            {
                MoveToClickPoint(true);
            }
            lastClickTime = Time.time;
        }

        // While the button is held, the destination follows the cursor every frame at the speed
        // that the press chose.
        if (Input.GetMouseButton(1))
        {
            isHoldingButton = true;
            // Any speed other than normalSpeed counts as running. On the frame of the press, the
            // cursor is raycast twice.
            MoveToClickPoint(agent.speed != normalSpeed);
        }
        else
        {
            isHoldingButton = false;
        }
    }

    void HandleAttack()
    {
        if (targetEnemy != null)
        {
            float distanceToTarget = Vector3.Distance(transform.position, targetEnemy.position);

            if (distanceToTarget <= attackRange)
            {
                StartAttacking();
            }
            else
            {
                agent.SetDestination(targetEnemy.position);
                // StopAttacking clears targetEnemy, so the enemy is saved and put back to keep
                // chasing it on later frames while the agent is released to move.
                Transform chasedEnemy = targetEnemy;
                StopAttacking();
                targetEnemy = chasedEnemy;
            }
        }
        else
        {
            StopAttacking();
        }
    }

    void MoveToClickPoint(bool isRunning)
    {
        RaycastHit hit;
        // A miss leaves destination, target and speed as they were. Clicking an Enemy targets it
        // and walks to its current position, and any other hit clears the target.
        if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit))
        {
            if (hit.transform.CompareTag("Enemy"))
            {
                targetEnemy = hit.transform;
                agent.SetDestination(targetEnemy.position);
            }
            else
            {
                targetEnemy = null;
                agent.SetDestination(hit.point);
            }

            agent.speed = isRunning ? runSpeed : normalSpeed;
        }
    }

    void UpdateAnimation()
    {
        // Animation flags need measurable velocity and an exact match with one of the two speeds,
        // so any other agent speed leaves both false.
        bool isWalking = agent.velocity.magnitude > 0.1f && agent.speed == normalSpeed;
        bool isRunning = agent.velocity.magnitude > 0.1f && agent.speed == runSpeed;

        animator.SetBool("isWalking", isWalking);
        animator.SetBool("isRunning", isRunning);
        animator.SetBool("isAttacking", isAttacking);
    }

    private Transform GetClosestEnemy()
    {
        GameObject[] enemies = GameObject.FindGameObjectsWithTag("Enemy");
        Transform closestEnemy = null;
        float closestDistance = Mathf.Infinity;

        foreach (GameObject enemy in enemies)
        {
            float distance = Vector3.Distance(transform.position, enemy.transform.position);
            if (distance < closestDistance)
            {
                closestDistance = distance;
                closestEnemy = enemy.transform;
            }
        }

        return closestEnemy;
    }

    void StartAttacking()
    {
        // Damage goes to the clicked enemy.
        currentTarget = targetEnemy;

        if (currentTarget == null)
        {
            return;
        }

        // The agent is held and the attack continues only while the target has a living
        // CharacterStats on itself or a child; otherwise the attack is dropped.
        CharacterStats characterStats = currentTarget.GetComponentInChildren<CharacterStats>();

        if (characterStats != null && characterStats.isAlive())
        {
            if (isAttacking)
            {
                // The first frame in range only starts the attack, so the first hit lands one
                // interval later: with attackSpeed 5, that is 0.2 seconds after reaching range.
                attackTimer -= Time.deltaTime;
                if (attackTimer <= 0f)
                {
                    attackTimer = 1f / attackSpeed;
                    characterStats.TakeDamage(attackDamage);
                }
            }
            else
            {
                isAttacking = true;
                agent.isStopped = true;

                attackTimer = 1f / attackSpeed;
            }

            // Rotate to face the target smoothly
            if (targetEnemy != null)
            {
                Quaternion targetRotation = Quaternion.LookRotation((targetEnemy.position - transform.position).normalized);
                transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, Time.deltaTime * 5f);
            }
        }
        else
        {
            StopAttacking();
        }
    }

    void StopAttacking()
    {
        isAttacking = false;
        // Releases the agent that StartAttacking held, so movement resumes.
        agent.isStopped = false;
        attackTimer = 1f / attackSpeed;

        animator.SetBool("isAttacking", false);

        targetEnemy = null;
        currentTarget = null;
    }
}
