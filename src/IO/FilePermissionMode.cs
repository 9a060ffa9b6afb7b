namespace Dalrotix.Common.IO;

public enum FilePermissionMode : uint
{
	/// <summary>rwxrwxrwx, octal 0777.</summary>
	Default0777 = 511
}
