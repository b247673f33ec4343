// Stand-in of the game's executable with BepInEx's loader: lays out the BepInEx folders, loads the plug-in and plays a scenario file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using BepInEx;
using BepInEx.Bootstrap;
using ExitGames.Client.Photon;
using Photon.Pun;
using Steamworks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace Host;

public static class Program
{
    /// <summary>Host SCENARIO-FILE [ROOT-FOLDER]</summary>
    public static int Main(string[] args)
    {
        if (args.Length is < 1 or > 2)
        {
            Console.Error.WriteLine("usage: Host SCENARIO-FILE [ROOT-FOLDER]");
            return 2;
        }
        if (!File.Exists(args[0]))
        {
            Console.Error.WriteLine("no scenario file " + args[0]);
            return 2;
        }
        string[] lines = File.ReadAllLines(args[0]);
        string root = args.Length == 2 ? args[1] : Directory.CreateTempSubdirectory("peaksentinel-").FullName;
        if (args.Length == 1) Console.WriteLine("Root folder: " + root);
        Loader.LayOut(root);
        GameObject plugins = Loader.Load(typeof(PeakSentinel.SentinelPlugin).Assembly);
        new Scenario().Run(lines);
        Loader.Unload(plugins);
        return 0;
    }
}

/// <summary>What BepInEx does at the game's start and end.</summary>
public static class Loader
{
    /// <summary>Creates ROOT/BepInEx, ROOT/BepInEx/config and the game's managed folder, and points Paths at them.</summary>
    public static void LayOut(string root)
    {
        root = Path.GetFullPath(root);
        Paths.BepInExRootPath = Directory.CreateDirectory(Path.Combine(root, "BepInEx")).FullName;
        Paths.ConfigPath = Directory.CreateDirectory(Path.Combine(root, "BepInEx", "config")).FullName;
        Paths.ManagedPath = Directory.CreateDirectory(Path.Combine(root, "Game_Data", "Managed")).FullName;
    }

    /// <summary>
    /// Registers every [BepInPlugin] class of the assembly in Chainloader.PluginInfos and adds it to
    /// one new GameObject (its Awake runs there); returns that object.
    /// </summary>
    public static GameObject Load(Assembly assembly)
    {
        var manager = new GameObject("BepInEx");
        foreach (Type type in assembly.GetTypes())
        {
            var metadata = type.GetCustomAttribute<BepInPlugin>();
            if (metadata == null || type.IsAbstract || !typeof(BaseUnityPlugin).IsAssignableFrom(type)) continue;
            var info = new PluginInfo { Metadata = metadata, Location = assembly.Location };
            Chainloader.PluginInfos[metadata.GUID] = info;
            try
            {
                info.Instance = (BaseUnityPlugin)manager.AddComponent(type);
            }
            catch (Exception e)
            {
                Console.WriteLine($"Error loading [{metadata.Name} {metadata.Version}]: {e}");
            }
        }
        return manager;
    }

    /// <summary>Destroys the plug-ins' object and runs the frame that carries the destroy out (OnDestroy runs).</summary>
    public static void Unload(GameObject manager)
    {
        UnityEngine.Object.Destroy(manager);
        EngineLoop.RunFrame();
    }
}

/// <summary>
/// Plays scenario lines, one command a line (README.md, "Scenario commands"): each command hands its line to one call
/// of the stand-ins and only reads its arguments. It prints what this client sends, each RPC the game runs, and
/// players joining and leaving; the plug-in's log and the feed print themselves. A wrong line is reported with its
/// line number and the next line runs.
/// </summary>
public sealed class Scenario
{
    /// <summary>Our nick name in the room that `room` opens or `join` joins.</summary>
    public const string LocalNick = "Me";

    static readonly string[] Typed = { "i", "f", "b", "s", "byte", "view", "id", "player", "time", "bytes", "floats", "ints" };

    readonly Dictionary<string, (string Usage, int Min, int Max, Action<Line> Run)> _commands;

    /// <summary>Subscribes the printing of sends, RPCs run and players coming and going (PhotonNetwork.Reset drops it).</summary>
    public Scenario()
    {
        PhotonNetwork.Sent += line => Console.WriteLine("[sent] " + line);
        PhotonNetwork.Executed += line => Console.WriteLine("[ran] " + line);
        PhotonNetwork.Entered += player => Console.WriteLine("[room] " + player + " joined");
        PhotonNetwork.Left += player => Console.WriteLine("[room] " + player + " left");
        const int Any = int.MaxValue;
        _commands = new Dictionary<string, (string, int, int, Action<Line>)>(StringComparer.Ordinal)
        {
            // The game's part.
            ["room"] = ("room NAME", 1, 1, line => GameLevel.Open(NoRoom(line[1]), LocalNick)),
            ["join"] = ("join NAME HOST [KEY=VALUE ...]", 2, Any,
                line => GameLevel.Join(NoRoom(line[1]), LocalNick, line[2], Properties(line, 3))),
            ["player"] = ("player NAME [KEY=VALUE ...]", 1, Any, line => GameLevel.AddPlayer(InRoom(line[1]), Properties(line, 2))),
            ["leave"] = ("leave NAME", 1, 1, line => GameLevel.RemovePlayer(Remote(line[1]))),
            ["master"] = ("master NAME", 1, 1, line => PhotonNetwork.ChangeMaster(PlayerOf(line[1]))),
            ["rename"] = ("rename NAME NEWNAME", 2, Any, line => PlayerOf(line[1]).NickName = line.Rest(2)),
            ["steam"] = ("steam NAME PERSONA", 2, Any, line => SteamFriends.SetPersonaName(SteamIdOf(line[1]), line.Rest(2))),
            ["rpc"] = ("rpc NAME VIEW METHOD [ARG ...]", 3, Any, line => Dropped(
                PhotonNetwork.ReceiveRpc(PlayerOf(line[1]), ViewIdOf(line[2]), line[3], Values(line, 4)),
                "rpc " + line[3] + " from " + line[1])),
            ["send"] = ("send VIEW METHOD [ARG ...]", 2, Any, line => ViewOf(line[1]).RPC(line[2], RpcTarget.All, Values(line, 3))),
            ["event"] = ("event NAME CODE [ARG ...]", 2, Any, line => Received(
                PhotonNetwork.ReceiveEvent(PlayerOf(line[1]), (byte)Fit(line[2], typeof(byte)), Content(line, 3)),
                "event " + line[2] + " from " + line[1])),
            ["spawn"] = ("spawn NAME PREFAB [at (X,Y,Z)] [ARG ...]", 2, Any, Spawn),
            ["move"] = ("move NAME X Y Z [HOLDCOUNT]", 4, 5, line => GameLevel.Move(WithCharacter(line[1]), Position(line, 2),
                line.Count > 5 ? (int)Fit(line[5], typeof(int)) : 0)),
            ["state"] = ("state NAME FIELD VALUE", 3, 3, State),
            ["place"] = ("place TYPE X Y Z", 4, 4, line => GameLevel.Place(ComponentType(line[1]), Position(line, 2))),
            ["call"] = ("call TYPE METHOD [ARG|out ...]", 2, Any, Call),
            ["repeat"] = ("repeat N COMMAND ...", 2, Any, line =>
            {
                for (int count = (int)Fit(line[1], typeof(int)); count > 0; count--) Execute(new Line(line.Rest(2)));
            }),
            ["wait"] = ("wait SECONDS", 1, 1, line => EngineLoop.Run(Seconds(line[1]))),
            // The user's part.
            ["key"] = ("key KEY", 1, 1, line => Keyboard.current.Press(KeyOf(line[1]))),
            ["click"] = ("click [AFTER >] TEXT", 1, Any, line => EventSystem.Click(After(line.Rest(1)).Text, After(line.Rest(1)).After)),
            ["type"] = ("type HINT TEXT", 1, Any, line => EventSystem.Type(line[1], line.Count > 2 ? line.Rest(2) : string.Empty)),
            ["slide"] = ("slide LABEL VALUE", 2, Any,
                line => EventSystem.Slide(string.Join(" ", line.Words(1, line.Count - 1)), (float)Fit(line[line.Count - 1], typeof(float)))),
            ["clipboard"] = ("clipboard TEXT", 0, Any, line => GUIUtility.systemCopyBuffer = line.Count > 1 ? line.Rest(1) : string.Empty),
            ["show"] = ("show", 0, 0, line => Show(EventSystem.VisibleTexts())),
        };
    }

    /// <summary>Runs the lines in order; returns the reports of the wrong ones ("line N: why"), also printed.</summary>
    public List<string> Run(IEnumerable<string> lines)
    {
        var wrong = new List<string>();
        int number = 0;
        foreach (string text in lines)
        {
            number++;
            try
            {
                Execute(new Line(text));
            }
            catch (Exception e)
            {
                string report = $"line {number}: {(e is ArgumentException ? e.Message : e.ToString())}";
                wrong.Add(report);
                Console.WriteLine(report);
            }
        }
        return wrong;
    }

    void Execute(Line line)
    {
        if (line.Count == 0) return;
        if (!_commands.TryGetValue(line[0], out var command)) throw new ArgumentException($"unknown command '{line[0]}'");
        if (line.Count - 1 < command.Min || line.Count - 1 > command.Max) throw new ArgumentException("usage: " + command.Usage);
        command.Run(line);
    }

    // spawn NAME PREFAB [at (X,Y,Z)] [ARG ...]: a remote player's instantiation arrives; ours is made and sent.
    static void Spawn(Line line)
    {
        Photon.Realtime.Player creator = PlayerOf(line[1]);
        bool placed = line.Count > 4 && line[3] == "at";
        Vector3 position = placed ? (Vector3)Fit(line[4], typeof(Vector3)) : Vector3.zero;
        object[] data = line.Count > (placed ? 5 : 3) ? Values(line, placed ? 5 : 3) : null;
        GameObject built = creator.IsLocal
            ? PhotonNetwork.Instantiate(line[2], position, data)
            : PhotonNetwork.ReceiveInstantiate(creator, line[2], position, data);
        Console.WriteLine(built == null
            ? $"[spawn] {line[2]} of {creator} is not there (refused, removed at once, or no such prefab)"
            : $"[spawn] {line[2]} of {creator} is view {built.GetComponent<PhotonView>().ViewID}");
    }

    // state NAME FIELD VALUE: a field of the character's CharacterData, else of its CharacterMovement, the value read as
    // the field's type.
    static void State(Line line)
    {
        Character character = CharacterOf(line[1]);
        object target = character.data;
        FieldInfo field = typeof(CharacterData).GetField(line[2], BindingFlags.Instance | BindingFlags.Public);
        if (field == null)
        {
            target = character.refs.movement;
            field = typeof(CharacterMovement).GetField(line[2], BindingFlags.Instance | BindingFlags.Public)
                ?? throw new ArgumentException($"neither CharacterData nor CharacterMovement has a field '{line[2]}'");
        }
        field.SetValue(target, Fit(line[3], field.FieldType));
    }

    // call TYPE METHOD [ARG ...]: the method on the first live object with the component, or a static one; each word
    // is read as its parameter's type, the word "out" stands for an out parameter. The result and out values are printed.
    static void Call(Line line)
    {
        Type type = GameType(line[1]);
        string[] words = line.Words(3, line.Count);
        string why = $"no {type.Name}.{line[2]} that takes {words.Length} argument(s)";
        foreach (MethodInfo method in Methods(type, line[2]))
        {
            ParameterInfo[] parameters = method.GetParameters();
            if (parameters.Length != words.Length || parameters.Any(parameter => parameter.IsOut != (words[parameter.Position] == "out")))
                continue;
            object[] arguments = new object[parameters.Length];
            try
            {
                foreach (ParameterInfo parameter in parameters.Where(parameter => !parameter.IsOut))
                    arguments[parameter.Position] = Fit(words[parameter.Position], parameter.ParameterType);
            }
            catch (ArgumentException error)
            {
                why = $"{type.Name}.{method.Name}: {error.Message}";
                continue;
            }
            object target = method.IsStatic ? null : FirstWith(type) ?? throw new ArgumentException($"no {type.Name} in the level");
            object result;
            try
            {
                result = method.Invoke(target, arguments);
            }
            catch (TargetInvocationException error) when (error.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(error.InnerException).Throw();
                throw;
            }
            IEnumerable<string> outs = parameters.Where(parameter => parameter.IsOut)
                .Select(parameter => parameter.Name + " = " + Describe(arguments[parameter.Position]));
            if (method.ReturnType != typeof(void)) outs = outs.Prepend(Describe(result));
            Console.WriteLine($"[call] {type.Name}.{method.Name}" + (outs.Any() ? " → " + string.Join(", ", outs) : string.Empty));
            return;
        }
        throw new ArgumentException(why);
    }

    // "AFTER > TEXT": the control labelled TEXT that comes after the text AFTER on the screen.
    static (string After, string Text) After(string rest)
    {
        int mark = rest.LastIndexOf(" > ", StringComparison.Ordinal);
        return mark < 0 ? (null, rest) : (rest.Substring(0, mark).Trim(), rest.Substring(mark + 3).Trim());
    }

    // An RPC let through prints itself as it runs ([ran]); one the plug-in dropped is said here.
    static void Dropped(bool through, string what)
    {
        if (!through) Console.WriteLine("[dropped] " + what + " (the game never ran it)");
    }

    static void Received(bool through, string what) =>
        Console.WriteLine(through ? "[received] " + what : "[dropped] " + what + " (the game never saw it)");

    static void Show(List<string> texts)
    {
        Console.WriteLine(texts.Count == 0 ? "[screen] nothing open" : "[screen]");
        foreach (string text in texts)
            Console.WriteLine("  " + text.Replace("\n", "\n  "));
    }

    // ---- Reading the words ------------------------------------------------------------------------------------------

    static string NoRoom(string name) =>
        PhotonNetwork.InRoom ? throw new ArgumentException($"already in room '{PhotonNetwork.CurrentRoom.Name}'") : name;

    static string InRoom(string name) =>
        PhotonNetwork.InRoom ? name : throw new ArgumentException("no room yet (start with room or join)");

    static Photon.Realtime.Player PlayerOf(string nick) =>
        PhotonNetwork.PlayerList.FirstOrDefault(player => player.NickName == nick) ?? throw new ArgumentException($"unknown player '{nick}'");

    static Photon.Realtime.Player Remote(string nick) =>
        PlayerOf(nick).IsLocal ? throw new ArgumentException($"'{nick}' is you; only other players leave") : PlayerOf(nick);

    static Character CharacterOf(string nick) =>
        GameLevel.Find(PlayerOf(nick).NickName) ?? throw new ArgumentException($"player '{nick}' has no character");

    static string WithCharacter(string nick)
    {
        CharacterOf(nick);
        return nick;
    }

    // A player's Steam id: ours from Steam, another's from their "UserID" property; or the id itself.
    static ulong SteamIdOf(string word)
    {
        if (ulong.TryParse(word, NumberStyles.None, CultureInfo.InvariantCulture, out ulong id)) return id;
        Photon.Realtime.Player player = PlayerOf(word);
        if (player.IsLocal) return SteamUser.GetSteamID().m_SteamID;
        return ulong.TryParse(player.CustomProperties["UserID"] as string, NumberStyles.None, CultureInfo.InvariantCulture, out id)
            ? id : throw new ArgumentException($"player '{word}' has no Steam id (no numeric UserID property)");
    }

    // KEY=VALUE words: the value is a string unless written in a typed notation (i:5, b:true ...).
    static Hashtable Properties(Line line, int from)
    {
        Hashtable properties = new Hashtable();
        foreach (string word in line.Words(from, line.Count))
        {
            int equals = word.IndexOf('=');
            if (equals <= 0) throw new ArgumentException($"'{word}' is not KEY=VALUE");
            string value = word.Substring(equals + 1);
            properties[word.Substring(0, equals)] = Typed.Contains(value.Split(':')[0]) && value.Contains(':') ? Value(value) : value;
        }
        return properties;
    }

    // A view: a player's name (their character's view), a component type (the first live object with it) or a view id.
    static PhotonView ViewOf(string word)
    {
        if (PhotonNetwork.PlayerList.Any(player => player.NickName == word)) return CharacterOf(word).photonView;
        if (int.TryParse(word, NumberStyles.Integer, CultureInfo.InvariantCulture, out int id))
            return PhotonView.Find(id) ?? throw new ArgumentException($"no live view {id}");
        Type type = GameTypes(word).FirstOrDefault(type => typeof(Component).IsAssignableFrom(type))
            ?? throw new ArgumentException($"unknown view '{word}' (not a player's name, a component type or a view id)");
        Component component = FirstWith(type) ?? throw new ArgumentException($"no {type.Name} in the level");
        return component.GetComponent<PhotonView>() ?? throw new ArgumentException($"the {type.Name} has no view");
    }

    // An RPC's view id: a number is taken as it is, live or not.
    static int ViewIdOf(string word) =>
        int.TryParse(word, NumberStyles.Integer, CultureInfo.InvariantCulture, out int id) ? id : ViewOf(word).ViewID;

    static Type ComponentType(string name) =>
        GameTypes(name).FirstOrDefault(type => typeof(Component).IsAssignableFrom(type))
        ?? throw new ArgumentException($"unknown component type '{name}'");

    // A type of the stand-ins by name (or full name), a component first.
    static Type GameType(string name) =>
        GameTypes(name).OrderBy(type => typeof(Component).IsAssignableFrom(type) ? 0 : 1).FirstOrDefault()
        ?? throw new ArgumentException($"unknown type '{name}'");

    static IEnumerable<Type> GameTypes(string name) =>
        typeof(GameLevel).Assembly.GetTypes().Where(type => (type.Name == name || type.FullName == name) && !type.IsGenericTypeDefinition);

    static Component FirstWith(Type type) =>
        EngineLoop.GameObjects.Where(gameObject => gameObject.activeInHierarchy)
            .Select(gameObject => gameObject.GetComponent(type)).FirstOrDefault(found => found != null);

    static IEnumerable<MethodInfo> Methods(Type type, string name)
    {
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        for (Type at = type; at != null && at != typeof(MonoBehaviour); at = at.BaseType)
            foreach (MethodInfo method in at.GetMethods(Declared))
                if (method.Name == name && !method.IsGenericMethodDefinition)
                    yield return method;
    }

    static Key KeyOf(string word) =>
        !char.IsDigit(word[0]) && Enum.TryParse(word, true, out Key key) && key != Key.None
            ? key : throw new ArgumentException($"unknown key '{word}'");

    static Vector3 Position(Line line, int from) =>
        new Vector3((float)Fit(line[from], typeof(float)), (float)Fit(line[from + 1], typeof(float)), (float)Fit(line[from + 2], typeof(float)));

    static object[] Values(Line line, int from) => line.Words(from, line.Count).Select(Value).ToArray();

    // An event's content: nothing is null, one value is itself, more are an object[].
    static object Content(Line line, int from)
    {
        object[] values = Values(line, from);
        return values.Length == 0 ? null : values.Length == 1 ? values[0] : values;
    }

    // A word as a value of that type: its notation when that fits, else the word read as that type (a whole number
    // fits any number type, a float a double).
    static object Fit(string word, Type type)
    {
        object value = Value(word);
        if (value == null ? !type.IsValueType : type.IsInstanceOfType(value)) return value;
        try
        {
            if (type.IsEnum) return Enum.Parse(type, word, true);
            if (type.IsPrimitive && (value is int || value is float && type == typeof(double)))
                return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
        catch (Exception error) when (error is OverflowException || error is ArgumentException)
        {
            throw new ArgumentException($"'{word}' is not a {type.Name}");
        }
        if (type == typeof(Photon.Realtime.Player)) return PlayerOf(word);
        if (typeof(Component).IsAssignableFrom(type))
            return ViewOf(word).GetComponent(type) ?? throw new ArgumentException($"view '{word}' has no {type.Name}");
        throw new ArgumentException($"'{word}' is not a {type.Name}");
    }

    /// <summary>
    /// An argument: i:5 int, f:1.5 float, b:true bool, s:TEXT string, byte:7 byte, (1,2,3) Vector3, view:VIEW the view,
    /// id:VIEW its id, player:NAME the Photon player, time:-200 the server time 200 ms ago, bytes:01ff byte[],
    /// floats:1,2.5 float[], ints:1,id:Bob int[], [A,B] object[], {0=A,2=B} a table (number keys are bytes), null;
    /// a plain word is an int when whole, a float with a point, true/false, else a string.
    /// </summary>
    static object Value(string word)
    {
        int colon = word.IndexOf(':');
        string body = colon < 0 ? word : word.Substring(colon + 1);
        switch (colon < 0 ? null : word.Substring(0, colon))
        {
            case "i": return Number<int>(body, int.TryParse);
            case "f": return Number<float>(body, float.TryParse);
            case "b": return bool.TryParse(body, out bool flag) ? flag : throw new ArgumentException($"'{body}' is not true or false");
            case "s": return body;
            case "byte": return Number<byte>(body, byte.TryParse);
            case "view": return ViewOf(body);
            case "id": return ViewIdOf(body);
            case "player": return PlayerOf(body);
            case "time": return PhotonNetwork.ServerTimestamp + Number<int>(body, int.TryParse);
            case "bytes":
                try
                {
                    return Convert.FromHexString(body);
                }
                catch (FormatException)
                {
                    throw new ArgumentException($"'{body}' is not hex bytes");
                }
            case "floats": return Items(body).Select(item => Number<float>(item, float.TryParse)).ToArray();
            case "ints":
                return Items(body).Select(item => item.StartsWith("id:") ? ViewIdOf(item.Substring(3)) : Number<int>(item, int.TryParse)).ToArray();
        }
        if (word == "null") return null;
        if (word.StartsWith('(') && word.EndsWith(')'))
        {
            float[] xyz = Items(word.Substring(1, word.Length - 2)).Select(item => Number<float>(item, float.TryParse)).ToArray();
            return xyz.Length == 3 ? new Vector3(xyz[0], xyz[1], xyz[2]) : throw new ArgumentException($"'{word}' is not (x,y,z)");
        }
        if (word.StartsWith('[') && word.EndsWith(']')) return Items(word.Substring(1, word.Length - 2)).Select(Value).ToArray();
        if (word.StartsWith('{') && word.EndsWith('}'))
        {
            Hashtable table = new Hashtable();
            foreach (string pair in Items(word.Substring(1, word.Length - 2)))
            {
                int equals = pair.IndexOf('=');
                if (equals <= 0) throw new ArgumentException($"'{pair}' is not KEY=VALUE");
                string key = pair.Substring(0, equals);
                object value = Value(pair.Substring(equals + 1));
                table[byte.TryParse(key, NumberStyles.None, CultureInfo.InvariantCulture, out byte code) ? code : key] = value;
            }
            return table;
        }
        if (int.TryParse(word, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out int whole)) return whole;
        if (word.Contains('.') && float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out float real)) return real;
        if (bool.TryParse(word, out bool truth)) return truth;
        return word;
    }

    delegate bool Parser<T>(string text, NumberStyles styles, IFormatProvider provider, out T value);

    static T Number<T>(string text, Parser<T> parse) =>
        parse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out T value)
            ? value : throw new ArgumentException($"'{text}' is not a {typeof(T).Name}");

    // Splits at the commas outside brackets; nothing gives no items.
    static List<string> Items(string text)
    {
        List<string> items = new List<string>();
        int depth = 0, start = 0;
        for (int index = 0; index < text.Length; index++)
        {
            if ("([{".Contains(text[index])) depth++;
            else if (")]}".Contains(text[index])) depth--;
            else if (text[index] == ',' && depth == 0)
            {
                items.Add(text.Substring(start, index - start).Trim());
                start = index + 1;
            }
        }
        if (text.Trim().Length > 0) items.Add(text.Substring(start).Trim());
        return items;
    }

    static string Describe(object value) => value switch
    {
        null => "null",
        string text => "\"" + text + "\"",
        System.Collections.IEnumerable items => "[" + string.Join(", ", items.Cast<object>().Select(Describe)) + "]",
        IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture),
        _ => value.ToString(),
    };

    static float Seconds(string word)
    {
        if (!float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds)
            || !(seconds >= 0) || float.IsInfinity(seconds))
            throw new ArgumentException("wait takes SECONDS, one number of 0 or more");
        return seconds;
    }

    /// <summary>
    /// One line split into words at blanks; "double quotes" keep blanks inside a word (the quotes are dropped); '#' at
    /// the start of a word outside quotes starts a comment.
    /// </summary>
    sealed class Line
    {
        readonly string _text;
        readonly List<string> _words = new List<string>();
        readonly List<int> _starts = new List<int>();
        readonly int _end;

        public Line(string text)
        {
            _text = text;
            int index = 0;
            while (true)
            {
                while (index < text.Length && char.IsWhiteSpace(text[index])) index++;
                if (index == text.Length || text[index] == '#') break;
                _starts.Add(index);
                var word = new System.Text.StringBuilder();
                bool quoted = false;
                for (; index < text.Length && (quoted || !char.IsWhiteSpace(text[index])); index++)
                    if (text[index] == '"') quoted = !quoted;
                    else word.Append(text[index]);
                _words.Add(word.ToString());
            }
            _end = index;
        }

        public int Count => _words.Count;

        public string this[int index] => _words[index];

        public string[] Words(int from, int to) => _words.Skip(from).Take(to - from).ToArray();

        /// <summary>The line as written from that word on, up to a comment; one pair of enclosing quotes is dropped.</summary>
        public string Rest(int index)
        {
            string rest = _text.Substring(_starts[index], _end - _starts[index]).Trim();
            return rest.Length >= 2 && rest[0] == '"' && rest[^1] == '"' ? rest.Substring(1, rest.Length - 2) : rest;
        }
    }
}
