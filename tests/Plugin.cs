using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DijkstraMove;
using METAbolt;
using METAxCommon;
using OpenMetaverse;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the DijkstraMove plug-in as METAbolt does, for the avatar Ada Lovelace in a stand-in region, with a
// DijkstraMove folder of its own; pumps the WinForms loop while a test waits for what the avatar says.
sealed class Plugin : IDisposable, IHost
{
    /// <summary>
    /// The second field must match the MD5 digest of the instance's password, "secret". A change to
    /// either field gets no answer (see RuleTests).
    /// </summary>
    public const string Signature = "ned49b54-325d-123a-x33m|5ebe2294ecd0e0f08eab7690d2a6ee69";    // the MD5 of "secret"
    /// <summary>
    /// Answers are headed by the same UUID that Send puts into each command.
    /// </summary>
    public const string Reply = "DIJKSTRAOUT|11111111-2222-3333-4444-555555555555|";

    // Two routes from vertex 1 to 3: 1-2-3 (12 m) and the dearer 1-4-3 (20.5 m).
    public static readonly string[] Routes =
    {
        "REGION|Test Region", "VERTEXCOUNT|4", "VERTEX|1|100|100|22", "VERTEX|2|106|100|22",
        "a note>>>VERTEX|3|106|106|22", "VERTEX|4|100|112|22", "EDGE|1|2", "PATH|2|3", "EDGE|1|4", "EDGE|4|3",
    };

    /// <summary>
    /// Said and Await read the console output that is captured here.
    /// </summary>
    readonly StringWriter chat = new StringWriter();
    readonly TextWriter console = Console.Out;
    /// <summary>
    /// Each Plugin gets its own folder, so no test sees another's region files. Dispose deletes it.
    /// </summary>
    readonly string folder = Path.Combine(Path.GetTempPath(), "dijkstramove-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// How many characters of Said that Await has already used up.
    /// </summary>
    int heard;

    public Plugin(float x = 100, float y = 100, float z = 22)
    {
        // The plug-in's DijkstraMove folder, Folder, then lies inside this Plugin's own folder.
        // The environment, Console and Application.OpenForms are shared by the whole process,
        // which is why the assembly turns off parallel tests.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
        Directory.CreateDirectory(Folder);
        // Synchronized, because output can also come from Task continuations and not only from the
        // UI thread.
        Console.SetOut(TextWriter.Synchronized(chat));
        // The password has to stay "secret", or Signature no longer matches and every command goes
        // unanswered.
        Instance = new METAboltInstance(new GridClient("Ada", "Lovelace", "Test Region", new Vector3(x, y, z)), "secret");
        new Extension { Host = this }.Process(Instance);
        // Process must open the window. Since only one test runs at a time, the last open form is
        // this one.
        Window = Application.OpenForms.Cast<Form>().Last();
    }

    // The plug-in with a region loaded: Routes, unless another is given.
    public static Plugin Loaded(float x = 100, float y = 100, float z = 22, params string[] region)
    {
        var p = new Plugin(x, y, z);
        // If no region lines are given, the params array is empty and Routes is used.
        p.Write("region.txt", region.Length > 0 ? region : Routes);
        p.Ask("DIJKSTRALOAD|region.txt|x", "PASS|DIJKSTRALOAD");
        return p;
    }

    public METAboltInstance Instance { get; }
    public Form Window { get; }
    public List<string> Statuses { get; } = new List<string>();
    public string Folder => Path.Combine(folder, "METAbolt", "DijkstraMove");
    public Vector3 Position => Instance.Client.Self.SimPosition;
    public string Said => chat.ToString();

    // The legs of the current move, as the window lists them.
    public string[] Legs => Window.Controls.OfType<ListView>().Single().Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text).ToArray();

    public void HostStatus(string status)
    {
        Statuses.Add(status);
    }

    public void Write(string name, params string[] lines)
    {
        File.WriteAllLines(Path.Combine(Folder, name), lines);
    }

    public void Send(string command, string force = "x")
    {
        // A force field of "x" leaves a running move alone, and "FORCE" replaces it. Answers come
        // back whispered on channel 5.
        Instance.Netcom.ReceiveInstantMessage(Signature + "|5|11111111-2222-3333-4444-555555555555|" + force + "|" + command);
    }

    // Sends a command and waits for the answer that holds the text.
    public string Ask(string command, string answer)
    {
        Send(command);
        return Await(answer);
    }

    // Waits for a line, after those already heard, that holds the text; the lines up to it count as heard.
    public string Await(string text, int seconds = 5)
    {
        DateTime end = DateTime.Now.AddSeconds(seconds);
        while (true)
        {
            // The last piece has no '\n' yet, so it is an unfinished line and is skipped until it
            // ends.
            string[] lines = Said.Substring(heard).Split('\n');
            for (int i = 0; i < lines.Length - 1; i++)
            {
                if (!lines[i].Contains(text)) continue;
                // Each line counts one more character for its '\n'. For the unheard text
                // "a\r\nb\n", matching "b" adds 3 + 2 = 5.
                heard += lines.Take(i + 1).Sum(l => l.Length + 1);
                return lines[i].TrimEnd('\r');
            }
            // The time is checked only after a full scan, so seconds = 0 still looks once.
            // RuleTests relies on this to show that nothing more came.
            if (DateTime.Now > end) throw new TimeoutException("Waited for \"" + text + "\"; the avatar said:\n" + Said);
            Pump(20);
        }
    }

    public void Pump(int milliseconds)
    {
        DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
        // The loop is a do-while, so Pump(0) still handles pending events once.
        do
        {
            Application.DoEvents();
            Thread.Sleep(10);
        } while (DateTime.Now < end);
    }

    public void Dispose()
    {
        // The window may already be closed, for example by
        // Closing_the_window_stops_listening_for_ims.
        if (!Window.IsDisposed) Window.Close();
        // Lets the close handlers run before the console is restored and the folder deleted.
        Pump(50);
        Console.SetOut(console);
        Directory.Delete(folder, true);
    }
}
