/*
 * Entry point for the command-line timer: it turns the arguments into a TimerOptions value and
 * hands it to TimerService.Run, which blocks while the timer runs. Parsing walks the arguments
 * once, and each option that takes a value consumes the next argument. Negative event times are
 * then rewritten as offsets from the end of the duration. Any exception from parsing or running is
 * printed and ends the process with exit code 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HookTimer.Timer;

namespace HookTimer;

class Program
{
    static void Main(string[] args)
    {
        // UTF-8出力を設定（日本語対応）
        Console.OutputEncoding = System.Text.Encoding.UTF8;

        // 引数なしまたは--helpの場合はヘルプを表示
        if (args.Length == 0 || args.Contains("--help") || args.Contains("-h"))
        {
            // Help is checked before parsing, so -h anywhere in the arguments wins over other
            // options and over any parse error.
            PrintUsage();
            return;
        }

        try
        {
            // コマンドライン引数をパース
            var options = ParseArguments(args);

            var timerService = new TimerService(
                options.Duration,
                options.Events,
                options.Repeat,
                options.CompletionSound,
                options.Debug
            );

            timerService.Run();
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine($"Error: {ex.Message}");
            Environment.Exit(1);
        }
    }

    static void PrintUsage()
    {
        Console.WriteLine("""
            HookTimer - CUI Timer (C# Edition)
            Usage: hooktimer <duration> [options]

            Duration format:
              10s          10 seconds
              5m           5 minutes
              1h           1 hour
              1h30m        1 hour 30 minutes
              1h30m10s     1 hour 30 minutes 10 seconds

            Options:
              --at TIME:CMD      Execute command at specified time (repeatable)
              --alert TIME       Play alert beep at specified time (repeatable)
              --sound TIME:PATH  Play WAV file at specified time (repeatable)
              --repeat           Repeat timer after completion
              --debug            Show verbose debug output
              --help, -h         Show this help message

            Examples:
              hooktimer 10s
              hooktimer 5m --at 3m:"notepad.exe"
              hooktimer 10m --alert 3m --alert 6m
              hooktimer 1h --sound 50m:"alarm.wav" --sound 55m:"final.wav"

            Copyright (C) 2025 dravovo
            """);
    }

    static TimerOptions ParseArguments(string[] args)
    {
        var options = new TimerOptions();
        TimeSpan? duration = null;

        for (int i = 0; i < args.Length; i++)
        {
            string arg = args[i];

            if (arg == "--at")
            {
                // The bounds check turns a missing value into an ArgumentException instead of an
                // index error. ++i then consumes the value, so the loop does not read it again as
                // the duration.
                if (i + 1 >= args.Length)
                    throw new ArgumentException("--at requires an argument");
                var (time, cmd) = ParseTimeValue(args[++i]);
                options.Events.Add(ScheduledEvent.CreateCommand(time, cmd));
            }
            else if (arg == "--alert")
            {
                if (i + 1 >= args.Length)
                    throw new ArgumentException("--alert requires an argument");
                var time = TimeParser.Parse(args[++i]);
                options.Events.Add(ScheduledEvent.CreateAlert(time));
            }
            else if (arg == "--sound")
            {
                if (i + 1 >= args.Length)
                    throw new ArgumentException("--sound requires an argument");
                var (time, path) = ParseTimeValue(args[++i]);
                options.Events.Add(ScheduledEvent.CreateSound(time, path));
            }
            else if (arg == "--repeat")
            {
                options.Repeat = true;
            }
            else if (arg == "--debug")
            {
                options.Debug = true;
            }
            else if (arg.StartsWith("--"))
            {
                throw new ArgumentException($"Unknown option: {arg}");
            }
            else if (duration == null)
            {
                // Only the first non-option argument becomes the duration; a second one falls
                // through to the Unexpected argument error.
                duration = TimeParser.Parse(arg);
            }
            else
            {
                throw new ArgumentException($"Unexpected argument: {arg}");
            }
        }

        if (duration == null)
            throw new ArgumentException("Duration is required");

        options.Duration = duration.Value;

        // 負の時刻（末尾からのオフセット）を絶対時刻に変換
        foreach (var evt in options.Events)
        {
            // Example: with duration 10m, --alert -1m becomes 540 s, while -15m gives -300 s and
            // is clamped to 0, firing at once.
            if (evt.TriggerTime < TimeSpan.Zero)
            {
                evt.TriggerTime = TimeSpan.FromSeconds(
                    Math.Max(0, options.Duration.TotalSeconds + evt.TriggerTime.TotalSeconds)
                );
            }
        }

        return options;
    }

    static (TimeSpan time, string value) ParseTimeValue(string input)
    {
        // The lazy first group splits at the first colon, so 50m:C:\a.wav gives time 50m and value
        // C:\a.wav; input with nothing after the colon fails the match.
        var match = System.Text.RegularExpressions.Regex.Match(input, @"^(.+?):(.+)$");
        if (!match.Success)
            throw new ArgumentException($"Invalid format: {input}. Expected TIME:VALUE");

        var timeStr = match.Groups[1].Value;
        var value = match.Groups[2].Value.Trim();

        // クォートを除去
        if ((value.StartsWith('"') && value.EndsWith('"')) ||
            (value.StartsWith('\'') && value.EndsWith('\'')))
        {
            // Removes one pair of matching outer quotes, so "alarm.wav" becomes alarm.wav;
            // mismatched or inner quotes are kept.
            value = value[1..^1];
        }

        var time = TimeParser.Parse(timeStr);
        return (time, value);
    }
}

/// <summary>
/// コマンドラインオプション
/// </summary>
class TimerOptions
{
    public TimeSpan Duration { get; set; }
    /// <summary>
    /// Get-only list filled in place by ParseArguments; TimerService receives this same list
    /// object.
    /// </summary>
    public List<ScheduledEvent> Events { get; } = [];
    public bool Repeat { get; set; }
    public string? CompletionSound { get; set; }
    public bool Debug { get; set; }
}
