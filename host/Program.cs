// The start: does only Unity's part for the game's scripts. It sets the data folders, loads the
// first scene, runs frames, and reads typed commands, one a line (see README.md).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// Copied into Application.version by StartGame, so the game reads this value as its own
    /// version.
    /// </summary>
    public const string GameVersion = "1.0.0";

    /// <summary>Starts the game on a data folder, as the device would: a second start continues the first.</summary>
    public static void StartGame(string dataFolder)
    {
        // Reset runs before the paths, scene table and assets are set, so the loader scene loaded
        // at the end sees only what this call sets up.
        Engine.Reset();
        // GetFullPath turns a relative folder such as the default "playerdata" into an absolute
        // path under the current directory.
        Application.persistentDataPath = Path.GetFullPath(dataFolder);
        Application.streamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        Application.version = GameVersion;
        // From here on every scene loaded by name is built by Scenes.Find, which picks the loader,
        // the lobby or a machine set-up.
        Engine.SceneSetups = Scenes.Find;
        // Assets are registered before the first scene loads, so a Resources lookup made while the
        // loader starts can already find the overlay.
        Scenes.RegisterAssets();
        Engine.LoadScene(Scenes.LoaderGame);
    }

    public static void Main(string[] args)
    {
        StartGame(args.Length > 0 ? args[0] : "playerdata");
        // One second of frames runs before the first command is read, so the loader scene has
        // started when input begins.
        Engine.Run(1f);
        string line;
        // The loop ends on the quit command or at the end of input, when ReadLine returns null.
        while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
        {
            // Each command is echoed with "> " so the output pairs every command with the lines it
            // printed.
            Console.WriteLine("> " + line);
            Execute(line);
        }
    }

    /// <summary>Runs one typed command; false when it is not understood or cannot be done.</summary>
    public static bool Execute(string line)
    {
        // Empty entries are dropped, so "  wait   2 " splits into "wait" and "2".
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Blank lines and lines starting with # are treated as comments and count as done.
        if (words.Length == 0 || words[0].StartsWith("#"))
        {
            return true;
        }
        switch (words[0])
        {
            case "quit":
                Engine.QuitRequested = true;
                return true;
            case "wait":
                // Invariant culture makes "0.5" mean one half whatever the machine's locale.
                Engine.Run(float.Parse(words[1], CultureInfo.InvariantCulture));
                return true;
            case "key":
                // The key is parsed by its KeyCode name, case-sensitively, as in "key Escape".
                Engine.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1]));
                return true;
            case "pause":
            case "resume":
                // "pause" passes true and "resume" passes false; one frame then runs so the change
                // takes effect before the next command.
                Engine.Pause(words[0] == "pause");
                Engine.RunFrame();
                return true;
            case "show":
                Console.Write(Show());
                return true;
            case "drag":
                // The extra true argument is used only here, and a miss is reported as no active
                // object.
                GameObject target = Engine.Find(words[1], true);
                if (target == null)
                {
                    return Fail("no active object " + words[1]);
                }
                Engine.Drag(target, float.Parse(words[2], CultureInfo.InvariantCulture));
                return true;
        }
        // Any other command is read as "object method [argument]", for example "SlotManager
        // ChangeBet".
        if (words.Length < 2)
        {
            return Fail("unknown command: " + line);
        }
        bool done = Call(words[0], words[1], words.Length > 2 ? words[2] : null);
        // A frame runs after every call, even a failed one, so the call's effects show before the
        // next command.
        Engine.RunFrame();
        return done;
    }

    /// <summary>Calls a public method of the object's components, as a button would: only on an
    /// active object whose button, if it has one, is interactable.</summary>
    static bool Call(string objectName, string methodName, string argument)
    {
        GameObject go = Engine.Find(objectName);
        if (go == null)
        {
            return Fail("no object " + objectName);
        }
        if (!go.activeInHierarchy)
        {
            return Fail(objectName + " is not active");
        }
        Selectable selectable = go.GetComponent<Selectable>();
        if (selectable != null && !selectable.interactable)
        {
            return Fail(objectName + " is not interactable");
        }
        // Components and their methods are searched in order, and the first method that fits is
        // the only one invoked.
        foreach (Component c in go.GetComponents<Component>())
        {
            foreach (MethodInfo m in c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public))
            {
                ParameterInfo[] parameters = m.GetParameters();
                // Skips methods with another name, those declared on object, and those needing
                // more than one argument: (int a, bool b = false) has 2 parameters and 1 optional,
                // and 2 is not above 2, so it is kept.
                if (m.Name != methodName || m.DeclaringType == typeof(object) || parameters.Length > 1 + parameters.Count(p => p.IsOptional))
                {
                    continue;
                }
                // A parameterless overload cannot take the typed argument, so the search moves on
                // to the next method.
                if (parameters.Length == 0 && argument != null)
                {
                    continue;
                }
                // Optional parameters start at their defaults and required ones at null.
                object[] values = parameters.Select(p => p.IsOptional ? p.DefaultValue : null).ToArray();
                if (parameters.Length > 0)
                {
                    object value;
                    if (!Convert(argument, parameters[0].ParameterType, out value))
                    {
                        return Fail("cannot pass " + argument + " to " + methodName);
                    }
                    // Convert gives null when no argument was typed, so the parameter keeps its
                    // default.
                    values[0] = value ?? values[0];
                }
                // A method that returns an IEnumerator would do nothing if only invoked, so it is
                // started as a coroutine on its component.
                Engine.Guard(() =>
                {
                    IEnumerator routine = m.Invoke(c, values) as IEnumerator;
                    if (routine != null && c is MonoBehaviour)
                    {
                        ((MonoBehaviour)c).StartCoroutine(routine);
                    }
                });
                return true;
            }
        }
        return Fail(objectName + " has no method " + methodName);
    }

    static bool Convert(string argument, Type type, out object value)
    {
        value = null;
        if (argument == null)
        {
            return true;
        }
        // Object and component parameters are looked up by object name; for a component type the
        // first matching component on that object is passed, and the call fails if either is not
        // found.
        if (typeof(GameObject).IsAssignableFrom(type) || typeof(Component).IsAssignableFrom(type))
        {
            GameObject go = Engine.Find(argument);
            value = go == null ? null : type == typeof(GameObject) ? (object)go : go.GetComponents<Component>().FirstOrDefault(type.IsInstanceOfType);
            return value != null;
        }
        try
        {
            // For example "3" becomes the int 3; any text ChangeType cannot convert makes the call
            // fail instead of throwing.
            value = System.Convert.ChangeType(argument, type, CultureInfo.InvariantCulture);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    static bool Clipped(Transform t)
    {
        // Only the nearest ancestor with a RectMask2D is checked.
        for (Transform mask = t.parent; mask != null; mask = mask.parent)
        {
            if (mask.GetComponent<RectMask2D>() != null)
            {
                Vector2 d = t.position - mask.position;
                Vector2 size = ((RectTransform)mask).sizeDelta;
                // Centres are compared against half the mask's size: with the machine's 1000 by
                // 600 area, an object 350 above the area's centre is past 300 and counts as
                // clipped.
                return Math.Abs(d.x) > size.x / 2 || Math.Abs(d.y) > size.y / 2;
            }
        }
        return false;
    }

    static bool Fail(string message)
    {
        Console.WriteLine("? " + message);
        return false;
    }

    /// <summary>Every active text with its object's path, the named pictures that are not clipped
    /// (the reels' symbols), and the active windows.</summary>
    public static string Show()
    {
        List<string> lines = new List<string>();
        foreach (GameObject go in Engine.Objects.Where(o => o.activeInHierarchy && !Clipped(o.transform)))
        {
            // A legacy Text is read first, then a TextMeshProUGUI.
            string text = go.GetComponent<Text>()?.text ?? go.GetComponent<TextMeshProUGUI>()?.text;
            Image image = go.GetComponent<Image>();
            // An image is listed only when its object has no text and its sprite has a name, so a
            // reel symbol whose sprite is named ST shows as "[ST]".
            if (string.IsNullOrEmpty(text) && image != null && image.sprite && !string.IsNullOrEmpty(image.sprite.name))
            {
                text = "[" + image.sprite.name + "]";
            }
            if (!string.IsNullOrEmpty(text))
            {
                // The hierarchy path tells apart objects with the same name, such as the two
                // txtWin texts of a machine.
                lines.Add(Engine.Path(go) + ": " + text);
            }
        }
        // The windows line is always added, even when it is empty.
        lines.Add("windows: " + string.Join(" ", Engine.Objects.Where(o => o.activeInHierarchy && o.name.StartsWith("window_")).Select(o => o.name)));
        return string.Join(Environment.NewLine, lines) + Environment.NewLine;
    }
}
