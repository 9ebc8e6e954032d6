// Processes for the online tests: the Photon stand-in server and a small web server on free ports of
// this machine, and starts of the built Host.dll, each with its own data folder, played through their
// standard input and read through `show`.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;

/// <summary>Where the built programs are: Host.dll beside the tests, PhotonServer.dll in its own
/// project's output of the same configuration.</summary>
static class Built
{
    public static string Host => Path.Combine(AppContext.BaseDirectory, "Host.dll");

    public static string PhotonServer
    {
        get
        {
            // tests/bin/<configuration>/<framework>/ -> stubs/PhotonServer/bin/<configuration>/<framework>/
            var framework = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            var configuration = framework.Parent;
            var root = configuration.Parent.Parent.Parent;
            return Path.Combine(root.FullName, "stubs", "PhotonServer", "bin", configuration.Name, framework.Name, "PhotonServer.dll");
        }
    }

    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>Waits for a condition, checking every 50 ms, and fails with the message after the timeout.</summary>
    public static void Until(Func<bool> condition, double seconds, Func<string> message)
    {
        for (var until = DateTime.UtcNow.AddSeconds(seconds); !condition(); Thread.Sleep(50))
            if (DateTime.UtcNow > until) throw new TimeoutException(message());
    }
}

/// <summary>A process whose output lines are kept.</summary>
abstract class Child : IDisposable
{
    protected readonly Process process;
    readonly List<string> lines = new List<string>();

    protected Child(string dll, IDictionary<string, string> environment, params string[] args)
    {
        var info = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
        info.ArgumentList.Add(dll);
        foreach (var arg in args) info.ArgumentList.Add(arg);
        foreach (var pair in environment) info.Environment[pair.Key] = pair.Value;
        process = Process.Start(info);
        process.OutputDataReceived += (_, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
        process.ErrorDataReceived += (_, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
    }

    public int LineCount { get { lock (lines) return lines.Count; } }

    public List<string> Lines(int from = 0) { lock (lines) return lines.Skip(from).ToList(); }

    public bool Exited => process.HasExited;

    /// <summary>Waits for an output line (from line number `from` on) that contains the text.</summary>
    public string WaitLine(string text, double seconds = 15, int from = 0)
    {
        string found = null;
        Built.Until(() => (found = Lines(from).FirstOrDefault(l => l.Contains(text))) != null, seconds,
            () => GetType().Name + ": no line with '" + text + "'. Last lines:\n" + string.Join("\n", Lines().TakeLast(40)));
        return found;
    }

    /// <summary>Ends the process at once, as when it is killed.</summary>
    public void Kill()
    {
        if (!process.HasExited) process.Kill();
        process.WaitForExit();
    }

    public virtual void Dispose()
    {
        Kill();
        process.Dispose();
    }
}

/// <summary>stubs/PhotonServer on a free port.</summary>
sealed class PhotonServerStart : Child
{
    public readonly int Port;

    PhotonServerStart(int port) : base(Built.PhotonServer, new Dictionary<string, string>(), port.ToString()) { Port = port; }

    public static PhotonServerStart Run()
    {
        var server = new PhotonServerStart(Built.FreePort());
        server.WaitLine("listening", 20);
        return server;
    }
}

/// <summary>A web server on a free port that answers every request with 200, for the game's internet check.</summary>
sealed class WebServer : IDisposable
{
    readonly HttpListener listener = new HttpListener();
    public readonly string Base;

    public WebServer()
    {
        Base = "http://127.0.0.1:" + Built.FreePort();
        listener.Prefixes.Add(Base + "/");
        listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    void Serve()
    {
        try
        {
            while (true)
            {
                var context = listener.GetContext();
                var body = System.Text.Encoding.UTF8.GetBytes("ok");
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }
        catch (Exception) { }
    }

    public void Dispose() => listener.Close();
}

/// <summary>A start of the game (Host.dll) in its own data folder, driven by typed commands.</summary>
abstract class GameStart : Child
{
    readonly string dataDir;
    public string Name { get; protected set; }

    protected GameStart(string dataDir, IDictionary<string, string> environment) : base(Built.Host, environment)
    {
        this.dataDir = dataDir;
    }

    public void Send(params string[] commands)
    {
        foreach (var command in commands) process.StandardInput.WriteLine(command);
        process.StandardInput.Flush();
    }

    /// <summary>The screen as `show` prints it.</summary>
    public Screen Show()
    {
        int from = LineCount;
        Send("show");
        string shown = null;
        Built.Until(() =>
        {
            var lines = Lines(from);
            int start = lines.FindIndex(l => l.StartsWith("scene: "));
            int end = start < 0 ? -1 : lines.FindIndex(start, l => l.StartsWith("panels: "));
            if (end >= 0) shown = string.Join("\n", lines.GetRange(start, end - start + 1));
            return shown != null;
        }, 10, () => "no screen from " + Name + (Exited ? " (exited)" : ""));
        return new Screen(shown);
    }

    /// <summary>Shows the screen until it meets the condition.</summary>
    public Screen Until(Func<Screen, bool> condition, double seconds)
    {
        Screen last = null;
        Built.Until(() => condition(last = Show()), seconds, () => (Name ?? "start") + " did not get there; its screen:\n" + last?.Filled + "\n" + Log(60));
        return last;
    }

    /// <summary>The game's last log lines (what `show` printed left out), for failure messages.</summary>
    public string Log(int count)
    {
        var shown = new Regex(@"^(scene|panels|hand|table): |^\S+: (text|button|toggle|slider|input|image)( |$)|^'?$");
        return Name + "'s log:\n" + string.Join("\n", Lines().Where(l => !shown.IsMatch(l)).TakeLast(count));
    }

    public override void Dispose()
    {
        base.Dispose();
        try { Directory.Delete(dataDir, true); } catch (IOException) { }
    }
}

/// <summary>A start of the game (Host.dll) logged in as a guest, on the online scene.</summary>
sealed class PlayerStart : GameStart
{
    PlayerStart(string dataDir, int photonPort, string wwwBase, IDictionary<string, string> settings) : base(dataDir, new Dictionary<string, string>(settings ?? new Dictionary<string, string>())
    {
        ["UNITY_DATA_DIR"] = dataDir,
        ["PHOTON_SERVER"] = "127.0.0.1:" + photonPort,
        ["UNITY_WWW_BASE"] = wwwBase,
    })
    {
    }

    /// <summary>Starts, logs in as a guest (with that many starting chips, set as the debug panel's
    /// slider does) and opens the online scene. With FB_USER among the further settings it logs in
    /// with Facebook instead.</summary>
    public static PlayerStart Run(int photonPort, string wwwBase, int chips = 0, IDictionary<string, string> settings = null)
    {
        var start = new PlayerStart(Path.Combine(Path.GetTempPath(), "cardgame-tests", Guid.NewGuid().ToString("N")), photonPort, wwwBase, settings);
        if (chips > 0) start.Send("add DeugPanel", "call DeugPanel.UpdateChipsSliderText " + chips);
        start.Send(settings?.ContainsKey("FB_USER") == true ? "call SplashScreen.LoginWithFacebook" : "call SplashScreen.LoginAsGuest");
        start.Until(s => s.Scene == "MainMenu", 20);
        start.Send("call MainMenu.OpenMultiplayerSceen");
        var screen = start.Until(s => s.Scene == "ConnectionScene" && s.Input("PlayerNickNameField").Length > 0, 10);
        start.Name = screen.Input("PlayerNickNameField");
        return start;
    }

}

/// <summary>A card as `show` lists it: its card index (what `card N` taps) and its value.</summary>
sealed record Card(int Index, int Value, bool Selected, bool Greyed);

/// <summary>One `show`: texts, buttons, cards and panels.</summary>
sealed class Screen
{
    public readonly string All;

    public Screen(string text) { All = text; }

    public string Scene => Regex.Match(All, "^scene: (.*)$", RegexOptions.Multiline).Groups[1].Value;

    public string Panels => Regex.Match(All, "^panels: (.*)$", RegexOptions.Multiline).Groups[1].Value;

    /// <summary>Whether a panel of that name (the last part of its path) is active.</summary>
    public bool Panel(string name) => Panels.Split(", ").Any(p => p == name || p.EndsWith("/" + name));

    /// <summary>The text of the object whose path ends with the name (texts may run over lines).</summary>
    public string Text(string name)
    {
        var m = Regex.Match(All, "(?:^|/)" + Regex.Escape(name) + @": text '(.*?)'(?=\n[^\n]*: |\n(?:hand|table|panels): |$)", RegexOptions.Multiline | RegexOptions.Singleline);
        return m.Success ? m.Groups[1].Value : null;
    }

    public string Input(string name) => Regex.Match(All, Regex.Escape(name) + ": input '(.*)'").Groups[1].Value;

    /// <summary>Whether an active button of that name is there and can be pressed.</summary>
    public bool Button(string name) => Regex.IsMatch(All, "(?:^|/)" + Regex.Escape(name) + ": button$", RegexOptions.Multiline);

    public bool HasButton(string name) => Regex.IsMatch(All, "(?:^|/)" + Regex.Escape(name) + ": button", RegexOptions.Multiline);

    /// <summary>The local hand as `show` lists it.</summary>
    public List<Card> Hand => Cards("hand");

    public List<Card> Table => Cards("table");

    List<Card> Cards(string which)
    {
        var line = Regex.Match(All, "^" + which + ": (.*)$", RegexOptions.Multiline).Groups[1].Value;
        return Regex.Matches(line, @"(\d+) \((\d+)([^)]*)\)").Select(m => new Card(int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value),
            m.Groups[3].Value.Contains("selected"), m.Groups[3].Value.Contains("greyed"))).ToList();
    }

    /// <summary>The chips shown on the seat that has that player's name.</summary>
    public string SeatChips(string player)
    {
        var seat = Regex.Match(All, @"^(\S*)/Name: text '" + Regex.Escape(player) + "'$", RegexOptions.Multiline).Groups[1].Value;
        return seat.Length == 0 ? null : Text(seat + "/Chips");
    }

    /// <summary>The screen without its empty texts.</summary>
    public string Filled => string.Join("\n", All.Split('\n').Where(l => !l.EndsWith(": text ''")));

    public override string ToString() => All;
}
