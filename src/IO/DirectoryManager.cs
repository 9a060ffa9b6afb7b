using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Serilog;

namespace Dalrotix.Common.IO;

public static class DirectoryManager
{
	public static void DeleteAndCreateDirectory(string directoryPath, ILogger _logger = null)
	{
		if (string.IsNullOrEmpty(directoryPath))
		{
			throw new ArgumentException("Directory path cannot be null or empty.", nameof(directoryPath));
		}
		
		DeleteDirectory(directoryPath, _logger);
		CreateDirectory(directoryPath, _logger);
	}
	
	public static void DeleteDirectory(string directoryPath, ILogger _logger = null)
	{
		if (string.IsNullOrEmpty(directoryPath))
		{
			throw new ArgumentException("Directory path cannot be null or empty.", nameof(directoryPath));
		}

		if (!Directory.Exists(directoryPath))
		{
			return;
		}

		try
		{
			// Make sure the directory itself is writable.
			FilePermissions.Set(directoryPath, FilePermissionMode.Default0777);
		}
		catch (DirectoryNotFoundException)
		{
			return;
		}

		// Remote filesystems (notably macOS NFS) hold an unlinked file's blocks until every handle
		// to it is closed, during which open("x") fails EBUSY and rmdir() fails ENOTEMPTY - the NFS
		// "silly-renamed" .nfsXXXX entry makes the directory look non-empty for the couple of
		// seconds right after its contents were deleted. Retrying here waits out that window as a
		// normal recoverable operation; the tester instead sees it as an intermittent crash that
		// is hard to reproduce, because resubmitting a crawl succeeds.
		var retryDelays = new[]
		{
			TimeSpan.FromSeconds(1),
			TimeSpan.FromSeconds(5),
			TimeSpan.FromSeconds(30)
		};
		var maxAttempts = retryDelays.Length + 1;

		for (int attempt = 1; attempt <= maxAttempts; attempt++)
		{
			try
			{
				Directory.Delete(directoryPath, true);
				break;
			}
			catch (DirectoryNotFoundException)
			{
				// Another thread may have raced us to the delete, which is fine.
				break;
			}
			catch (IOException ex) when (IsTransientNfsBusy(ex) && attempt < maxAttempts)
			{
				var delay = retryDelays[attempt - 1];
				_logger?.Information(
					"NFS silly-rename pending on {Path}; attempt {Attempt}/{MaxAttempts}, retrying in {DelaySeconds}s",
					directoryPath, attempt, maxAttempts, delay.TotalSeconds);

				Thread.Sleep(delay);
			}
		}
	}

	// EBUSY surfaces as "Device or resource busy"; ENOTEMPTY/.nfs names surface as
	// "Directory not empty" with the silly-renamed .nfsXXXX file still in the listing.
	static bool IsTransientNfsBusy(IOException ex)
	{
		var message = ex.Message ?? string.Empty;

		return message.Contains("Device or resource busy", StringComparison.Ordinal)
			|| message.Contains("Directory not empty", StringComparison.Ordinal)
			|| message.Contains(".nfs", StringComparison.Ordinal);
	}
	
	public static void CreateDirectory(string directoryPath, ILogger _logger = null)
	{
		if (string.IsNullOrEmpty(directoryPath))
		{
			throw new ArgumentException("Directory path cannot be null or empty.", nameof(directoryPath));
		}

		var sw = Stopwatch.StartNew();
		_logger?.Information("Creating directory: {Path}", directoryPath);
		
		if (!Directory.Exists(directoryPath))
		{
			Directory.CreateDirectory(directoryPath);
		}

		_logger?.Information("Setting file permissions: {Path}", directoryPath);
		FilePermissions.Set(directoryPath, FilePermissionMode.Default0777);

		sw.Stop();
		_logger?.Information("Created directory {Path} in {ElapsedMs}ms", directoryPath, sw.ElapsedMilliseconds);
	}
	
	/// <summary>
	/// Probes whether the path can be used to store Dalrotix data. Permissions alone are not
	/// enough: a path can be owned and writable by this user and still have no network route,
	/// which surfaces as Connection None at the first real write instead of at selection time.
	/// The probe writes and deletes one uniquely-named file, creating the directory if missing.
	/// </summary>
	public static bool IsWritable(string directoryPath)
	{
		if (string.IsNullOrWhiteSpace(directoryPath))
		{
			return false;
		}

		string probePath = null;

		try
		{
			Directory.CreateDirectory(directoryPath);
			probePath = Path.Combine(directoryPath, $".dalrotix-write-probe-{Guid.NewGuid():N}");
			File.WriteAllText(probePath, string.Empty);
		}
		catch (Exception)
		{
			try
			{
				if (probePath != null && File.Exists(probePath))
				{
					File.Delete(probePath);
				}
			}
			catch (Exception)
			{
				// Best effort only - the original failure is what the caller needs to know about.
			}

			return false;
		}

		try
		{
			File.Delete(probePath);
		}
		catch (Exception)
		{
			// The probe file is uniquely named, so a stranded one is harmless.
			return true;
		}

		return true;
	}
}
