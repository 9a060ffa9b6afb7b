/*
 * Holds named character constants; Equals needs new because it hides the inherited object.Equals.
 */
namespace Dalrotix.Common.Statics.MemoryReducers;

public static class Char
{
	public const char Hash = '#';
	public const char Percent = '%';
	public const char Space = ' ';
	public const char Semicolon = ';';
	public new const char Equals = '=';
	public const char Period = '.';
	public const char ForwardSlash = '/';
}
