/*
 * Extension that returns midnight of the latest date, on or before the given one, that falls on
 * the chosen week-start day.
 */
using System;

public static class DateTimeExtensions
{
    public static DateTime StartOfWeek(this DateTime dt, DayOfWeek startOfWeek)
    {
        // Adding 7 keeps the difference non-negative before the modulo; e.g. Wednesday (3) with a
        // Monday (1) start gives (7+2)%7 = 2 days back.
        int diff = (7 + (dt.DayOfWeek - startOfWeek)) % 7;
        return dt.AddDays(-1 * diff).Date;
    }
}
