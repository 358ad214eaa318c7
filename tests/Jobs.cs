/*
 * Runs xUnit tests that load scenes through Engine.Load and advance frames by calling Engine.Step
 * directly, so no input thread runs and each click is a path put on Engine.input before a step.
 * The constructor registers the scenes, starts socat and opens the test's end of the link before
 * capturing the console. Until, Frames and Receive are the waiting tools: Receive steps the scene
 * until a whole serial line arrives. Dispose quits the scene with one last step before it restores
 * the console and stops socat. xUnit makes a new instance for each test, so each test gets its own
 * socat pair.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Each test plays a scene of example/ in the engine's own loop; the test is the Arduino, on the
// other end of a socat pseudo-terminal pair linked at /dev/ttyACM0.
public class Jobs : IDisposable
{
    Process socat;
    wrmhl device = new wrmhl();
    /// <summary>
    /// MonoBehaviour.print writes to Console.Out, so once the constructor swaps this writer in, the
    /// scene's printed lines land here for the asserts.
    /// </summary>
    StringWriter output = new StringWriter();
    TextWriter console = Console.Out;

    public Jobs()
    {
        Scenes.Register();
        // Old links are removed so that the wait below ends only once this socat has made new
        // ones.
        File.Delete("/dev/ttyACM0");
        File.Delete("/tmp/arduino-test");
        socat = Process.Start("socat", "pty,raw,echo=0,link=/dev/ttyACM0 pty,raw,echo=0,link=/tmp/arduino-test");
        while (!File.Exists("/dev/ttyACM0") || !File.Exists("/tmp/arduino-test")) System.Threading.Thread.Sleep(10);
        // The arguments are port, 9600 baud, a 100 ms read timeout and a queue of 100 lines, which
        // are the parameters of wrmhl.set.
        device.set("/tmp/arduino-test", 9600, 100, 100);
        device.connect();
        Console.SetOut(output);
    }

    public void Dispose()
    {
        // This step sees the quit flag, so OnApplicationQuit and OnDestroy run and the scene can
        // close its end of the link before socat is killed.
        Application.Quit();
        Engine.Step();
        Console.SetOut(console);
        device.close();
        if (!socat.HasExited) socat.Kill();
        socat.WaitForExit();
    }

    /// <summary>
    /// The condition is checked before each step, so a condition that is already true costs no
    /// frame. Otherwise the assert fails the test after the given seconds, which default to 3.
    /// </summary>
    void Until(Func<bool> done, double seconds = 3)
    {
        Stopwatch clock = Stopwatch.StartNew();
        while (!done())
        {
            Assert.True(clock.Elapsed.TotalSeconds < seconds, "timed out");
            Engine.Step();
        }
    }

    /// <summary>
    /// Frames steps for a fixed wall time whatever happens. Each Step sleeps up to 1/60 s, so one
    /// second is at most about 60 frames.
    /// </summary>
    void Frames(double seconds)
    {
        Stopwatch clock = Stopwatch.StartNew();
        while (clock.Elapsed.TotalSeconds < seconds) Engine.Step();
    }

    string Receive()
    {
        string line = null;
        // The lambda stores each poll in line, so the first non-null line is returned. If nothing
        // arrives within 3 s, the test fails in Until.
        Until(() => (line = device.readQueue()) != null);
        return line;
    }

    void Press(string line)
    {
        Engine.input.Enqueue(line);
        // Step takes at most one input line per frame, so each press gets its own step.
        Engine.Step();
    }

    GameObject Find(string path)
    {
        // The first segment matches any object by name and later segments match children, where a
        // number picks a child by index. For example, Content/1/Select is the Select button of the
        // second row.
        return Engine.Find(path);
    }

    // Scene 1 (or 2) with its list laid out and the serial link open.
    void StartPlayer(int scene = 1)
    {
        Engine.Load(scene);
        // The wait ends once Content has been given a height. A song list with no rows would leave
        // the height at 0 and time out.
        Until(() => ((RectTransform)Find("Content").transform).sizeDelta.y > 0);
    }

    string Notation(int row)
    {
        // The expected message is built from the row's notasi, as the list holds it.
        return "data:750:" + LaguManager.instance.listLagu[row].notasi;
    }

    // The shipped file is put back after the test has run with its own.
    void WithAsset(string file, Func<string, string> change, Action test)
    {
        string path = Path.Combine(Application.streamingAssetsPath, file);
        string shipped = File.ReadAllText(path);
        File.WriteAllText(path, change(shipped));
        try
        {
            // The finally block restores the shipped file even when an assert inside the test
            // throws.
            test();
        }
        finally
        {
            File.WriteAllText(path, shipped);
        }
    }

    [Fact]
    public void SplashShowsBothLogosThenLoadsTheList()
    {
        Engine.Load(0);
        Image logo = Find("logo").GetComponent<Image>();
        // Load has already run Awake, but Start and Update wait for this first step.
        Engine.Step();
        Assert.True(logo.gameObject.activeSelf && Find("bayang").activeSelf);
        Assert.Equal("dravano", logo.sprite.name);
        Stopwatch clock = Stopwatch.StartNew();
        // The limit is raised to 4 s because the second logo is expected about 3 s after this
        // point.
        Until(() => logo.gameObject.activeSelf && logo.sprite.name == "robot", 4);
        Assert.False(Find("bayang").activeSelf);
        Assert.InRange(clock.Elapsed.TotalSeconds, 2.9, 3.8);
        Until(() => Find("LaguManager") != null, 4);
        Assert.InRange(clock.Elapsed.TotalSeconds, 5.9, 7);
    }

    [Fact]
    public void ListShowsEverySong()
    {
        StartPlayer();
        XmlDocument list = new XmlDocument();
        list.Load(Path.Combine(Application.streamingAssetsPath, "GendingList.xml"));
        XmlNodeList songs = list.DocumentElement.ChildNodes;
        // There is one row per child element of the list, and the template Item stays inactive.
        Assert.Equal(songs.Count, Find("Content").transform.children.Count);
        for (int i = 0; i < songs.Count; i++)
        {
            Assert.Equal(songs[i].Attributes["nama"].Value, Find("Content/" + i + "/Title").GetComponent<TMP_Text>().text);
            Assert.Equal(songs[i].Attributes["namaLaras"].Value, Find("Content/" + i + "/Laras").GetComponent<TMP_Text>().text);
            Assert.True(Find("Content/" + i + "/Select").activeSelf);
            Assert.False(Find("Content/" + i + "/Play").activeSelf);
        }
        Assert.False(Find("Item").activeSelf);
        // Each row adds 190 to the content height. For example, 10 songs give 1900.
        Assert.Equal(songs.Count * 190, ((RectTransform)Find("Content").transform).sizeDelta.y);
    }

    [Fact]
    public void SelectingASongSendsItThenPlays()
    {
        StartPlayer();
        Press("Content/1/Select");
        for (int i = 0; i < 3; i++)
        {
            Assert.Equal(i == 1, Find("Content/" + i + "/Play").activeSelf);
            Assert.Equal(i != 1, Find("Content/" + i + "/Select").activeSelf);
            Assert.Equal(i == 1, Find("Content/" + i + "/Outline").activeSelf);
        }
        // The song's data line comes first, and play follows it 0.7 to 1.2 s later.
        Assert.Equal(Notation(1), Receive());
        Stopwatch clock = Stopwatch.StartNew();
        Assert.Equal("play", Receive());
        Assert.InRange(clock.Elapsed.TotalSeconds, 0.7, 1.2);
        Assert.Equal(MusikPlayer.State.play, LaguManager.instance.player.state);

        // The song already selected is not sent again.
        LaguManager.instance.SelectLagu(1, true);
        // One second of frames gives any resend time to arrive, so a null here means none was
        // sent.
        Frames(1);
        Assert.Null(device.readQueue());
    }

    [Fact]
    public void CrlfSongListSendsNoCarriageReturn()
    {
        // Newlines are first reduced to \n and then widened to \r\n, so every line ends in CRLF
        // even if the file already had CRLF: "a\r\nb" becomes "a\nb" and then "a\r\nb", never
        // "a\r\r\nb". The expected line must carry no \r.
        WithAsset("GendingList.xml", xml => xml.Replace("\r\n", "\n").Replace("\n", "\r\n"), () =>
        {
            StartPlayer();
            Press("Content/0/Select");
            Assert.Equal("data:750:2126212356532126", Receive());
        });
    }

    [Fact]
    public void PlayButtonStopsAndPlays()
    {
        StartPlayer();
        Press("Content/0/Select");
        Receive();
        Assert.Equal("play", Receive());
        Press("Content/0/Play");
        Assert.Equal("stop", Receive());
        // The outline tracks the play state, so it hides on stop and shows again on play.
        Assert.False(Find("Content/0/Outline").activeSelf);
        Press("Content/0/Play");
        Assert.Equal("play", Receive());
        Assert.True(Find("Content/0/Outline").activeSelf);
    }

    [Fact]
    public void FinishedSongRepeatsOrMovesOn()
    {
        StartPlayer();
        ScrollRect list = Find("List").GetComponent<ScrollRect>();
        int count = LaguManager.instance.listLagu.Count;

        // No song selected: a finish in loop_all selects nothing and sends nothing.
        Press("Loop");
        device.send("finish");
        Frames(1.5);
        Assert.Null(device.readQueue());
        Press("Loop");

        Press("Content/0/Select");
        Receive();
        Receive();
        // In loop_one, a finish gives stop and then play of the same song, with no data line
        // between them.
        device.send("finish");
        Assert.Equal("stop", Receive());
        Stopwatch clock = Stopwatch.StartNew();
        Assert.Equal("play", Receive());
        Assert.InRange(clock.Elapsed.TotalSeconds, 0.45, 1);

        Press("Loop");
        device.send("finish");
        Assert.Equal("stop", Receive());
        // In loop_all, the next row's data is sent.
        Assert.Equal(Notation(1), Receive());
        Assert.Equal("play", Receive());
        Assert.True(Find("Content/1/Play").activeSelf);
        // The scroll range is the content height minus the 570 viewport, and row 1 starts 190
        // down. For example, with 10 songs the range is 1900 - 570 = 1330, so the expected value
        // is 1 - 190/1330 ≈ 0.857, checked to 3 decimals.
        Assert.Equal(1 - 190f / (count * 190 - 570), list.verticalNormalizedPosition, 3);

        Press("Content/" + (count - 1) + "/Select");
        Receive();
        Receive();
        device.send("finish");
        Assert.Equal("stop", Receive());
        // The last row wraps to row 0, and the list scrolls back to the top, which is position 1.
        Assert.Equal(Notation(0), Receive());
        Assert.Equal("play", Receive());
        Assert.Equal(1, list.verticalNormalizedPosition);
    }

    [Fact]
    public void EscapeStopsTheSongAndQuits()
    {
        StartPlayer();
        Press("Content/0/Select");
        Receive();
        Assert.Equal("play", Receive());
        Engine.input.Enqueue("Escape");
        // Step returns false only in a frame where the quit flag was set, so the scene quit on
        // this Escape.
        Assert.False(Engine.Step());
        Assert.Equal("stop", Receive());
        // The link resolves to socat's pty. No descriptor of this process may still point at it,
        // which shows the scene closed its port. The test's own end resolves to the other pty, so
        // it does not match.
        string line = File.ResolveLinkTarget("/dev/ttyACM0", true).FullName;
        Assert.DoesNotContain(Directory.GetFiles("/proc/self/fd"), fd => File.ResolveLinkTarget(fd, true)?.FullName == line);
    }

    [Fact]
    public void LoopButtonTogglesModeAndIcon()
    {
        StartPlayer();
        MusikPlayer player = LaguManager.instance.player;
        Press("Loop");
        Assert.Equal(MusikPlayer.LoopMode.loop_all, player.loopMode);
        Assert.Equal("loop_all", Find("Loop").GetComponent<Image>().sprite.name);
        Press("Loop");
        Assert.Equal(MusikPlayer.LoopMode.loop_one, player.loopMode);
        Assert.Equal("loop_one", Find("Loop").GetComponent<Image>().sprite.name);
    }

    [Fact]
    public void SpeedButtonCyclesConfiguredIntervals()
    {
        // The three shipped intervals are swapped for new ones, so the sent values prove they come
        // from the config file.
        WithAsset("config.xml", xml => xml.Replace("\"1500\"", "\"1000\"").Replace("\"750\"", "\"500\"").Replace("\"375\"", "\"250\""), () =>
        {
            StartPlayer();
            // Starting from normal, presses cycle to fast, then slow, then back to normal.
            foreach ((string icon, int interval) in new[] { ("fast", 250), ("slow", 1000), ("normal", 500) })
            {
                Press("Speed");
                Assert.Equal("spee:" + interval, Receive());
                Assert.Equal(icon, Find("Speed").GetComponent<Image>().sprite.name);
            }
        });
    }

    [Fact]
    public void SerialLinkDropsEarlySendsAndShortMessages()
    {
        Engine.Load(1);
        // The Arduino is used right after Load, before any frame has run Start.
        Find("Arduino").GetComponent<Arduino>().SendData("early");
        // StartPlayer loads scene 1 again, so the Arduino found next is a new one. Receiving late
        // first shows that early never reached the device.
        StartPlayer();
        Find("Arduino").GetComponent<Arduino>().SendData("late");
        Assert.Equal("late", Receive());

        device.send("ok");
        // Each message gets 0.2 s of frames to be read and printed.
        Frames(0.2);
        device.send("hello");
        Frames(0.2);
        // The spelling recieve is what the scene prints.
        Assert.Contains("recieve: hello", output.ToString());
        Assert.DoesNotContain("recieve: ok", output.ToString());
    }

    [Fact]
    public void PortToolsReadAndWriteTheConfiguredPort()
    {
        StartPlayer(2);
        // Every port the system lists must appear in the output. With no ports, the loop checks
        // nothing.
        foreach (string port in System.IO.Ports.SerialPort.GetPortNames()) Assert.Contains("Port : " + port, output.ToString());
        Assert.Equal("/dev/ttyACM0", Find("Port").GetComponent<wrmhlRead>().portName);
        Assert.Equal("/dev/ttyACM0", Find("Port").GetComponent<wrmhlWrite>().portName);

        device.send("hello");
        Until(() => output.ToString().Contains("recieve: hello"));
        // The \n matches the newline that StringWriter uses on Linux, where this test runs.
        Assert.Contains("data: hello\nrecieve: hello", output.ToString());
        Press("Send");
        Assert.Equal("Hello World!", Receive());
    }
}
