/*
 * Tracks one character's health, mana, armor and experience. Update regenerates mana once a
 * second, and health once a second after timeBeforeHealthRegen has passed since the last hit.
 * TakeDamage, AddXP and UseMana change the values from outside, and a FloatingHealthBar found
 * among the children shows health.
 */
using UnityEngine;

public class CharacterStats : MonoBehaviour
{
    public int maxHealth = 100;
    public float healthRegenRate = 5f;
    public float timeBeforeHealthRegen = 10f;
    public int maxMana = 100;
    public float manaRegenRate = 5f;
    public int armor;
    public int level = 1;
    public int currentXP;
    public int xpToNextLevel = 100;
    public int currentHealth { get; private set; }
    public int currentMana { get; private set; }
    private float lastHealthRegenerationTime;
    private float lastManaRegenerationTime;
    private float lastDamageTime;
    [SerializeField] private FloatingHealthBar healthBar;

    void Start()
    {
        currentHealth = maxHealth;
        currentMana = maxMana;
        // Overwrites the serialized bar with one found on this object or a child.
        healthBar = GetComponentInChildren<FloatingHealthBar>();
        healthBar.UpdateHealthBar(currentHealth, maxHealth);
    }

    void Update()
    {
        RegenerateMana();

        if (Time.time > lastDamageTime + timeBeforeHealthRegen)
        {
            RegenerateHealth();
        }
    }

    public void TakeDamage(int damageAmount)
    {
        // Armor subtracts a flat amount and damage never heals: 10 against armor 3 deals 7, and
        // against armor 15 deals 0 yet still delays health regeneration.
        int actualDamage = Mathf.Max(damageAmount - armor, 0);
        currentHealth -= actualDamage;

        healthBar.UpdateHealthBar(currentHealth, maxHealth);

        lastDamageTime = Time.time;

        if (currentHealth <= 0)
        {
            Die();
        }
    }

    private void RegenerateMana()
    {
        if (currentMana < maxMana && Time.time > lastManaRegenerationTime + 1f)
        {
            // Only whole points are added: a rate of 5.7 adds 5 once per second.
            currentMana += Mathf.FloorToInt(manaRegenRate);
            currentMana = Mathf.Min(currentMana, maxMana);
            lastManaRegenerationTime = Time.time;
        }
        healthBar.UpdateHealthBar(currentHealth, maxHealth);
    }

    private void RegenerateHealth()
    {
        if (currentHealth < maxHealth && Time.time > lastHealthRegenerationTime + 1f)
        {
            int healthToRegen = Mathf.FloorToInt(healthRegenRate);
            currentHealth = Mathf.Min(currentHealth + healthToRegen, maxHealth);
            lastHealthRegenerationTime = Time.time;
        }
        healthBar.UpdateHealthBar(currentHealth, maxHealth);
    }

    public bool UseMana(int manaAmount)
    {
        if (currentMana >= manaAmount)
        {
            currentMana -= manaAmount;
            return true;
        }
        // With too little mana, nothing is spent.
        return false;
    }

    public void AddXP(int xpAmount)
    {
        currentXP += xpAmount;

        // One large gain can raise several levels: 250 XP from level 1 spends 100, then 125,
        // leaving 25 toward 156 at level 3.
        while (currentXP >= xpToNextLevel)
        {
            LevelUp();
        }
    }

    private void LevelUp()
    {
        level++;
        currentXP -= xpToNextLevel;
        xpToNextLevel = Mathf.FloorToInt(xpToNextLevel * 1.25f);

        maxHealth = Mathf.FloorToInt(maxHealth * 1.1f);
        // Each level raises maximum health and mana by 10 percent, floored, and refills both: 100
        // becomes 110, then 121.
        currentHealth = maxHealth;

        maxMana = Mathf.FloorToInt(maxMana * 1.1f);
        currentMana = maxMana;
    }

    private void Die()
    {
        // Deactivating the object also halts its Update, so regeneration stops.
        gameObject.SetActive(false);
    }

    public bool isAlive()
    {
        return currentHealth > 0;
    }
}
