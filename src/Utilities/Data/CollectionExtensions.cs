namespace Dalrotix.Common.Utilities.Data;

public static class CollectionExtensions
{
    /// <summary>False for a null or empty collection.</summary>
    public static bool HasItems<T>(this IReadOnlyCollection<T>? items) => items is { Count: > 0 };
}
