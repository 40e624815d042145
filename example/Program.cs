// The start: does the engine's and the scene's part. It builds the scene in code, reads typed
// commands from standard input, runs frames on the stand-in's frame loop and prints what the
// screen shows.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;

public static class Program
{
    public static void Main()
    {
        // Build runs before any input is read, so the first command already acts on a full scene;
        // the loop ends when ReadLine gives null at the end of input.
        Build();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Run(line);
        }
    }

    /// <summary>Builds the scene anew, at time zero.</summary>
    public static void Build()
    {
        Engine.Reset();
        // The ground is a flat box 100 across, centred on the origin and with no height, so a
        // camera ray that points down meets it at y = 0, and a click more than 50 units from the
        // origin on x or z finds nothing.
        new GameObject("Ground").AddComponent<BoxCollider>().size = new Vector3(100f, 0f, 100f);

        GameObject player = Character("Player");
        player.AddComponent<CharacterController>();
        var cargo = player.AddComponent<CargoController>();
        player.AddComponent<BoxCollider>();

        var camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.AddComponent<Camera>();
        camera.AddComponent<CameraController>();

        // These fields are set after AddComponent but before any frame; Start is only sent from
        // Engine.Frame, so the scripts' Start already sees them.
        cargo.loadBuilding = new GameObject("LoadBuilding");
        cargo.loadBuilding.transform.position = new Vector3(6f, 0f, 0f);
        cargo.unloadBuilding = new GameObject("UnloadBuilding");
        cargo.unloadBuilding.transform.position = new Vector3(-6f, 0f, 0f);
        cargo.uiText = new GameObject("ScoreText").AddComponent<TextMeshProUGUI>();

        GameObject enemy = Character("Enemy");
        enemy.AddComponent<EnemyController>();
        enemy.AddComponent<BoxCollider>();
        // Marked as a prefab, the scene's Enemy never runs its scripts and tag look-ups miss it;
        // only the spawner's copies, which Copy makes without the flag, take part.
        enemy.isPrefab = true;

        var spawner = new GameObject("Spawner").AddComponent<SpawnController>();
        spawner.transform.position = new Vector3(10f, 0f, 10f);
        // The spawner spawns at its own transform, (10, 0, 10), the point the tests treat as the
        // enemy's home.
        spawner.spawnLocation = spawner.transform;
        spawner.prefabToSpawn = enemy;
    }

    // A character tagged with its name, with a floating health bar as its child.
    static GameObject Character(string name)
    {
        var character = new GameObject(name) { tag = name };
        character.AddComponent<NavMeshAgent>();
        character.AddComponent<Animator>();
        character.AddComponent<CharacterStats>();

        var bar = new GameObject("HealthBar");
        // Parenting puts the bar in the character's child list, so Instantiate copies it with the
        // character and GetComponentInChildren finds its Slider.
        bar.transform.parent = character.transform;
        var healthBar = bar.AddComponent<FloatingHealthBar>();
        // Private serialized fields are set as the Inspector sets them.
        Serialize(healthBar, "slider", bar.AddComponent<Slider>());
        // target points at the character's own transform, a reference inside the copied hierarchy,
        // so a copy made by Instantiate gets its own character's transform here, not the
        // template's.
        Serialize(healthBar, "target", character.transform);
        Serialize(healthBar, "offset", new Vector3(0f, 2f, 0f));
        return character;
    }

    /// <summary>
    /// GetField with these flags finds non-public instance fields, but not private ones of a base
    /// class; a name it does not find gives null, and SetValue on that throws, which Build does not
    /// catch.
    /// </summary>
    static void Serialize(object component, string field, object value) =>
        component.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(component, value);

    /// <summary>Carries out one typed command; only wait runs frames.</summary>
    public static void Run(string line)
    {
        // Runs of spaces count as one; an empty line gives no words, so words[0] throws
        // IndexOutOfRangeException and ends in the Can't read message.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        try
        {
            switch (words[0])
            {
                case "mouse":
                    Input.mousePosition = new Vector3(Number(words[1]), Number(words[2]), 0f);
                    break;
                // A press goes into both sets, and release takes it only out of held, so a press
                // then a release before a wait still shows as down and held in the next frame, as
                // one click.
                case "press":
                    Input.pressed.Add(int.Parse(words[1]));
                    Input.held.Add(int.Parse(words[1]));
                    break;
                case "release":
                    Input.held.Remove(int.Parse(words[1]));
                    break;
                case "key":
                    Input.keys.Add(Enum.Parse<KeyCode>(words[1]));
                    break;
                case "axis":
                    // The axis name is every word between the command and the last word, so "axis
                    // Mouse ScrollWheel 1" sets "Mouse ScrollWheel" to 1.
                    Input.axes[string.Join(" ", words[1..^1])] = Number(words[^1]);
                    break;
                case "wait":
                    // A count of zero or less runs no frame.
                    for (int frames = int.Parse(words[1]); frames > 0; frames--)
                    {
                        Engine.Frame();
                    }
                    break;
                case "show":
                    Show();
                    break;
                // First searches every object, prefab and inactive ones too; a name that no object
                // has throws InvalidOperationException, which is caught below.
                case "select":
                    // What the editor does for the selected object.
                    GameObject selected = Engine.objects.First(o => o.name == string.Join(" ", words[1..]));
                    foreach (Component component in selected.components)
                    {
                        Engine.Send(component, "OnDrawGizmosSelected");
                    }
                    break;
                default:
                    throw new FormatException();
            }
        }
        catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException || e is InvalidOperationException)
        {
            // Only the exception types in the filter end here; any other goes on to the caller.
            Console.WriteLine("Can't read: " + line);
        }
    }

    static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

    // Each active object with its position and screen pixel (if in front of the near plane), the
    // animator flags that are on, its health bar's value and its label's text.
    static void Show()
    {
        Camera camera = Camera.main;
        // Only active objects are listed, so the prefab Enemy and any object set inactive are left
        // out.
        foreach (GameObject shown in Engine.objects.Where(o => o.activeInHierarchy))
        {
            Vector3 pixel = camera.WorldToScreenPoint(shown.transform.position);
            // A depth of 0.3 or less, too near the camera or behind it, prints off screen rather
            // than a pixel.
            string line = shown.name + " at " + shown.transform.position
                + (pixel.z > 0.3f ? string.Format(CultureInfo.InvariantCulture, ", pixel ({0:F0}, {1:F0})", pixel.x, pixel.y) : ", off screen");
            Animator animator = shown.GetComponent<Animator>();
            // The test is Object's bool conversion, which is true for any component found.
            if (animator)
            {
                // Only flags set to true are printed.
                line += ", flags [" + string.Join(" ", animator.flags.Where(f => f.Value).Select(f => f.Key)) + "]";
            }
            Slider slider = shown.GetComponent<Slider>();
            if (slider)
            {
                line += string.Format(CultureInfo.InvariantCulture, ", health bar {0:F2}", slider.value);
            }
            TextMeshProUGUI label = shown.GetComponent<TextMeshProUGUI>();
            if (label)
            {
                line += ", text \"" + label.text + "\"";
            }
            Console.WriteLine(line);
        }
    }
}
