using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;

namespace Dalrotix.Common.IO;

public static class FilePermissions
{
	[DllImport("libc", SetLastError = true)]
	static extern int chmod(string pathname, uint mode);

	/// <summary>Set permissions on a single path. No-op if it does not exist.</summary>
	public static void Set(string path, FilePermissionMode mode) =>
		Set(path, (uint)mode);

	/// <summary>Set permissions on a single path. No-op if it does not exist.</summary>
	public static void Set(string path, uint mode)
	{
		try
		{
			if (!RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
			{
				return;
			}

			if (chmod(path, mode) != 0)
			{
				throw new Win32Exception(Marshal.GetLastWin32Error(), $"chmod({path}, {mode:o}) failed");
			}
		}
		catch
		{
			// Best effort only; don't let a permission issue escalate into a crawl failure.
		}
	}

	/// <summary>
	/// Apply permissions to all files and folders under a root path (or the file itself if given a file).
	/// </summary>
	/// <param name="rootPath">Directory or file to traverse</param>
	/// <param name="fileMode">Permissions to apply to files</param>
	/// <param name="dirMode">Permissions to apply to directories</param>
	public static void SetRecursive(string rootPath, FilePermissionMode fileMode, FilePermissionMode dirMode)
	{
		try
		{
			if (File.Exists(rootPath))
			{
				Set(rootPath, fileMode);
				return;
			}

			if (Directory.Exists(rootPath))
			{
				// Apply to the directory itself first
				Set(rootPath, dirMode);

				foreach (var path in Directory.EnumerateFileSystemEntries(rootPath, "*", SearchOption.AllDirectories))
				{
					var isDir = Directory.Exists(path);
					var mode = isDir ? dirMode : fileMode;
					Set(path, mode);
				}

				return;
			}

			throw new FileNotFoundException("Path does not exist", rootPath);
		}
		catch
		{
			// Best effort; avoid crashing callers if permissions cannot be applied
		}
	}
}
