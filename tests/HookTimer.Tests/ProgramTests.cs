/*
 * Runs the built program end to end through ProgramRun, which starts it in a fresh temporary
 * directory with one ENTER already written to its input. The tests then check its standard output,
 * standard error, exit code and the files it leaves in that directory. Most tests wait for the
 * process to end, while the repeat test reads output line by line and kills the process itself.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;

namespace HookTimer.Tests;

public class ProgramTests : ProgramRun
{
    /// <summary>
    /// The bare [InlineData] passes an empty args array, so a run with no arguments must also print
    /// the usage and exit 0.
    /// </summary>
    [Theory]
    [InlineData]
    [InlineData("--help")]
    [InlineData("-h")]
    public void HelpPrintsUsage(params string[] args)
    {
        var (output, _, exitCode) = Run(args);

        Assert.Contains("Usage: hooktimer <duration> [options]", output);
        Assert.Equal(0, exitCode);
    }

    [Fact]
    public void CountsDownAfterEnter()
    {
        var (output, _, exitCode) = Run("1s");

        Assert.Contains("[HookTimer] Ready. Press ENTER to start...", output);
        Assert.Contains("[HookTimer] Timer set for 00:01", output);
        Assert.Contains("[HookTimer] Time's up!", output);
        Assert.Equal(0, exitCode);
    }

    [Fact]
    public void AtRunsCommandsAndCountsNegativeTimesBackFromTheEnd()
    {
        // -1 fires at 2s, after the 1s command, so the file holds "hi" first.
        Run("3s", "--at", "-1:\"echo back >> at.txt\"", "--at", "1s:\"echo hi >> at.txt\"");

        // at.txt is read from Dir because ProgramRun makes Dir the program's working directory,
        // and the exact "\n" endings expect each echo to add one line.
        Assert.Equal("hi\nback\n", File.ReadAllText(Path.Combine(Dir, "at.txt")));
    }

    [Fact]
    public void RepeatStartsAgain()
    {
        using var process = Start("1s", "--repeat");
        var repeating = false;
        var started = 0;
        // After 60 seconds the process is killed, so a blocked ReadLine returns null and the loop
        // ends instead of hanging the test.
        using var timeout = new CancellationTokenSource(60_000);
        timeout.Token.Register(() => process.Kill(entireProcessTree: true));
        // The loop stops at the second start line, so the program never has to end by itself.
        while (started < 2 && process.StandardOutput.ReadLine() is { } line)
        {
            repeating |= line == "[HookTimer] Repeating in 3 seconds...";
            if (line == "[HookTimer] ▶ Timer started!")
                started++;
        }
        // The test stops reading before the repeating program ends, so the process is killed here
        // rather than awaited.
        process.Kill(entireProcessTree: true);

        Assert.True(repeating);
        Assert.Equal(2, started);
    }

    [Fact]
    public void DebugShowsEachEventAndTheWarmup()
    {
        // The command true gives --debug one event to report without leaving anything behind.
        var (output, _, _) = Run("1s", "--debug", "--at", "0s:true");

        Assert.Contains("[HookTimer] Executing: true", output);
        Assert.Contains("[HookTimer] Audio warmup (0.2s silence)...", output);
    }

    /// <summary>
    /// The message comes first and the remaining values bind to args, and the message must follow
    /// "Error: " at the very start of standard error.
    /// </summary>
    [Theory]
    [InlineData("Unknown option: --bogus", "10s", "--bogus")]
    [InlineData("Unexpected argument: 20s", "10s", "20s")]
    [InlineData("--at requires an argument", "10s", "--at")]
    [InlineData("Invalid format: 3m. Expected TIME:VALUE", "10s", "--at", "3m")]
    [InlineData("Duration is required", "--debug")]
    [InlineData("Invalid time expression: 5x", "5x")]
    public void ArgumentErrorsExitWithOne(string message, params string[] args)
    {
        var (_, error, exitCode) = Run(args);

        Assert.StartsWith($"Error: {message}", error);
        Assert.Equal(1, exitCode);
    }
}
