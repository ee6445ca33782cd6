/*
 * Checks what the program actually plays by reading back the raw samples the ALSA stub writes to
 * played.raw. It searches them for the beep's samples, which are the generated WAV without its
 * 44-byte header. Count tallies non-overlapping matches.
 */
using System;
using System.IO;
using HookTimer.Audio;
using Xunit;

namespace HookTimer.Tests;

/// <summary>
/// The program plays through aplay into stubs/asound.conf, which appends every sample to
/// played.raw in the working directory.
/// </summary>
public class SoundTests : ProgramRun
{
    private static readonly byte[] Beep = WaveGenerator.GenerateBeep3()[44..];

    private byte[] Played() => File.ReadAllBytes(Path.Combine(Dir, "played.raw"));

    private static int Count(byte[] played, byte[] samples)
    {
        int count = 0;
        // Each search starts just past the previous match, so two beeps played back to back count
        // as 2.
        for (int i = 0, at; (at = played.AsSpan(i).IndexOf(samples)) >= 0; i += at + samples.Length)
            count++;
        return count;
    }

    [Fact]
    public void EndPlaysWarmupSilenceThenBeep()
    {
        Run("1s");

        var played = Played();
        int beep = played.AsSpan().IndexOf(Beep);
        // At least the 17640 bytes of warmup silence must come before the beep, and every byte
        // before it must be zero.
        Assert.True(beep >= 17640, $"beep at byte {beep}");
        Assert.True(played.AsSpan(0, beep).IndexOfAnyExcept((byte)0) < 0);
        Assert.Equal(1, Count(played, Beep));
    }

    [Fact]
    public void AlertPlaysBeep()
    {
        Run("2s", "--alert", "1s");

        // The alert at 1s and the end of the 2s timer each play the beep once.
        Assert.Equal(2, Count(Played(), Beep));
    }

    [Fact]
    public void SoundPlaysFileOrReportsItMissing()
    {
        var tone = new WaveGenerator();
        tone.AddTone(440, 0.1);
        var wav = tone.ToWav();
        File.WriteAllBytes(Path.Combine(Dir, "tone.wav"), wav);

        Run("1s", "--sound", "0s:\"tone.wav\"");
        // The tone's samples, without their 44-byte header, must appear somewhere in what was
        // played.
        Assert.True(Played().AsSpan().IndexOf(wav.AsSpan(44)) >= 0);

        var (output, error, _) = Run("1s", "--sound", "0s:missing.wav");
        // A missing file is reported with its path resolved against the working directory, and the
        // timer still runs to the end.
        Assert.Contains($"Sound file not found: {Path.Combine(Dir, "missing.wav")}", error);
        Assert.Contains("[HookTimer] Time's up!", output);
    }
}
