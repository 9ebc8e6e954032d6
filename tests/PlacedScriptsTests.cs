/*
 * Places scripts that scenes normally place by hand into the opening scene, then checks what each
 * does. The debug console colours captured log lines, the chips slider sets a label and the
 * starting chips, and the test scripts log on a schedule and write a file. The last case also runs
 * the whole start through a redirected console.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Scripts that scenes place by hand, placed with the start's `add` command.</summary>
public class PlacedScriptsTests : EngineTest
{
    [Fact]
    public void DebugConsoleColoursLogLinesByTypeAndClears()
    {
        Load(Scenes.Opening);
        Debug.Log("hello");
        Debug.LogError("broken");
        Debug.LogWarning("ignored");
        var text = Object.FindObjectOfType<DebugConsole>().consoleText;
        // Only the log and the error reach the console, each wrapped in its own newlines; the
        // warning leaves no line.
        Assert.Equal("\n<color='white'>hello</color>\n\n<color='red'>broken</color>\n", text.text);
        Do("call DebugConsole.ClearLog");
        Assert.Equal(string.Empty, text.text);
    }

    [Fact]
    public void ChipsSliderShowsTheValueAndSetsWholeStartingChips()
    {
        Load(Scenes.Opening);
        Do("add DeugPanel");
        Do("call DeugPanel.UpdateChipsSliderText 12.7");
        Assert.Contains("ChipsCount: text '12.7 Chips'", Screen);
        // The fraction is dropped, not rounded: 12.7 gives 12, not 13.
        Assert.Equal(12, CentralVariables.INITIAL_CHIPS_COUNT);
        // Restores the shared static so later tests start with 36 chips.
        CentralVariables.INITIAL_CHIPS_COUNT = 36;
    }

    [Fact]
    public void TestScriptsLogAndWriteAsPlaced()
    {
        Load(Scenes.Opening);
        Do("add TestMain");
        Frames(0.1f);
        Assert.Equal(new[] { "0 -- a", "1 -- b", "2 -- c", "3 -- d", "4 -- e" }, Logs.Where(l => l.Contains(" -- ")).ToArray());

        Do("add TEST");
        Frames(2.1f);
        Assert.Contains("FUCTION ONE", Logs);
        Assert.DoesNotContain("FUCTION Two", Logs);
        // After 2.1 s only the first message has appeared; the second needs about 4.1 s in all.
        Frames(2f);
        Assert.Contains("FUCTION Two", Logs);

        // Through the start, ended by `quit`: the script hears OnApplicationQuit once, so its file closes cleanly.
        System.Console.SetIn(new StringReader("add RandomTest\ncall RandomTest.PribntRandom\ncall RandomTest.PribntRandom\nquit\n"));
        Program.Main(new string[0]);
        Assert.DoesNotContain(Logs, l => l.Contains("ObjectDisposedException"));
        // Two calls append two six-digit numbers after the label; the file ends in two spaces and
        // a newline.
        Assert.Matches(@"^RandomNumbers: \d{6} \d{6}  \r?\n$", File.ReadAllText(Path.Combine(DataDir, "important.txt")));
    }
}
