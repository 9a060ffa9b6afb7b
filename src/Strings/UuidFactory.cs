/*
 * Both methods return a new version 7 GUID as 32 hex digits without hyphens; one uppercases them.
 */
namespace Dalrotix.Common.Strings;

public static class UuidFactory
{
    public static string NewToUpper()
    {
        return Guid.CreateVersion7().ToString("N").ToUpper();
    }

    public static string NewNoHyphens()
    {
        return Guid.CreateVersion7().ToString().Replace("-", "");
    }
}
