/*
 * Tests the IO helpers against a temp root for each instance. Dispose deletes that root and clears
 * the two environment variables the data-directory tests set, and since xUnit builds a new
 * instance for each test, each test starts clean. The tests cover byte-order-mark detection,
 * choosing and creating the desktop data directory, recreating, probing and deleting directories,
 * setting Unix file modes, and reading embedded resources. The mode assertions use
 * File.GetUnixFileMode, so they need a Unix file system.
 */
using Dalrotix.Common.IO;
using Serilog;

namespace Dalrotix.Common.Tests;

public sealed class IOTests : IDisposable
{
    /// <summary>
    /// The GUID in the name keeps separate runs from sharing one folder.
    /// </summary>
    private readonly string _root = Path.Combine(Path.GetTempPath(), "dalrotix-io-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        Environment.SetEnvironmentVariable(DesktopDataDirectoryResolver.DataDirectoryOverrideVariableName, null);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
        if (Directory.Exists(_root))
        {
            Directory.Delete(_root, true);
        }
    }

    /// <summary>
    /// Each row gives the input bytes and the expected cursor, which is the length of the leading
    /// mark. A four-byte mark wins over a two-byte mark with the same start, and text with no mark,
    /// or too short to hold a whole one, gives 0.
    /// </summary>
    [Theory]
    [InlineData(new byte[] { 0xEF, 0xBB, 0xBF, 0x41 }, 3)]
    [InlineData(new byte[] { 0xFE, 0xFF, 0x00, 0x41 }, 2)]
    [InlineData(new byte[] { 0xFF, 0xFE, 0x41, 0x00 }, 2)]
    [InlineData(new byte[] { 0x00, 0x00, 0xFE, 0xFF }, 4)]
    [InlineData(new byte[] { 0xFF, 0xFE, 0x00, 0x00 }, 4)]
    [InlineData(new byte[] { 0x41, 0x42, 0x43 }, 0)]
    [InlineData(new byte[] { 0xEF, 0xBB }, 0)]
    public void BomReader_gives_the_length_of_the_byte_order_mark(byte[] bytes, int cursor)
    {
        Assert.Equal(cursor, BomReader.GetCursor(new MemoryStream(bytes)));
    }

    [Fact]
    public void ResolveDataDirectory_uses_a_fully_qualified_override_and_creates_it()
    {
        var overridePath = Path.Combine(_root, "data");
        // A fully qualified override is returned unchanged and created on disk.
        Environment.SetEnvironmentVariable(DesktopDataDirectoryResolver.DataDirectoryOverrideVariableName, overridePath);

        Assert.Equal(overridePath, DesktopDataDirectoryResolver.ResolveDataDirectory(new LoggerConfiguration().CreateLogger()));
        Assert.True(Directory.Exists(overridePath));
    }

    [Fact]
    public void ResolveDataDirectory_refuses_a_relative_override()
    {
        Environment.SetEnvironmentVariable(DesktopDataDirectoryResolver.DataDirectoryOverrideVariableName, "relative/data");

        // A relative override throws, names the bad value in the message and creates nothing; a
        // null logger throws ArgumentNullException.
        var error = Assert.Throws<InvalidOperationException>(() => DesktopDataDirectoryResolver.ResolveDataDirectory(new LoggerConfiguration().CreateLogger()));
        Assert.Contains("relative/data", error.Message);
        Assert.False(Directory.Exists("relative"));
        Assert.Throws<ArgumentNullException>(() => DesktopDataDirectoryResolver.ResolveDataDirectory(null!));
    }

    [Fact]
    public void ResolveDataDirectory_defaults_to_the_local_share_folder_on_linux()
    {
        Environment.SetEnvironmentVariable(DesktopDataDirectoryResolver.DataDirectoryOverrideVariableName, null);
        // With no override set, XDG_DATA_HOME sets the base folder, and the resolver adds its own
        // folder name under it.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(_root, "share"));

        var directory = DesktopDataDirectoryResolver.ResolveDataDirectory(new LoggerConfiguration().CreateLogger());

        Assert.Equal(Path.Combine(_root, "share", "Dalrotix"), directory);
        Assert.True(Directory.Exists(directory));
    }

    [Fact]
    public void DirectoryManager_recreates_deletes_and_probes_directories()
    {
        var directory = Path.Combine(_root, "crawl");
        Directory.CreateDirectory(Path.Combine(directory, "sub"));
        File.WriteAllText(Path.Combine(directory, "sub", "old.txt"), "old");

        // The folder is emptied, nested content included, and the recreated folder gets mode 0777,
        // which is 511 in decimal.
        DirectoryManager.DeleteAndCreateDirectory(directory);

        Assert.Empty(Directory.EnumerateFileSystemEntries(directory));
        Assert.Equal((UnixFileMode)511, File.GetUnixFileMode(directory));

        // Probing an existing folder leaves nothing in it. A path that does not exist yet counts
        // as writable, but a path where a file sits in place of a parent folder does not, and
        // neither does a blank path.
        Assert.True(DirectoryManager.IsWritable(directory));
        Assert.Empty(Directory.EnumerateFileSystemEntries(directory));
        Assert.True(DirectoryManager.IsWritable(Path.Combine(directory, "new")));
        File.WriteAllText(Path.Combine(directory, "file"), "");
        Assert.False(DirectoryManager.IsWritable(Path.Combine(directory, "file", "below")));
        Assert.False(DirectoryManager.IsWritable(" "));

        DirectoryManager.DeleteDirectory(directory);
        Assert.False(Directory.Exists(directory));
        // Deleting a missing directory does nothing, while creating from an empty path throws.
        DirectoryManager.DeleteDirectory(directory);
        Assert.Throws<ArgumentException>(() => DirectoryManager.CreateDirectory(""));
    }

    [Fact]
    public void FilePermissions_set_a_path_or_a_whole_tree_to_0777()
    {
        var file = Path.Combine(_root, "a", "b.txt");
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        File.WriteAllText(file, "");
        // The file and its folder both start with narrower modes, so SetRecursive must change the
        // folder and the file below it; here both mode arguments are 0777.
        File.SetUnixFileMode(file, UnixFileMode.UserRead);
        File.SetUnixFileMode(Path.Combine(_root, "a"), UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);

        FilePermissions.SetRecursive(_root, FilePermissionMode.Default0777, FilePermissionMode.Default0777);

        Assert.Equal((UnixFileMode)511, File.GetUnixFileMode(file));
        Assert.Equal((UnixFileMode)511, File.GetUnixFileMode(Path.Combine(_root, "a")));

        File.SetUnixFileMode(file, UnixFileMode.UserRead);
        FilePermissions.Set(file, FilePermissionMode.Default0777);
        Assert.Equal((UnixFileMode)511, File.GetUnixFileMode(file));

        // A missing path is skipped without an error by both Set and SetRecursive.
        FilePermissions.Set(Path.Combine(_root, "missing"), FilePermissionMode.Default0777);
        FilePermissions.SetRecursive(Path.Combine(_root, "missing"), FilePermissionMode.Default0777, FilePermissionMode.Default0777);
    }

    [Fact]
    public void ManifestResourceHelper_reads_an_embedded_resource_and_refuses_a_missing_name()
    {
        var assembly = typeof(BomReader).Assembly;

        // The resource text has one entry per line, so an entry can be matched with newlines on
        // both sides; an unknown name throws ArgumentException instead of returning null.
        Assert.Contains("\nco.uk\n", assembly.GetManifestResourceString("Dalrotix.Common.Uris.Resources.tlds.txt"));
        Assert.Throws<ArgumentException>(() => assembly.GetManifestResourceString("Dalrotix.Common.Missing.txt"));
    }
}
