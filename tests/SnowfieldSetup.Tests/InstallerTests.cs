/*
 * Runs Installer's static methods against a temp folder with a unique name, which Dispose deletes
 * afterwards. xUnit builds a new instance for each test, so every test starts with an empty
 * folder. The tests cover reading the bundled and installed versions, an install with recorded
 * progress, clearing old jre contents, refusing bad target paths before any progress is reported,
 * Launch with no client present, and version ordering.
 */
using Xunit;

namespace SnowfieldSetup.Tests;

/// <summary>Runs Installer as MainWindow calls it, against a new folder in the temp folder.</summary>
public sealed class InstallerTests : IDisposable
{
    /// <summary>The stand-in client's version (stubs/payload/version.json), bundled by the default build.</summary>
    private static readonly Installer.ReleaseInfo StandIn = new("0.1.0", 1);

    /// <summary>
    /// The "N" format gives 32 hex digits with no hyphens. The folder is only named here; a test
    /// creates it or lets Installer.Run create it.
    /// </summary>
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "snowfield-setup-test-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        // The Exists check is needed because the path-refusal test never creates the folder, and
        // Delete would throw on a missing directory.
        if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
    }

    /// <summary>Progress&lt;T&gt; would post to the thread pool, so reports are kept in order here.</summary>
    private sealed class Recorder : IProgress<InstallProgress>
    {
        public List<InstallProgress> Reports { get; } = new();
        /// <summary>
        /// Reports are added synchronously on the reporting thread, so the list keeps the exact
        /// order Installer sent them.
        /// </summary>
        public void Report(InstallProgress value) => Reports.Add(value);
    }

    /// <summary>
    /// Both flags are false and there is no cancellation; a throwaway Recorder is used when the
    /// test doesn't inspect progress.
    /// </summary>
    private InstallResult Run(Recorder? progress = null) =>
        Installer.Run(_dir, false, false, progress ?? new Recorder(), CancellationToken.None);

    [Fact]
    public void ShowsBundledVersionAndWhatTheFolderHolds()
    {
        Assert.Equal(StandIn, Installer.ReadBundledVersion());
        Directory.CreateDirectory(_dir);
        Assert.Null(Installer.ReadInstalledVersion(_dir));
        Assert.False(Installer.HasInstalledFiles(_dir));

        // Files without a readable version.json: "unknown version".
        File.WriteAllText(Path.Combine(_dir, "snowfield-client.bin"), "");
        // Malformed JSON makes the installed version null, while the client file alone still
        // counts as installed files.
        File.WriteAllText(Path.Combine(_dir, "version.json"), "{ not json");
        Assert.Null(Installer.ReadInstalledVersion(_dir));
        Assert.True(Installer.HasInstalledFiles(_dir));

        // Readable JSON with a blank versionName and no code is expected to give ("unknown", 0),
        // not null.
        File.WriteAllText(Path.Combine(_dir, "version.json"), "{\"versionName\": \" \"}");
        Assert.Equal(new Installer.ReleaseInfo("unknown", 0), Installer.ReadInstalledVersion(_dir));
    }

    [Fact]
    public void InstallUnpacksThePayloadWithProgress()
    {
        var progress = new Recorder();
        var result = Run(progress);

        Assert.True(result.ShortcutsCreated);
        Assert.True(File.Exists(Path.Combine(_dir, "snowfield.exe")));
        Assert.True(File.Exists(Path.Combine(_dir, "lib", "readme.txt")));
        Assert.Equal(Installer.ReadBundledVersion(), Installer.ReadInstalledVersion(_dir));
        Assert.True(Installer.HasInstalledFiles(_dir));

        // Distinct keeps first-seen order, so this checks both which phases occurred and their
        // sequence.
        var phases = progress.Reports.Select(p => p.Phase).Distinct();
        Assert.Equal(new[] { InstallPhase.Preparing, InstallPhase.Extracting, InstallPhase.Shortcuts }, phases);
        var extracting = progress.Reports.Where(p => p.Phase == InstallPhase.Extracting).Select(p => p.Percent).ToList();
        // Equal to its ascending sort means the extracting percentages never go down.
        Assert.Equal(extracting.Order(), extracting);
        Assert.Equal(100, extracting[^1]);
        Assert.Equal(InstallPhase.Shortcuts, progress.Reports[^1].Phase);
    }

    [Fact]
    public void InstallClearsNativeFoldersFirst()
    {
        var stale = Path.Combine(_dir, "jre", "stale.txt");
        Directory.CreateDirectory(Path.GetDirectoryName(stale)!);
        File.WriteAllText(stale, "left by an older version");

        Run();

        Assert.False(File.Exists(stale));
    }

    [Fact]
    public void InstallRefusesBlankPathAndDriveRoot()
    {
        var progress = new Recorder();
        // The third path is the root of the temp path's volume, for example "C:\" on Windows.
        foreach (var path in new[] { "", "  ", Path.GetPathRoot(Path.GetTempPath())! })
        {
            Assert.Throws<ArgumentException>(() =>
                Installer.Run(path, false, false, progress, CancellationToken.None));
        }
        // A single recorder is shared by all three calls, and it stays empty, so each refusal
        // happens before any progress is reported.
        Assert.Empty(progress.Reports);
    }

    [Fact]
    public void LaunchWithoutTheClientThrows()
    {
        Directory.CreateDirectory(_dir);
        Assert.Throws<FileNotFoundException>(() => Installer.Launch(_dir));
    }

    [Theory]
    [InlineData("2.0.0", 1, "1.0.0", 2, -1)]   // codes decide when both are known
    [InlineData("1.9.0", 0, "1.10.0", 5, -1)]  // else names, segment by segment as numbers
    [InlineData("1.2", 0, "1.2.0", 0, 0)]      // a missing segment counts as 0
    [InlineData("1.2-beta", 0, "1.0", 0, 0)]   // so does a non-numeric one
    public void CompareVersionsOrdersByCodeThenName(string leftName, long leftCode, string rightName, long rightCode, int expected)
    {
        var compare = Installer.CompareVersions(new(leftName, leftCode), new(rightName, rightCode));
        // Only the sign of the result is specified, so it is normalised before comparing.
        Assert.Equal(expected, Math.Sign(compare));
        // Swapping the arguments must flip the sign, which keeps the ordering antisymmetric.
        Assert.Equal(-expected, Math.Sign(Installer.CompareVersions(new(rightName, rightCode), new(leftName, leftCode))));
    }
}
