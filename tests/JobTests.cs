using System;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using Xunit;

// The tests share the stand-in's static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test builds the start's scene anew, lets the camera settle and plays it through the
/// start's typed commands and the stand-in's frame loop.
/// </summary>
public class JobTests
{
    public JobTests()
    {
        Program.Build();
        // 180 frames are three seconds, which the tests expect to be enough for the camera to
        // reach its resting place before the first assert.
        Run("wait 180");
    }

    static void Run(params string[] lines)
    {
        foreach (string line in lines)
        {
            Program.Run(line);
        }
    }

    // What the commands print.
    static string Output(params string[] lines)
    {
        // Console.Out is swapped for a StringWriter and put back in finally, so a command that
        // throws still leaves the console as it was.
        TextWriter console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
            Run(lines);
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString();
    }

    /// <summary>
    /// Tag look-ups see active objects only, so Enemy is the spawner's live copy, never the prefab,
    /// and is null while no copy is alive.
    /// </summary>
    static GameObject Player => GameObject.FindWithTag("Player");
    static GameObject Enemy => GameObject.FindWithTag("Enemy");

    static bool Flag(GameObject character, string name) => character.GetComponent<Animator>().GetBool(name);

    // Puts the cursor on the pixel where the camera shows that point now.
    static void Aim(Vector3 world)
    {
        Vector3 pixel = Camera.main.WorldToScreenPoint(world);
        // Invariant formatting writes a point for the decimal, which matches the invariant parse
        // in Program's mouse command.
        Run(FormattableString.Invariant($"mouse {pixel.x} {pixel.y}"));
    }

    static void RightClick(Vector3 world)
    {
        Aim(world);
        // A press and a release before one wait make a single frame in which button 1 is down,
        // after which it is no longer held.
        Run("press 1", "release 1", "wait 1");
    }

    /// <summary>
    /// A within of 0 demands exactly the same position.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual, float within = 0.05f) =>
        Assert.True(Vector3.Distance(expected, actual) <= within, actual + " is not near " + expected);

    [Fact]
    public void CameraFollowsThePlayerAtItsOffsetAndScrollAndMiddleDragMoveIt()
    {
        Transform camera = Camera.main.transform;
        var controller = camera.GetComponent<CameraController>();
        // At rest the camera stands 10 above the player at the origin and 14.14 back on both x and
        // z, which is a horizontal distance of 20 at 45 degrees, and it looks straight at the
        // player.
        Near(new Vector3(-14.14f, 10f, -14.14f), camera.position);
        Near((Player.transform.position - camera.position).normalized, camera.rotation * Vector3.forward, 0.001f);

        Player.transform.position = new Vector3(4f, 0f, 0f);
        // With the player moved 4 along x, the camera is expected to follow by the same 4 and to
        // come down to the new height of 5.
        Run("axis Mouse ScrollWheel 1", "wait 300");
        Assert.Equal(5f, controller.m_Height);
        Near(new Vector3(-10.14f, 5f, -14.14f), camera.position);

        controller.middleMouseButtomChangeAngle = true;
        // One frame of Mouse X 9 with the middle button held should move the x and z offset from
        // (-14.14, -14.14) to (-20, 0), a turn of 45 degrees about the player at (4, 0, 0) that
        // keeps the horizontal distance at 20.
        Run("press 2", "axis Mouse X 9", "wait 1", "release 2", "wait 300");
        Near(new Vector3(-16f, 5f, 0f), camera.position);
    }

    [Fact]
    public void CameraHeightStaysWithin0To30()
    {
        var controller = Camera.main.GetComponent<CameraController>();
        // Scrolls far past each end in a single frame, so the height has to be clamped and not
        // only stepped.
        Run("axis Mouse ScrollWheel -9", "wait 1");
        Assert.Equal(30f, controller.m_Height);
        Run("axis Mouse ScrollWheel 9", "wait 1");
        Assert.Equal(0f, controller.m_Height);
    }

    [Fact]
    public void RightClickRunsThereADoubleClickWalksAHeldButtonFollowsAndAMissChangesNothing()
    {
        var hero = Player.GetComponent<CharacterController>();
        var agent = Player.GetComponent<NavMeshAgent>();
        RightClick(new Vector3(0f, 0f, -5f));
        Run("wait 1");
        Assert.Equal(hero.runSpeed, agent.speed);
        Assert.True(Flag(Player, "isRunning"));
        Run("wait 120");
        Near(new Vector3(0f, 0f, -5f), Player.transform.position);

        Aim(new Vector3(0f, 0f, 5f));
        // The second press comes one frame after the first click and is then held for 10 frames,
        // which the test expects to count as a double click.
        Run("press 1", "release 1", "wait 1", "press 1", "wait 10");
        Assert.Equal(hero.normalSpeed, agent.speed);
        Assert.True(Flag(Player, "isWalking"));
        // Moving the cursor while the button is held should move the destination with it.
        Aim(new Vector3(5f, 0f, -5f));
        Run("wait 1", "release 1", "wait 300");
        Near(new Vector3(5f, 0f, -5f), Player.transform.position);
        Assert.Equal(hero.normalSpeed, agent.speed);

        // Pixel (400, 599) is at the top middle of the screen; the camera tilts down about 27
        // degrees (10 up over 20 back), less than its 30 degree half field of view, so that ray
        // passes above the ground and hits nothing.
        Run("mouse 400 599", "press 1", "release 1", "wait 60");
        Near(new Vector3(5f, 0f, -5f), Player.transform.position);
        Assert.False(Flag(Player, "isRunning"));
    }

    [Fact]
    public void RightClickOnAnEnemyHitsThatOneEveryFifthOfASecondUntilItDies()
    {
        // The large armor keeps the player unhurt by the enemies during the fight.
        Player.GetComponent<CharacterStats>().armor = 1000;
        GameObject enemy = Enemy;
        enemy.transform.position = new Vector3(-1.2f, 0f, -0.6f);
        var stats = enemy.GetComponent<CharacterStats>();
        // A second enemy, closer to the player than the clicked one, checks that the attack goes
        // to the enemy under the cursor.
        GameObject nearer = UnityEngine.Object.Instantiate(enemy, new Vector3(0.7f, 0f, 0.7f), Quaternion.identity);
        // One frame lets Engine.Frame send Start to the copy's scripts before anything else
        // happens.
        Run("wait 1");

        RightClick(enemy.transform.position);
        Assert.True(Flag(Player, "isAttacking"));
        // The first hit of 10 is expected within 15 frames of the click, and the next one 12
        // frames, a fifth of a second, later; the remaining eight hits need 96 frames, well inside
        // the last 120.
        Run("wait 14");
        Assert.Equal(90, stats.currentHealth);
        Run("wait 12");
        Assert.Equal(80, stats.currentHealth);
        Run("wait 120");
        Assert.False(enemy.activeSelf);
        Assert.False(Flag(Player, "isAttacking"));
        Assert.Equal(100, nearer.GetComponent<CharacterStats>().currentHealth);
    }

    [Fact]
    public void EnemyChasesAPlayerInChaseRangeAndHitsItInAttackRange()
    {
        GameObject enemy = Enemy;
        // (4, 0, 4) is about 8.5 from the enemy at (10, 0, 10).
        Player.transform.position = new Vector3(4f, 0f, 4f);
        Run("wait 1");
        Assert.True(Flag(enemy, "isRunning"));
        Run("wait 150");
        Assert.True(Vector3.Distance(enemy.transform.position, Player.transform.position) <= 1f);
        Assert.True(Player.GetComponent<CharacterStats>().currentHealth < 100);
    }

    [Fact]
    public void EnemyOutOfChaseRangeStandsThenGoesHomeAfterTheDelayAndHalts()
    {
        GameObject enemy = Enemy;
        Player.transform.position = new Vector3(4f, 0f, 4f);
        Run("wait 60");
        // The player jumps about 21 away from the spawn point; the enemy is expected to stand
        // still for 290 frames and be running by 310, so the wait lies near five seconds.
        Player.transform.position = new Vector3(-5f, 0f, -5f);
        Run("wait 1");
        Vector3 stood = enemy.transform.position;
        Run("wait 290");
        Near(stood, enemy.transform.position, 0f);
        Assert.False(Flag(enemy, "isRunning"));

        Run("wait 20");
        Assert.True(Flag(enemy, "isRunning"));
        Run("wait 120");
        Vector3 home = enemy.transform.position;
        // Within 0.5 of home, the enemy is expected to stop running and then stay exactly where it
        // is.
        Assert.True(Vector3.Distance(home, new Vector3(10f, 0f, 10f)) <= 0.5f);
        Assert.False(Flag(enemy, "isRunning"));
        Run("wait 60");
        Near(home, enemy.transform.position, 0f);
    }

    [Fact]
    public void EnemyGoesHomeAtOnceWhenThePlayerIsPastTheLeash()
    {
        GameObject enemy = Enemy;
        enemy.GetComponent<EnemyController>().maxChaseDistance = 8f;
        Player.transform.position = new Vector3(5f, 0f, 5f);
        Run("wait 30");
        // (3, 0, 3) is about 9.9 from the spawn point, past the 8 set above, while (5, 0, 5) was
        // about 7.1; the enemy is expected to turn for home within 10 frames.
        Player.transform.position = new Vector3(3f, 0f, 3f);
        Vector3 chased = enemy.transform.position;
        Run("wait 10");
        var spawn = new Vector3(10f, 0f, 10f);
        Assert.True(Vector3.Distance(enemy.transform.position, spawn) < Vector3.Distance(chased, spawn) - 0.5f);
    }

    [Fact]
    public void StatsTakeDamageLessArmorDieSpendOnlyManaThereIsAndLevelUp()
    {
        GameObject player = Player;
        var stats = player.GetComponent<CharacterStats>();
        stats.armor = 5;
        // With armor 5, a hit of 30 takes 25 health, so 100 becomes 75.
        stats.TakeDamage(30);
        Assert.Equal(75, stats.currentHealth);

        // Spending 80 when only 70 is left fails and spends nothing.
        Assert.True(stats.UseMana(30));
        Assert.False(stats.UseMana(80));
        Assert.Equal(70, stats.currentMana);
        // Mana is expected to rise by 5 on the next frame, then not again 31 frames later, but
        // again by 62 frames, a little over one second.
        Run("wait 1");
        Assert.Equal(75, stats.currentMana);
        Run("wait 30");
        Assert.Equal(75, stats.currentMana);
        Run("wait 31");
        Assert.Equal(80, stats.currentMana);

        // The level ups are expected to refill health and mana to the new maximum, so the earlier
        // 75 and 80 both become 121.
        stats.AddXP(250);
        Assert.Equal(3, stats.level);
        Assert.Equal(25, stats.currentXP);
        Assert.Equal(156, stats.xpToNextLevel);
        Assert.Equal(121, stats.maxHealth);
        Assert.Equal(121, stats.currentHealth);
        Assert.Equal(121, stats.currentMana);

        // 200 is more than the 121 health, so the player is deactivated at once, inside
        // TakeDamage.
        stats.TakeDamage(200);
        Assert.False(player.activeSelf);
    }

    [Fact]
    public void HealthRegeneratesAtTheFlooredRateOnlyAfterTheDelayThatEvenArmoredHitsRestart()
    {
        var stats = Player.GetComponent<CharacterStats>();
        // The rates are expected to be floored, so 5.9 heals 5 a tick and 0.9 gives no mana,
        // leaving mana at 70.
        stats.healthRegenRate = 5.9f;
        stats.manaRegenRate = 0.9f;
        stats.TakeDamage(30);
        stats.UseMana(30);
        Run("wait 590");
        stats.armor = 15;
        // Armor 15 against a hit of 10 takes no health, yet the test expects this hit to restart
        // the regeneration delay.
        stats.TakeDamage(10);
        Assert.Equal(70, stats.currentHealth);
        // No regeneration by 590 frames but some by 610 puts the delay near ten seconds; after
        // that a tick is due each second, with none within 50 frames and one by 70.
        Run("wait 590");
        Assert.Equal(70, stats.currentHealth);
        Run("wait 20");
        Assert.Equal(75, stats.currentHealth);
        Run("wait 50");
        Assert.Equal(75, stats.currentHealth);
        Run("wait 20");
        Assert.Equal(80, stats.currentHealth);
        Assert.Equal(70, stats.currentMana);
    }

    [Fact]
    public void HealthBarShowsTheHealthAtTargetPlusOffsetWithTheCameraRotation()
    {
        // 30 damage out of 100 should show as 0.7 on the player's bar.
        Player.GetComponent<CharacterStats>().TakeDamage(30);
        Player.transform.position = new Vector3(3f, 0f, 1f);
        Run("wait 300");
        var slider = Player.transform.GetComponentInChildren<Slider>();
        Assert.Equal(0.7f, slider.value, 3);
        Near(new Vector3(3f, 2f, 1f), slider.transform.position, 0f);
        Near(Camera.main.transform.rotation * Vector3.forward, slider.transform.rotation * Vector3.forward, 0.001f);
        // The enemy's bar belongs to a spawned copy, and it is expected to follow that copy, not
        // the prefab.
        Near(Enemy.transform.position + Vector3.up * 2f, Enemy.transform.GetComponentInChildren<Slider>().transform.position, 0f);
    }

    [Fact]
    public void SpawnerRespawnsRespawnTimeAfterTheSpawnedOneDiesAndNotBefore()
    {
        GameObject first = Enemy;
        Near(new Vector3(10f, 0f, 10f), first.transform.position, 0f);
        // The deactivation happens inside TakeDamage, so the Enemy look-up is null straight away.
        first.GetComponent<CharacterStats>().TakeDamage(1000);
        Assert.Null(Enemy);
        // None by 3590 frames and one by 3610 put the respawn near 60 seconds after the death.
        Run("wait 3590");
        Assert.Null(Enemy);
        Run("wait 20");
        // Assert.Single also checks that exactly one copy was made.
        GameObject second = Assert.Single(GameObject.FindGameObjectsWithTag("Enemy"));
        Assert.NotSame(first, second);
        Near(new Vector3(10f, 0f, 10f), second.transform.position, 0f);
    }

    [Fact]
    public void Key1LoadsAtTheLoadBuildingAndKey2UnloadsForAPointAtTheUnloadBuilding()
    {
        var cargo = Player.GetComponent<CargoController>();
        RightClick(new Vector3(6f, 0f, 0f));
        Run("wait 120");
        // Output captures what the command prints, here the load message that Debug.Log writes.
        Assert.Contains("Náklad nakladený +1", Output("key Alpha1", "wait 1"));
        Assert.Equal("Score: 0    Cargo: 1", cargo.uiText.text);
        // Unloading at the load building changes nothing, since the unload building is 12 units
        // away.
        Run("key Alpha2", "wait 1");
        Assert.Equal("Score: 0    Cargo: 1", cargo.uiText.text);

        RightClick(new Vector3(-6f, 0f, 0f));
        Run("wait 180", "key Alpha2", "wait 1");
        Assert.Equal("Score: 1    Cargo: 0", cargo.uiText.text);
        Assert.Contains("Nemáte žiadny náklad na vyloženie!", Output("key Alpha2", "wait 1"));
        Assert.Equal("Score: 1    Cargo: 0", cargo.uiText.text);

        cargo.loadBuilding = null;
        Assert.Contains("Warning: Nastavte budovu na interakciu!", Output("key Alpha1", "wait 1"));
    }

    [Fact]
    public void ABuildingExactlyInteractionRangeAwayCountsAsNear()
    {
        var cargo = Player.GetComponent<CargoController>();
        // The load building is at (6, 0, 0), so 4.99 leaves the player 1.01 away, just outside a
        // range of 1, and 5 leaves it exactly 1 away.
        Player.transform.position = new Vector3(4.99f, 0f, 0f);
        Run("key Alpha1", "wait 1");
        Assert.Equal(0, cargo.cargo);
        Player.transform.position = new Vector3(5f, 0f, 0f);
        Run("key Alpha1", "wait 1");
        Assert.Equal(1, cargo.cargo);
    }

    [Fact]
    public void SelectingThePlayerDrawsTheInteractionRangesBlueAndRed()
    {
        // Blue is drawn round the load building and red round the unload building, in that order,
        // each with radius 1, the same range the previous test finds.
        Assert.Equal(
            "Gizmos: wire sphere at (6.00, 0.00, 0.00), radius 1, RGBA(0.000, 0.000, 1.000, 1.000)" + Environment.NewLine +
            "Gizmos: wire sphere at (-6.00, 0.00, 0.00), radius 1, RGBA(1.000, 0.000, 0.000, 1.000)" + Environment.NewLine,
            Output("select Player"));
    }
}
