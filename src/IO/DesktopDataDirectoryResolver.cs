using System;
using System.IO;
using Serilog;

namespace Dalrotix.Common.IO;

public static class DesktopDataDirectoryResolver
{
	const string DalrotixFolderName = "Dalrotix";
	const string DalrotixDataFolderName = "DalrotixData";
	const string DalrotixDatabaseFileName = "Dalrotix.sb";

	/// <summary>
	/// When set, points all of Desktop's data at this directory instead of the per-platform
	/// default - so tests can run against a disposable copy of Dalrotix.sb without touching the
	/// real database. The value must be a fully qualified path.
	/// </summary>
	public const string DataDirectoryOverrideVariableName = "DALROTIX_DESKTOP_DATA_DIRECTORY";

	public static string ResolveDataDirectory(ILogger logger)
	{
		ArgumentNullException.ThrowIfNull(logger);

		var overridePath = Environment.GetEnvironmentVariable(DataDirectoryOverrideVariableName);
		if (!string.IsNullOrWhiteSpace(overridePath))
		{
			if (!Path.IsPathFullyQualified(overridePath))
			{
				throw new InvalidOperationException(
					DataDirectoryOverrideVariableName + " is set to \"" + overridePath + "\", which is not a fully qualified path. The test data directory needs a drive and a root (C:\\...), a UNC path (\\\\server\\share\\...) or, on macOS and Linux, a path that starts with /. Dalrotix stops rather than use the real data directory.");
			}

			Directory.CreateDirectory(overridePath);
			logger.Warning(
				"Using test data directory {DataDirectory} from {VariableName}",
				overridePath,
				DataDirectoryOverrideVariableName);
			return overridePath;
		}

		string dataDirectory;

		/*
			Windows Data Directory Migration:
			---------------------------------
			Old: C:\Users\[Username]\AppData\Local\Dalrotix
			New: C:\ProgramData\DalrotixData

			Mac Data Directory Migration:
			-----------------------------
			Old: ~/.local/share/Dalrotix
			New: ~/.local/share/DalrotixData

			Linux Data Directory:
			---------------------
			Same as New: ~/.local/share/Dalrotix

			If the directory already exists and the Dalrotix.sb file exists, the folder
			is used.
		*/

		if (OperatingSystem.IsWindows())
		{
			dataDirectory = Path.Combine(
				Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
				DalrotixFolderName);

			if (Directory.Exists(dataDirectory))
			{
				if (ContainsDalrotixDatabase(dataDirectory))
				{
					logger.Information("Found existing Dalrotix database in old Windows data directory {DataDirectory}", dataDirectory);
					return dataDirectory;
				}

				logger.Warning("Dalrotix database missing from old Windows data directory {DataDirectory}", dataDirectory);
			}

			dataDirectory = Path.Combine(
				Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
				DalrotixDataFolderName);

			Directory.CreateDirectory(dataDirectory);
			logger.Information("Using new Windows data directory {DataDirectory}", dataDirectory);
			return dataDirectory;
		}

		if (OperatingSystem.IsLinux())
		{
			dataDirectory = Path.Combine(
				Environment.GetFolderPath(
					Environment.SpecialFolder.LocalApplicationData,
					Environment.SpecialFolderOption.DoNotVerify),
				DalrotixFolderName);

			Directory.CreateDirectory(dataDirectory);
			return dataDirectory;
		}

		dataDirectory = Path.Combine(
			Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
			".local",
			"share",
			DalrotixFolderName);

		if (Directory.Exists(dataDirectory))
		{
			if (ContainsDalrotixDatabase(dataDirectory))
			{
				logger.Information("Found existing Dalrotix database in old Mac data directory {DataDirectory}", dataDirectory);
				return dataDirectory;
			}

			logger.Warning("Dalrotix database missing from old Mac data directory {DataDirectory}", dataDirectory);
		}

		dataDirectory = Path.Combine(
			Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
			DalrotixDataFolderName);

		Directory.CreateDirectory(dataDirectory);
		logger.Information("Using new Mac data directory {DataDirectory}", dataDirectory);
		return dataDirectory;
	}

	static bool ContainsDalrotixDatabase(string directory)
		=> File.Exists(Path.Combine(directory, DalrotixDatabaseFileName));
}
