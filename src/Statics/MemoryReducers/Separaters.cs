/*
 * Gives a semicolon as a span over a literal, allocating nothing.
 */
namespace Dalrotix.Common.Statics.MemoryReducers;

public static class Separaters
{
	public static ReadOnlySpan<char> Semicolon => ";";
}
