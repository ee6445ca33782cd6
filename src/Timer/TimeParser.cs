/*
 * Converts duration text such as 1h30m10s, or a bare number of seconds, into a TimeSpan, and
 * formats a TimeSpan as a mm:ss countdown.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace HookTimer.Timer;

/// <summary>
/// 時間表記文字列をパースするユーティリティ
/// </summary>
public static class TimeParser
{
    /// <summary>
    /// Matches each number-unit pair anywhere in the text, so spaces between pairs are allowed and
    /// other text is ignored; for example, 1h30m10s sums to 3600 + 1800 + 10 = 5410 seconds.
    /// </summary>
    private static readonly Regex TimePattern = new(
        @"(\d+(?:\.\d+)?)\s*([hms])",
        RegexOptions.IgnoreCase
    );

    /// <summary>
    /// 時間表記をパース（例: "10s", "5m", "1h30m10s", "1h 30m 10s"）
    /// </summary>
    public static TimeSpan Parse(string expression)
    {
        if (string.IsNullOrWhiteSpace(expression))
            throw new ArgumentException("Time expression cannot be empty", nameof(expression));

        double totalSeconds = 0;
        var matches = TimePattern.Matches(expression);

        // When there are no unit pairs, the whole text must parse as a number in invariant
        // culture, so 90 means 90 seconds.
        if (matches.Count == 0)
        {
            // 数値のみの場合は秒として扱う
            if (double.TryParse(expression, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double seconds))
            {
                return TimeSpan.FromSeconds(seconds);
            }
            throw new ArgumentException($"Invalid time expression: {expression}", nameof(expression));
        }

        foreach (Match m in matches)
        {
            double value = double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
            string unit = m.Groups[2].Value.ToLowerInvariant();

            totalSeconds += unit switch
            {
                "h" => value * 3600,
                "m" => value * 60,
                "s" => value,
                _ => throw new ArgumentException($"Unknown time unit: {unit}")
            };
        }

        // A leading minus applies to the whole expression, so "-1m30s" is -90 seconds.
        return TimeSpan.FromSeconds(expression.TrimStart().StartsWith('-') ? -totalSeconds : totalSeconds);
    }

    /// <summary>
    /// TimeSpanをmm:ss形式にフォーマット（小数点以下は切り上げ）
    /// </summary>
    public static string Format(TimeSpan time)
    {
        // Rounds up so a partial second still shows, for example 0.2 s left displays 00:01;
        // minutes are not wrapped into hours, so one hour shows 60:00.
        int totalSeconds = (int)Math.Ceiling(Math.Max(0, time.TotalSeconds));
        int minutes = totalSeconds / 60;
        int seconds = totalSeconds % 60;
        return $"{minutes:D2}:{seconds:D2}";
    }
}
