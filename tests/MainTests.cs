/*
 * Runs SelfRadio.Main against the stubbed game under xUnit: Start makes a fresh temporary game
 * folder, copies up to count files from the data folder beside the test assembly into the music
 * folder, may write SelfRadio.ini, then moves the current directory there and captures Console
 * output before constructing Main. Tests press controls and keys through Tick and Open, read the
 * tick's drawn lines from UI.Frame and count subtitle lines in the captured output. Parallel runs
 * are off because the current directory, Console.Out, UI.Frame and Game's pressed set are
 * process-wide.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using GTA;
using SelfRadio;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test builds Main in its own game folder, the current directory, and drives it as the host does.
public class MainTests : IDisposable
{
    /// <summary>
    /// Both are saved at construction so Dispose can put the process-wide directory and console
    /// back.
    /// </summary>
    private readonly string oldDirectory = Environment.CurrentDirectory;
    private readonly TextWriter oldOut = Console.Out;
    private readonly StringWriter output = new StringWriter();
    /// <summary>
    /// Track names without extension, in the order Directory.GetFiles returns them; assertions
    /// index into this.
    /// </summary>
    private string[] tracks;
    private string game;
    private string music;

    /// <summary>
    /// game stays null when a test never calls Start, so there is nothing to delete; the directory
    /// is restored first so the process no longer sits in the folder being deleted.
    /// </summary>
    public void Dispose()
    {
        Environment.CurrentDirectory = oldDirectory;
        Console.SetOut(oldOut);
        if (game != null)
            Directory.Delete(game, true);
    }

    private Main Start(string ini = null, int count = 3, string folder = "Self Radio Music")
    {
        // A new GUID per test keeps folders from colliding; with count 0 the music folder exists
        // but is empty.
        game = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        music = Path.Combine(game, "scripts", folder);
        Directory.CreateDirectory(music);
        foreach (string file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data")).Take(count))
            File.Copy(file, Path.Combine(music, Path.GetFileName(file)));
        if (ini != null)
            File.WriteAllText(Path.Combine(game, "scripts", "SelfRadio.ini"), ini);
        tracks = Directory.GetFiles(music, "*.mp3").Select(Path.GetFileNameWithoutExtension).ToArray();
        Environment.CurrentDirectory = game;
        // Output is redirected before Main is built, so subtitles shown during construction are
        // counted too.
        Console.SetOut(output);
        return new Main();
    }

    /// <summary>
    /// Game.Press only lasts one tick, because DoTick clears the pressed set afterwards, and
    /// UI.Frame holds just this tick's draws.
    /// </summary>
    private static string Tick(Main main, params GTA.Control[] controls)
    {
        foreach (GTA.Control control in controls)
            Game.Press(control);
        main.DoTick();
        return string.Join("\n", UI.Frame);
    }

    private static string Open(Main main, Keys key = Keys.J)
    {
        main.DoKeyDown(key);
        return Tick(main);
    }

    // Ticks about 30 times a second until the condition holds or the time is up.
    private static void TickFor(Main main, int milliseconds, Func<bool> until = null)
    {
        // The condition is checked before each tick, so a condition that already holds ticks
        // nothing.
        for (var end = DateTime.Now.AddMilliseconds(milliseconds); DateTime.Now < end && (until == null || !until());)
        {
            main.DoTick();
            Thread.Sleep(30);
        }
    }

    // Opening a file with no sharing fails while Main still holds it.
    private void AssertReleased(string track)
    {
        // FileShare.None throws if any other handle is still open on the file.
        File.Open(Path.Combine(music, track + ".mp3"), FileMode.Open, FileAccess.Read, FileShare.None).Dispose();
    }

    private int Subtitles(string text)
    {
        // The trailing newline stops "Now Playing: a" from matching "Now Playing: ab"; \r? accepts
        // Windows line ends.
        return Regex.Matches(output.ToString(), "Subtitle: " + Regex.Escape(text) + "\r?\n").Count;
    }

    // The bar is drawn before the tick's volume change and a pick comes after it, so the fill
    // shows two ticks later. Every Main adds its bar to the static pool: this Main's is drawn last.
    private static string FillOfVolumeBar(Main main)
    {
        Tick(main);
        Tick(main);
        // The fill rect is the last one ending in White; for "rect 1760,40 150x15 White" field 2
        // is "150x15".
        return UI.Frame.Last(line => line.EndsWith(" White")).Split(' ')[2];
    }

    [Fact]
    public void StartAndOpen_ListsTheMp3FilesInFileOrderOnTheMenuKey()
    {
        var main = Start();
        Assert.DoesNotContain("SELF RADIO", Tick(main));

        string frame = Open(main);

        Assert.Equal(3, tracks.Length);
        // Rows sit at y + 38 * (i + 1), so 38, 76 and 114 mean Main's menu offset puts y at 0
        // (offset.Y + 107 = 0).
        Assert.Contains("text 8,38 > " + tracks[0] + "\ntext 8,76 " + tracks[1] + "\ntext 8,114 " + tracks[2] + "\n", frame);
    }

    [Theory]
    [InlineData("K", Keys.K, Keys.J)]
    [InlineData("NotAKey", Keys.J, Keys.K)]
    public void StartAndOpen_MenuKeyComesFromTheIniOrFallsBackToJ(string value, Keys opens, Keys other)
    {
        var main = Start("[Keys]\nSelfRadioMenuKey=" + value + "\n");

        // In the NotAKey case the value does not parse, and J is expected to stay the menu key.
        Assert.DoesNotContain("SELF RADIO", Open(main, other));
        Assert.Contains("SELF RADIO", Open(main, opens));
    }

    [Theory]
    [InlineData("Self Radio Music")]
    [InlineData("Other Music")]
    public void StartAndOpen_WithoutMp3FilesOrTheirFolderSaysSoAndShowsNoMenu(string folder)
    {
        // Other Music leaves the expected folder absent, not just empty; the message must appear
        // exactly once.
        var main = Start(count: 0, folder: folder);

        Assert.DoesNotContain("SELF RADIO", Open(main));
        Assert.Equal(1, Subtitles("No MP3 files were found!"));
    }

    [Fact]
    public void Pick_PlaysTheSelectedTrackAndBadgesOnlyIt()
    {
        var main = Start();
        Open(main);
        // Down moves the selection from 0 to 1, so Accept picks tracks[1].
        Tick(main, GTA.Control.FrontendDown);

        string frame = Tick(main, GTA.Control.FrontendAccept);

        Assert.Equal(1, Subtitles("Now Playing: " + tracks[1]));
        Assert.Contains("> " + tracks[1] + " [NeedDrop]", frame);
        Assert.Single(UI.Frame, line => line.EndsWith("[NeedDrop]"));

        // Picking tracks[0] again must make Main let go of tracks[1]'s file.
        Tick(main, GTA.Control.FrontendUp);
        Tick(main, GTA.Control.FrontendAccept);
        AssertReleased(tracks[1]);
    }

    [Fact]
    public void PlayPause_JumpPausesTheTrackAndJumpAgainResumesIt()
    {
        var main = Start();
        Open(main);
        Tick(main, GTA.Control.FrontendAccept);
        Tick(main, GTA.Control.Jump);

        // While paused, no next-track subtitle may appear; after resuming, it is expected within 3
        // s, so the data's first track must end within that time.
        TickFor(main, 1200);
        Assert.Equal(0, Subtitles("Now Playing: " + tracks[1]));

        Tick(main, GTA.Control.Jump);
        TickFor(main, 3000, () => Subtitles("Now Playing: " + tracks[1]) > 0);
        Assert.Equal(1, Subtitles("Now Playing: " + tracks[1]));
    }

    [Fact]
    public void Volume_BarShowsOnlyWithTheMenuAndStaysWithinFullAndZero()
    {
        var main = Start("[Settings]\nShuffle=false\n");
        Assert.DoesNotContain("VOLUME", Tick(main));
        Open(main);
        Tick(main, GTA.Control.FrontendAccept);

        Tick(main, GTA.Control.Cover);
        // After Cover the bar must stay at the full 150 px.
        Assert.Equal("150x15", FillOfVolumeBar(main));
        for (int i = 0; i < 8; i++)
            Tick(main, GTA.Control.SelectWeapon);
        // Eight lowering presses leave the bar at 60% of 150 px, 90; 89 is accepted for rounding.
        Assert.Contains(FillOfVolumeBar(main), new[] { "89x15", "90x15" });

        Tick(main, GTA.Control.FrontendDown);
        Tick(main, GTA.Control.FrontendAccept);
        // Picking another track must keep the volume.
        Assert.Contains(FillOfVolumeBar(main), new[] { "89x15", "90x15" });

        for (int i = 0; i < 25; i++)
            Tick(main, GTA.Control.SelectWeapon);
        // Twenty-five more presses must stop at 0 rather than going below it.
        Assert.Equal("0x15", FillOfVolumeBar(main));

        Tick(main, GTA.Control.FrontendCancel);
        Assert.DoesNotContain("VOLUME", Tick(main));
    }

    [Fact]
    public void NextTrack_WithShuffleTheLastTrackWrapsToTheFirst()
    {
        var main = Start();
        Open(main);
        // Up from 0 wraps via the selection setter: (-1 % 3 + 3) % 3 = 2, the last track.
        Tick(main, GTA.Control.FrontendUp);
        Tick(main, GTA.Control.FrontendAccept);
        Assert.Equal(1, Subtitles("Now Playing: " + tracks[2]));

        TickFor(main, 3000, () => Subtitles("Now Playing: " + tracks[0]) > 0);

        Assert.Equal(1, Subtitles("Now Playing: " + tracks[0]));
        // Both the badge and the selection are expected to follow the new track.
        Assert.Contains("> " + tracks[0] + " [NeedDrop]", Tick(main));
        Assert.Single(UI.Frame, line => line.EndsWith("[NeedDrop]"));
        AssertReleased(tracks[2]);
    }

    [Fact]
    public void NextTrack_WithoutShuffleNothingStartsAndTheBadgeIsCleared()
    {
        var main = Start("[Settings]\nShuffle=false\n");
        Open(main);
        Assert.Contains("[NeedDrop]", Tick(main, GTA.Control.FrontendAccept));

        TickFor(main, 1500);

        // With shuffle off, only the first pick may announce a track, and the badge goes once it
        // ends.
        Assert.Equal(1, tracks.Sum(track => Subtitles("Now Playing: " + track)));
        Assert.DoesNotContain("[NeedDrop]", Tick(main));
    }

    [Fact]
    public void Close_HidesTheMenuAndReopensOnThePlayingTrack()
    {
        var main = Start("[Settings]\nShuffle=false\n");
        Open(main);
        Tick(main, GTA.Control.FrontendDown);
        Tick(main, GTA.Control.FrontendAccept);
        Assert.Contains("> " + tracks[2], Tick(main, GTA.Control.FrontendDown));

        Tick(main, GTA.Control.FrontendCancel);
        Assert.DoesNotContain("SELF RADIO", Tick(main));

        // The selection was left on tracks[2], but reopening must return it to the playing
        // tracks[1].
        Assert.Contains("> " + tracks[1], Open(main));
    }

    [Fact]
    public void TimerBars_DrawLabelTextAndFillEachFortyPixelsAboveTheLast()
    {
        var text = new TextTimerBar("TIME", "0:42");
        var bar = new BarTimerBar("FUEL") { Percentage = 0.5f };
        // The pool is static, so the finally block removes both bars to keep them out of other
        // tests' frames, where FillOfVolumeBar takes the last White rect.
        TimerBarPool.Add(text);
        TimerBarPool.Add(bar);
        // Draw runs outside DoTick here, so the frame is cleared by hand.
        UI.Frame.Clear();
        try
        {
            TimerBarPool.Draw();
        }
        finally
        {
            TimerBarPool.Remove(text);
            TimerBarPool.Remove(bar);
        }

        string frame = string.Join("\n", UI.Frame);
        int y = int.Parse(Regex.Match(frame, @"text 1740,(\d+) TIME").Groups[1].Value);
        Assert.Contains("text 1900," + (y - 12) + " 0:42", frame);
        Assert.Contains("text 1740," + (y - 40) + " FUEL", frame);
        Assert.Contains("rect 1760," + (y - 38) + " 150x15 Gray", frame);
        // A Percentage of 0.5 fills 75 of the 150 px gray bar.
        Assert.Contains("rect 1760," + (y - 38) + " 75x15 White", frame);
    }
}
