/*
 * Builds mono 16-bit PCM audio in memory and wraps it in a WAV container. AddTone and AddSilence
 * append samples to one shared list in call order. ToWav serialises everything appended so far,
 * and Clear empties the list. The static helpers build the timer's two fixed clips.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace HookTimer.Audio;

/// <summary>
/// WAV形式のサウンドを生成するユーティリティ
/// </summary>
public class WaveGenerator
{
    private readonly int _sampleRate;
    private readonly List<short> _data;

    public WaveGenerator(int sampleRate = 44100)
    {
        _sampleRate = sampleRate;
        _data = [];
    }

    /// <summary>
    /// サイン波トーンを追加
    /// </summary>
    public void AddTone(double frequency, double duration, double volume = 0.5)
    {
        int sampleCount = (int)(_sampleRate * duration);
        int fadeSamples = (int)(_sampleRate * 0.05); // 50ms fade

        for (int i = 0; i < sampleCount; i++)
        {
            // サイン波生成（倍音追加で金属的な音に）
            double sample = Math.Sin(2 * Math.PI * frequency * i / _sampleRate);
            // The second harmonic at 30% strength lets the raw peak reach about 1.3; at volume 0.6
            // that is about 1.3 × 0.6 × 32767 ≈ 25558, within short range.
            sample += 0.3 * Math.Sin(2 * Math.PI * frequency * 2 * i / _sampleRate);

            // フェードアウト
            if (i > sampleCount - fadeSamples)
            {
                // The last fadeSamples samples ramp down linearly: a 0.07 s tone at 44100 Hz has
                // 3087 samples and a 2205-sample fade, so scaling starts after i = 882.
                sample *= (double)(sampleCount - i) / fadeSamples;
            }

            short value = (short)(sample * 32767 * volume);
            _data.Add(value);
        }
    }

    /// <summary>
    /// 無音を追加
    /// </summary>
    public void AddSilence(double duration)
    {
        int sampleCount = (int)(_sampleRate * duration);
        for (int i = 0; i < sampleCount; i++)
        {
            _data.Add(0);
        }
    }

    /// <summary>
    /// WAVバイト配列を生成
    /// </summary>
    public byte[] ToWav()
    {
        using var ms = new MemoryStream();
        using var writer = new BinaryWriter(ms);

        byte[] dataBytes = new byte[_data.Count * 2];
        Buffer.BlockCopy(_data.ToArray(), 0, dataBytes, 0, dataBytes.Length);

        writer.Write(Encoding.ASCII.GetBytes("RIFF"));
        writer.Write(36 + dataBytes.Length);
        writer.Write(Encoding.ASCII.GetBytes("WAVE"));
        writer.Write(Encoding.ASCII.GetBytes("fmt "));
        writer.Write(16);
        writer.Write((short)1); // PCM
        writer.Write((short)1); // Mono
        writer.Write(_sampleRate);
        // Byte rate and block align follow from mono 16-bit samples at 2 bytes each, giving 88200
        // bytes per second at 44100 Hz.
        writer.Write(_sampleRate * 2);
        writer.Write((short)2);
        writer.Write((short)16);
        writer.Write(Encoding.ASCII.GetBytes("data"));
        writer.Write(dataBytes.Length);
        writer.Write(dataBytes);

        return ms.ToArray();
    }

    /// <summary>
    /// データをクリア
    /// </summary>
    public void Clear() => _data.Clear();

    /// <summary>
    /// ビープ3回を生成
    /// </summary>
    public static byte[] GenerateBeep3()
    {
        var gen = new WaveGenerator(44100);

        // Each beep is 3087 tone samples plus 2205 silent ones, and two groups of three with a
        // 22050-sample gap give 53802 samples, about 1.22 s.
        for (int i = 0; i < 3; i++)
        {
            gen.AddTone(2000, 0.07, 0.6);
            gen.AddSilence(0.05);
        }

        gen.AddSilence(0.5);

        for (int i = 0; i < 3; i++)
        {
            gen.AddTone(2000, 0.07, 0.6);
            gen.AddSilence(0.05);
        }

        return gen.ToWav();
    }

    /// <summary>
    /// ウォームアップ用の無音WAVを生成
    /// </summary>
    public static byte[] GenerateWarmupSilence()
    {
        var gen = new WaveGenerator(44100);
        gen.AddSilence(0.2);
        return gen.ToWav();
    }
}
