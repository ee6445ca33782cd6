using System;
using System.Diagnostics;
using System.IO;
using Xunit;

// LinuxAudioPlayer.Stop ends every paplay/aplay by name, so runs of the program go one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HookTimer.Tests;

/// <summary>
/// Starts the built program as a user runs it, `dotnet hooktimer.dll ARGS`, in a temporary working
/// directory, with ENTER on standard input and ALSA's default PCM pointed at stubs/asound.conf.
/// </summary>
public abstract class ProgramRun : IDisposable
{
    protected readonly string Dir = Directory.CreateTempSubdirectory("hooktimer-").FullName;

    protected Process Start(params string[] args)
    {
        var psi = new ProcessStartInfo("dotnet")
        {
            WorkingDirectory = Dir,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };
        psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "hooktimer.dll"));
        foreach (var arg in args)
            psi.ArgumentList.Add(arg);
        psi.Environment["ALSA_CONFIG_PATH"] =
            "/usr/share/alsa/alsa.conf:" + Path.Combine(AppContext.BaseDirectory, "asound.conf");

        var process = Process.Start(psi)!;
        try
        {
            process.StandardInput.WriteLine();
            process.StandardInput.Close();
        }
        catch (IOException)
        {
            // The program ended without reading its input (help or an argument error).
        }
        return process;
    }

    protected (string Out, string Err, int ExitCode) Run(params string[] args)
    {
        using var process = Start(args);
        var output = process.StandardOutput.ReadToEndAsync();
        var error = process.StandardError.ReadToEndAsync();
        if (!process.WaitForExit(60_000))
        {
            process.Kill(entireProcessTree: true);
            throw new TimeoutException($"hooktimer {string.Join(' ', args)} did not end");
        }
        return (output.Result, error.Result, process.ExitCode);
    }

    public void Dispose() => Directory.Delete(Dir, recursive: true);
}
