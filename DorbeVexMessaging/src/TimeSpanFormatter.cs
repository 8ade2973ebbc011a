/*
 * Formats a TimeSpan as space-separated non-zero parts from days down to milliseconds with Chinese
 * unit suffixes. For example, 1 day 2 hours 5 seconds gives "1天 2时 5秒", and TimeSpan.Zero gives an
 * empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public static class TimeSpanFormatter
{
    public static string ToReadableString(this TimeSpan d)
    {
        var parts = new List<string>();
        // Negative spans give negative parts, e.g. -90 minutes yields "-1时 -30分".
        if (d.Days != 0)
        {
            parts.Add(string.Format("{0}天", d.Days));
        }
        if (d.Hours != 0)
        {
            parts.Add(string.Format("{0}时", d.Hours));
        }
        if (d.Minutes != 0)
        {
            parts.Add(string.Format("{0}分", d.Minutes));
        }
        if (d.Seconds != 0)
        {
            parts.Add(string.Format("{0}秒", d.Seconds));
        }
        if (d.Milliseconds != 0)
        {
            parts.Add(string.Format("{0}毫秒", d.Milliseconds));
        }
        return string.Join(" ", parts.ToArray());
    }
}
