/*
 * Tests TimeParser and WaveGenerator directly, without starting the program: turning duration text
 * into a TimeSpan, the mm:ss display form, and the 44-byte WAV header written before the samples.
 */
using System;
using System.Text;
using HookTimer.Audio;
using HookTimer.Timer;
using Xunit;

namespace HookTimer.Tests;

public class RuleTests
{
    /// <summary>
    /// 1h30m10s is 3600 + 1800 + 10 = 5410 seconds, a bare number counts as seconds, and a fraction
    /// is allowed, as in 1.5m = 90.
    /// </summary>
    [Theory]
    [InlineData("1h30m10s", 5410)]
    [InlineData("90", 90)]
    [InlineData("1.5m", 90)]
    public void ParseAddsUnitsUp(string expression, double seconds)
    {
        Assert.Equal(TimeSpan.FromSeconds(seconds), TimeParser.Parse(expression));
    }

    [Theory]
    [InlineData("")]
    [InlineData("abc")]
    public void ParseRejectsTextWithoutNumber(string expression)
    {
        Assert.Throws<ArgumentException>(() => TimeParser.Parse(expression));
    }

    /// <summary>
    /// Format rounds up to whole seconds (59.2 shows as 01:00), keeps an hour in the minutes
    /// (60:00) and clamps negatives to 00:00.
    /// </summary>
    [Theory]
    [InlineData(59.2, "01:00")]
    [InlineData(3600, "60:00")]
    [InlineData(-5, "00:00")]
    public void FormatRoundsUpWithoutHours(double seconds, string shown)
    {
        Assert.Equal(shown, TimeParser.Format(TimeSpan.FromSeconds(seconds)));
    }

    [Fact]
    public void ToWavWritesCanonicalHeader()
    {
        // The warmup's 17640 data bytes at 88200 bytes per second make 0.2 seconds of silence.
        foreach (var (wav, dataBytes) in new[] { (WaveGenerator.GenerateBeep3(), 107604), (WaveGenerator.GenerateWarmupSilence(), 17640) })
        {
            Assert.Equal(44 + dataBytes, wav.Length);
            Assert.Equal("RIFF", Encoding.ASCII.GetString(wav, 0, 4));
            // The RIFF size counts everything after its own 8-byte chunk header, hence Length - 8.
            Assert.Equal(wav.Length - 8, BitConverter.ToInt32(wav, 4));
            Assert.Equal("WAVEfmt ", Encoding.ASCII.GetString(wav, 8, 8));
            Assert.Equal(16, BitConverter.ToInt32(wav, 16));
            Assert.Equal(1, BitConverter.ToInt16(wav, 20));
            Assert.Equal(1, BitConverter.ToInt16(wav, 22));
            Assert.Equal(44100, BitConverter.ToInt32(wav, 24));
            // Byte rate 88200 = 44100 samples per second × 1 channel × 2 bytes, and the same mono
            // 16-bit format gives a block align of 2.
            Assert.Equal(88200, BitConverter.ToInt32(wav, 28));
            Assert.Equal(2, BitConverter.ToInt16(wav, 32));
            Assert.Equal(16, BitConverter.ToInt16(wav, 34));
            Assert.Equal("data", Encoding.ASCII.GetString(wav, 36, 4));
            Assert.Equal(dataBytes, BitConverter.ToInt32(wav, 40));
        }
    }
}
