/*
 * Assignable delegates supply local and UTC time, so callers can substitute a fixed clock.
 */
namespace Dalrotix.Common;

using System;

public static class SystemTime
{
    public static Func<DateTime> Now = () => DateTime.Now;
    public static Func<DateTime> UtcNow = () => DateTime.UtcNow;
}
