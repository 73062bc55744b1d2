// The start: plays the engine's part. It loads data/, registers and loads the scenes, then reads the player's
// commands one a line from standard input (see Commands) and runs a frame after each.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    public static int Main(string[] args)
    {
        Boot(args.Contains("-batchmode"));
        string line;
        while (!Application.QuitRequested && (line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            Console.WriteLine("> " + line);
            string output = Commands.Run(line);
            if (output.Length > 0) Console.WriteLine(output);
        }
        return 0;
    }

    /// <summary>What the engine does at launch: data, scenes, "RoomScene" loaded, one frame.</summary>
    public static void Boot(bool batchMode)
    {
        Application.isBatchMode = batchMode;
        GameData.Load();
        Scenes.Register();
        SceneManager.LoadScene("RoomScene");
        Engine.Frame();
    }
}

/// <summary>The player's input commands (GUIDE.md, "The start"); the tests drive the same code.</summary>
public static class Commands
{
    public const string Usage =
        "commands: click NAME | hover NAME | leave NAME | type NAME TEXT | key KEY | wait SECONDS | client | drop ID | " +
        "as ID TARGET.METHOD ARGS... | show   (NAME: a name or path A/B, NAME#2 for the second match, Prefix* for a prefix)";

    /// <summary>Runs one command line, then one frame; returns what the command prints (Debug logs go to stdout).</summary>
    public static string Run(string line)
    {
        string output;
        try { output = Execute(line.Trim()); }
        catch (Exception e)
        {
            e = e is TargetInvocationException t && t.InnerException != null ? t.InnerException : e;
            output = $"error: {e.GetType().Name}: {e.Message}";
        }
        if (!Application.QuitRequested) Engine.Frame();
        return output;
    }

    private static string Execute(string line)
    {
        string[] words = line.Split((char[])null, 2, StringSplitOptions.RemoveEmptyEntries);
        string verb = words.Length > 0 ? words[0].ToLowerInvariant() : "";
        string rest = words.Length > 1 ? words[1].Trim() : "";
        switch (verb)
        {
            case "click": return Pointer<IPointerClickHandler>(rest, (h, e) => h.OnPointerClick(e));
            case "hover": return Pointer<IPointerEnterHandler>(rest, (h, e) => h.OnPointerEnter(e));
            case "leave": return Pointer<IPointerExitHandler>(rest, (h, e) => h.OnPointerExit(e));
            case "type": return Type(rest);
            case "key":
                if (!Enum.TryParse(rest, true, out KeyCode key)) return $"unknown key '{rest}'";
                Input.PressKey(key);
                return "";
            case "wait":
                if (!float.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds)) return Usage;
                Engine.Run(seconds);
                return "";
            case "client":
                if (NetworkManager.Singleton == null) return "no NetworkManager";
                return "client " + NetworkManager.Singleton.ConnectSimulatedClient();
            case "drop":
                if (NetworkManager.Singleton == null) return "no NetworkManager";
                if (!ulong.TryParse(rest, out ulong dropId)) return Usage;
                NetworkManager.Singleton.DisconnectClient(dropId);
                return "";
            case "as": return As(rest);
            case "show": return Show();
            default: return Usage;
        }
    }

    // ------------------------------------------------------------------ finding objects

    /// <summary>
    /// Active objects matching NAME in screen order. NAME is a name or a path "A/B" (each earlier part names an
    /// ancestor, in order); a trailing "*" matches a prefix; "(Clone)" suffixes are ignored; "#N" picks the Nth match.
    /// </summary>
    public static GameObject Find(string spec, out string note)
    {
        note = null;
        int pick = 1;
        int hash = spec.LastIndexOf('#');
        if (hash > 0 && int.TryParse(spec.Substring(hash + 1), out int n)) { pick = n; spec = spec.Substring(0, hash); }
        string[] parts = spec.Split('/', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0) return null;
        var matches = new List<GameObject>();
        foreach (GameObject go in ScreenOrder())
        {
            if (!Matches(go.name, parts[^1])) continue;
            int i = parts.Length - 2;
            for (Transform a = go.transform.parent; a != null && i >= 0; a = a.parent)
                if (Matches(a.name, parts[i])) i--;
            if (i < 0) matches.Add(go);
        }
        if (pick > matches.Count) return null;
        if (matches.Count > 1 && pick == 1)
        {
            bool sameNames = matches.Select(m => Plain(m.name)).Distinct().Count() < matches.Count;
            IEnumerable<string> listed = matches.Take(6).Select((m, k) => $"#{k + 1} {(sameNames ? PathOf(m) : Plain(m.name))}");
            note = $"({matches.Count} active matches for '{spec}', used #1: {string.Join(", ", listed)}{(matches.Count > 6 ? ", ..." : "")})";
        }
        return matches[pick - 1];
    }

    private static bool Matches(string name, string pattern)
    {
        name = Plain(name);
        return pattern.EndsWith("*") ? name.StartsWith(pattern.Substring(0, pattern.Length - 1), StringComparison.Ordinal) : name == pattern;
    }

    private static string Plain(string name)
    {
        while (name.EndsWith("(Clone)")) name = name.Substring(0, name.Length - "(Clone)".Length);
        return name;
    }

    private static string PathOf(GameObject go)
    {
        var names = new List<string>();
        for (Transform t = go.transform; t != null; t = t.parent) names.Insert(0, Plain(t.name));
        return string.Join("/", names);
    }

    /// <summary>Active objects depth first, roots in creation order, children in sibling order (as `show` prints them).</summary>
    private static IEnumerable<GameObject> ScreenOrder()
    {
        IEnumerable<GameObject> Walk(Transform t)
        {
            yield return t.gameObject;
            for (int i = 0; i < t.childCount; i++)
                if (t.GetChild(i).gameObject.activeSelf)
                    foreach (GameObject go in Walk(t.GetChild(i))) yield return go;
        }
        return Engine.AllObjects.Where(go => go != null && go.transform.parent == null && go.activeSelf)
            .SelectMany(r => Walk(r.transform)).ToList();
    }

    // ------------------------------------------------------------------ pointer, typing

    /// <summary>Delivers a pointer event to NAME's handlers (or, as the event system does, its nearest ancestor's).</summary>
    private static string Pointer<T>(string spec, Action<T, PointerEventData> deliver) where T : class
    {
        GameObject go = Find(spec, out string note);
        if (go == null) return $"no active object '{spec}'";
        var lines = new List<string>();
        if (note != null) lines.Add(note);
        GameObject target = go;
        while (target != null && Components<T>(target).Length == 0)
            target = target.transform.parent != null ? target.transform.parent.gameObject : null;
        if (target == null) { lines.Add($"'{spec}' does not take that event"); return string.Join("\n", lines); }
        Button button = target.GetComponent<Button>();
        if (typeof(T) == typeof(IPointerClickHandler) && button != null && !button.interactable)
            lines.Add($"{Plain(target.name)} is not interactable");
        foreach (T handler in Components<T>(target)) deliver(handler, new PointerEventData(null));
        return string.Join("\n", lines);
    }

    private static string Type(string rest)
    {
        string[] words = rest.Split((char[])null, 2, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return Usage;
        string text = words.Length > 1 ? words[1] : "";
        GameObject go = Find(words[0], out string note);
        if (go == null) return $"no active object '{words[0]}'";
        if (go.GetComponent<InputField>() is InputField f) f.text = text;
        else if (go.GetComponent<TMP_InputField>() is TMP_InputField t) t.text = text;
        else if (go.GetComponent<Slider>() is Slider s && float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float v)) s.value = v;
        else return $"'{words[0]}' is not an input field";
        return note ?? "";
    }

    // ------------------------------------------------------------------ as ID TARGET.METHOD ARGS

    private static string As(string rest)
    {
        string[] words = rest.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length < 2 || !ulong.TryParse(words[0], out ulong id)) return Usage;
        int dot = words[1].LastIndexOf('.');
        if (dot <= 0) return Usage;
        string targetSpec = words[1].Substring(0, dot), methodName = words[1].Substring(dot + 1);
        string[] args = words.Skip(2).ToArray();

        object target = FindTarget(targetSpec, out System.Type type);
        if (type == null) return $"no component type '{targetSpec}'";
        if (target == null) return $"no '{targetSpec}' in the scene";

        var candidates = new List<MethodInfo>();
        for (System.Type t = type; t != null; t = t.BaseType)
            candidates.AddRange(t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                .Where(m => m.Name == methodName));
        if (candidates.Count == 0) return $"{type.Name} has no method '{methodName}'";

        string problem = null;
        foreach (MethodInfo m in candidates)
        {
            object[] values = Arguments(m.GetParameters(), args, out problem);
            if (values == null) continue;
            object result = null;
            NetworkManager.RunAs(id, () => result = m.Invoke(m.IsStatic ? null : target, values));
            return m.ReturnType == typeof(void) ? "" : $"= {result ?? "null"}";
        }
        return $"{type.Name}.{methodName}: {problem}";
    }

    /// <summary>A scene component by type name (TYPE#N for the Nth), or NetworkPlayer#SEAT for the player in that seat.</summary>
    private static object FindTarget(string spec, out System.Type type)
    {
        int hash = spec.IndexOf('#');
        string typeName = hash > 0 ? spec.Substring(0, hash) : spec;
        int.TryParse(hash > 0 ? spec.Substring(hash + 1) : "1", out int n);
        type = AppDomain.CurrentDomain.GetAssemblies()
            .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(x => x != null); } })
            .FirstOrDefault(t => t.Name == typeName && typeof(Component).IsAssignableFrom(t));
        if (type == null) return null;
        if (type == typeof(NetworkPlayer) && hash > 0) return NetworkPlayer.GetBySeatId(n);
        System.Type wanted = type;
        return ScreenOrder().SelectMany(Components<Component>).Where(c => wanted.IsInstanceOfType(c)).Skip(n - 1).FirstOrDefault();
    }

    /// <summary>The words converted to the parameters; a trailing ServerRpcParams/ClientRpcParams is filled with its
    /// default, a missing optional parameter with its default, and a last string parameter takes the remaining words.</summary>
    private static object[] Arguments(ParameterInfo[] ps, string[] args, out string problem)
    {
        problem = null;
        var values = new object[ps.Length];
        int used = 0;
        for (int i = 0; i < ps.Length; i++)
        {
            System.Type pt = ps[i].ParameterType;
            bool rpcParams = pt == typeof(ServerRpcParams) || pt == typeof(ClientRpcParams);
            if (rpcParams && used >= args.Length) { values[i] = Activator.CreateInstance(pt); continue; }
            if (used >= args.Length)
            {
                if (ps[i].HasDefaultValue) { values[i] = ps[i].DefaultValue; continue; }
                problem = $"needs {ps.Count(p => !p.HasDefaultValue && p.ParameterType != typeof(ServerRpcParams) && p.ParameterType != typeof(ClientRpcParams))} argument(s): " +
                          string.Join(", ", ps.Select(p => $"{p.ParameterType.Name} {p.Name}"));
                return null;
            }
            bool lastRegular = ps.Skip(i + 1).All(p => p.ParameterType == typeof(ServerRpcParams) || p.ParameterType == typeof(ClientRpcParams));
            string word = pt == typeof(string) && lastRegular ? string.Join(" ", args.Skip(used)) : args[used];
            used += pt == typeof(string) && lastRegular ? args.Length - used : 1;
            if (!TryConvert(word, pt, out values[i])) { problem = $"cannot read '{word}' as {pt.Name} ({ps[i].Name})"; return null; }
        }
        if (used < args.Length) { problem = $"too many arguments; takes " + string.Join(", ", ps.Select(p => $"{p.ParameterType.Name} {p.Name}")); return null; }
        return values;
    }

    private static bool TryConvert(string word, System.Type type, out object value)
    {
        value = null;
        try
        {
            if (type == typeof(string)) value = word;
            else if (type.IsEnum) value = Enum.Parse(type, word, true);
            else if (type == typeof(bool)) value = word == "1" || (word != "0" && bool.Parse(word));
            else if (type.IsPrimitive || type == typeof(decimal)) value = Convert.ChangeType(word, type, CultureInfo.InvariantCulture);
            else if (type == typeof(int[])) value = word.Split(',').Select(int.Parse).ToArray();
            else return false;
            return true;
        }
        catch (Exception) { return false; }
    }

    // ------------------------------------------------------------------ show

    /// <summary>
    /// The screen: each active object with visible content (text, button, input field, slider, or a pointer target),
    /// indented by depth; objects without content appear only as headers of content below them. A button's label
    /// is shown on the button's line.
    /// </summary>
    public static string Show()
    {
        var sb = new StringBuilder(Status()).Append('\n');
        void Walk(Transform t, int depth)
        {
            string content = Content(t.gameObject);
            if (content == null && !HasContentBelow(t)) return;
            if (content != "") sb.Append(' ', depth * 2).Append(FaceDown(t.gameObject) ? "(face-down card)" : Plain(t.name)).Append(content ?? "").Append('\n');
            for (int i = 0; i < t.childCount; i++)
                if (t.GetChild(i).gameObject.activeSelf) Walk(t.GetChild(i), depth + 1);
        }
        foreach (GameObject root in Engine.AllObjects.Where(go => go != null && go.transform.parent == null && go.activeSelf))
            Walk(root.transform, 0);
        return sb.ToString().TrimEnd('\n');
    }

    /// <summary>The header line: active scene, this process's network role, connected clients, game time.</summary>
    private static string Status()
    {
        NetworkManager nm = NetworkManager.Singleton;
        string role = nm == null ? "offline"
            : nm.IsHost ? "host"
            : nm.IsConnectedClient ? $"client {nm.LocalClientId}"
            : nm.IsServer ? "server"
            : nm.IsClient ? "connecting" : "offline";
        string clients = nm != null && nm.IsServer ? $" · clients [{string.Join(",", nm.ConnectedClientsIds)}]" : "";
        return $"== {SceneManager.GetActiveScene().name} · {role}{clients} · t={Time.time.ToString("0.00", CultureInfo.InvariantCulture)}s ==";
    }

    private static bool HasContentBelow(Transform t)
    {
        for (int i = 0; i < t.childCount; i++)
        {
            Transform c = t.GetChild(i);
            if (c.gameObject.activeSelf && (Content(c.gameObject) != null || HasContentBelow(c))) return true;
        }
        return false;
    }

    /// <summary>What an object shows: null for nothing, "" for a button's label (shown on the button's line).</summary>
    private static string Content(GameObject go)
    {
        if (IsButtonLabel(go)) return "";
        string outline = go.GetComponent<Outline>() is Outline o && o.enabled ? " [highlighted]" : "";
        if (go.GetComponent<Button>() is Button b)
        {
            string label = Label(go);
            return $": button{(label.Length > 0 ? $" \"{label}\"" : "")} [{(b.interactable ? "interactable" : "disabled")}]{outline}";
        }
        if (go.GetComponent<InputField>() is InputField f) return $": input \"{f.text}\"";
        if (go.GetComponent<TMP_InputField>() is TMP_InputField tf) return $": input \"{tf.text}\"";
        if (go.GetComponent<Slider>() is Slider s) return $": slider {Num(s.value)} of {Num(s.minValue)}..{Num(s.maxValue)}";
        string text = go.GetComponent<Text>()?.text ?? go.GetComponent<TMP_Text>()?.text;
        if (!string.IsNullOrEmpty(text)) return $": \"{OneLine(text)}\"";
        if (Components<IPointerClickHandler>(go).Length > 0) return " [clickable]" + outline;
        if (Components<IPointerEnterHandler>(go).Length > 0) return " [hover]" + outline;
        return null;
    }

    /// <summary>The enabled components of type T on the object itself (the event system skips disabled ones).</summary>
    private static T[] Components<T>(GameObject go) =>
        go.GetComponentsInChildren<T>(true).Where(c => c is Component k && k.gameObject == go && (!(c is Behaviour b) || b.enabled)).ToArray();

    /// <summary>A card showing its back: the screen shows no name.</summary>
    private static bool FaceDown(GameObject go) =>
        go.GetComponent<CardDisplay>() is CardDisplay d && d.Back != null && d.Back.gameObject.activeSelf;

    private static bool IsButtonLabel(GameObject go) =>
        go.transform.parent != null && go.transform.parent.GetComponent<Button>() != null && go.transform.childCount == 0 &&
        (go.GetComponent<Text>() != null || go.GetComponent<TMP_Text>() != null);

    private static string Label(GameObject button)
    {
        for (int i = 0; i < button.transform.childCount; i++)
        {
            GameObject c = button.transform.GetChild(i).gameObject;
            if (!c.activeSelf || !IsButtonLabel(c)) continue;
            string text = c.GetComponent<Text>()?.text ?? c.GetComponent<TMP_Text>()?.text;
            if (!string.IsNullOrEmpty(text)) return OneLine(text);
        }
        return "";
    }

    private static string OneLine(string s) => s.Replace("\r", "").Replace("\n", " / ");

    private static string Num(float v) => v.ToString("0.##", CultureInfo.InvariantCulture);
}
