// The start's typed commands, which stand in for touching the screen: call, card, tap, add, wait, show, quit.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static class Commands
{
    /// <summary>Runs one command line; returns the seconds to wait before the next one.</summary>
    public static float Run(string line)
    {
        var parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0) return 0;
        var rest = parts.Length > 1 ? parts[1].Trim() : string.Empty;
        try
        {
            switch (parts[0])
            {
                case "call": Call(rest); break;
                case "card": Card(int.Parse(rest)); break;
                case "tap": Tap(rest); break;
                case "add": Add(rest); break;
                case "wait": return float.Parse(rest, System.Globalization.CultureInfo.InvariantCulture);
                case "show": Console.Write(Show()); break;
                case "quit": Application.Quit(); break;
                default: Console.WriteLine("unknown command: " + parts[0]); break;
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("command failed: " + (ex.InnerException ?? ex).Message);
        }
        return 0;
    }

    static Type GameType(string name) =>
        typeof(Scenes).Assembly.GetReferencedAssemblies().Select(Assembly.Load).Append(typeof(Scenes).Assembly)
            .Select(a => a.GetType(name)).FirstOrDefault(t => t != null && typeof(Component).IsAssignableFrom(t))
        ?? throw new ArgumentException("no such script: " + name);

    /// <summary>`call Type.Method [args]`: what an inspector-wired control does; a method taking one text
    /// (a string or an input field) takes the rest of the line.</summary>
    public static void Call(string text)
    {
        var split = text.Split(' ', 2);
        var dot = split[0].LastIndexOf('.');
        var type = GameType(split[0].Substring(0, dot));
        var name = split[0].Substring(dot + 1);
        var target = UnityEngine.Object.FindObjectOfType(type) ?? throw new ArgumentException("no active " + type.Name);
        var args = split.Length > 1 ? split[1] : null;
        var methods = type.GetMethods(BindingFlags.Public | BindingFlags.Instance).Where(m => m.Name == name).ToList();
        int count = args == null ? 0 : args.Split(' ').Length;
        var method = methods.FirstOrDefault(m => m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType == typeof(InputField))
            ?? methods.FirstOrDefault(m => m.GetParameters().Length == count)
            ?? methods.FirstOrDefault(m => m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType == typeof(string))
            ?? throw new ArgumentException("no method " + name + " taking " + count + " arguments");
        var ps = method.GetParameters();
        var values = ps.Length == 1 && ps[0].ParameterType == typeof(string) ? new object[] { args ?? string.Empty }
            : ps.Length == 1 && ps[0].ParameterType == typeof(InputField) ? new object[] { Field(args ?? string.Empty) }
            : args == null ? new object[0]
            : args.Split(' ').Select((a, i) => Engine.Convert(a, ps[i].ParameterType)).ToArray();
        Engine.Call(target, name, values);
    }

    /// <summary>An input field holding the typed text, as a send button passes the scene's field.</summary>
    static InputField Field(string text)
    {
        var field = Engine.MakePrefab(new GameObject("InputField")).AddComponent<InputField>();
        field.text = text;
        return field;
    }

    /// <summary>`card N`: taps the local player's card with card index N, as a touch on it does.</summary>
    public static void Card(int index)
    {
        var hand = Scenes.LocalHand() ?? throw new ArgumentException("no hand on screen");
        if (!hand.TryGetValue(index, out var card) || !card) throw new ArgumentException("no card " + index + " in the hand");
        card.GetComponent<Button>().onClick.Invoke();
    }

    /// <summary>`tap PATH`: presses the active button at that path, as `show` prints it.</summary>
    public static void Tap(string path)
    {
        var button = Engine.AllObjects.Where(g => g && g.activeInHierarchy && Path(g) == path).Select(g => g.GetComponent<Button>())
            .FirstOrDefault(b => b && b.interactable) ?? throw new ArgumentException("no active button at " + path);
        button.onClick.Invoke();
    }

    /// <summary>`add Type`: places a script on a new active object in the current scene.</summary>
    public static void Add(string typeName)
    {
        var type = GameType(typeName);
        Engine.BuildScene(() => new GameObject(type.Name).AddComponent(type));
    }

    /// <summary>`show`: the screen as text.</summary>
    public static string Show()
    {
        var sb = new System.Text.StringBuilder();
        sb.AppendLine("scene: " + Engine.SceneName);
        var listed = new HashSet<GameObject>();
        foreach (var go in Engine.AllObjects.Where(g => g && g.activeInHierarchy && !g.GetComponent<CardModel>()))
        {
            var state = new List<string>();
            foreach (var c in go.GetComponents<Component>())
            {
                switch (c)
                {
                    case Text t: state.Add("text '" + t.text + "'"); break;
                    case TMPro.TextMeshProUGUI t: state.Add("text '" + t.text + "'"); break;
                    case Button b: state.Add(b.interactable ? "button" : "button (off)"); break;
                    case Toggle t: state.Add("toggle " + (t.isOn ? "on" : "off")); break;
                    case Slider s: state.Add("slider " + s.value); break;
                    case InputField i: state.Add("input '" + i.text + "'"); break;
                    case TMPro.TMP_InputField i: state.Add("input '" + i.text + "'"); break;
                    case Image i when i.color.ToString() != Color.white.ToString(): state.Add("image " + ColorName(i.color)); break;
                }
            }
            if (state.Count > 0 && listed.Add(go)) sb.AppendLine(Path(go) + ": " + string.Join(", ", state));
        }
        Scenes.ShowCards(sb);
        // Panels, and what the code turns on through a GameObject field (popups, markers) unless listed above.
        var turnedOn = Engine.ActiveBehaviours().Where(b => b.GetType().Assembly != typeof(Engine).Assembly)
            .SelectMany(b => SceneData.Serialized(b.GetType()).Where(f => f.FieldType == typeof(GameObject)).Select(f => f.GetValue(b) as GameObject))
            .ToHashSet();
        var panels = Engine.AllObjects.Where(g => g && g.activeInHierarchy && (g.name.Contains("Panel") || turnedOn.Contains(g) && !listed.Contains(g))).Select(Path);
        sb.AppendLine("panels: " + string.Join(", ", panels));
        return sb.ToString();
    }

    static string ColorName(Color c) =>
        c.ToString() == Color.green.ToString() ? "green" : c.ToString() == Color.red.ToString() ? "red" : c.ToString();

    public static string Path(GameObject go) =>
        go.transform.parent == null ? go.name : Path(go.transform.parent.gameObject) + "/" + go.name;
}
