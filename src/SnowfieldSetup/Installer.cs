/*
 * Installs the app per user from a zip payload embedded as a manifest resource. Each use of the
 * payload copies it to a uniquely named temp file, reads or extracts it, and deletes it in a
 * finally block. Run checks the target folder, stops running app processes, deletes three native
 * subfolders, extracts every file entry with a containment check and byte-level progress, then
 * writes an uninstall registry entry and optional shortcuts. The version helpers read versionName
 * and versionCode from version.json, either inside the payload or in an install folder, and
 * compare them.
 */
using System.Diagnostics;
using System.IO.Compression;
using System.Reflection;
using System.Text.Json;
using Microsoft.Win32;

namespace SnowfieldSetup;

/// <summary>Install logic.</summary>
internal static class Installer
{
    private const string PayloadResource = "SnowfieldSetup.payload.zip";
    private const string AppExe = "snowfield.exe";

    /// <summary>
    /// A Code of 0 means the code is unknown, which makes CompareVersions fall back to comparing
    /// Name.
    /// </summary>
    internal sealed record ReleaseInfo(string Name, long Code);

    /// <summary>Displayed version of the installer itself (assembly version, e.g. "1.6.4").</summary>
    public static string InstallerVersion =>
        Assembly.GetExecutingAssembly().GetName().Version?.ToString(3) ?? "1.0.0";

    /// <summary>Default per-user install directory: %LOCALAPPDATA%\Programs\Snowfield.</summary>
    public static string DefaultInstallDir() =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Programs", "Snowfield");

    /// <summary>Version of the build embedded in this setup, read from its version.json.</summary>
    public static ReleaseInfo ReadBundledVersion()
    {
        var payload = WritePayloadToTemp();
        try
        {
            using var zip = ZipFile.OpenRead(payload);
            var entry = zip.GetEntry("version.json");
            // A payload without version.json reports "1.0.0" with code 0, so comparisons against
            // it use the name segments.
            if (entry == null) return new ReleaseInfo("1.0.0", 0);
            using var reader = new StreamReader(entry.Open());
            using var json = JsonDocument.Parse(reader.ReadToEnd());
            var name = json.RootElement.TryGetProperty("versionName", out var vn) ? vn.GetString() ?? "1.0.0" : "1.0.0";
            // A versionCode that is absent, non-integer or outside the long range gives 0.
            var code = json.RootElement.TryGetProperty("versionCode", out var vc) && vc.TryGetInt64(out var n) ? n : 0;
            return new ReleaseInfo(name, code);
        }
        finally
        {
            // A failed delete is ignored, so the temp copy can be left behind.
            try { File.Delete(payload); } catch { }
        }
    }

    /// <summary>Version recorded in <paramref name="installDir"/>\version.json, or null if none/unreadable.</summary>
    public static ReleaseInfo? ReadInstalledVersion(string installDir)
    {
        var path = Path.Combine(installDir, "version.json");
        // A missing file and a corrupt file both return null, so callers cannot tell them apart.
        if (!File.Exists(path)) return null;
        try
        {
            using var json = JsonDocument.Parse(File.ReadAllText(path));
            var name = json.RootElement.TryGetProperty("versionName", out var vn) ? vn.GetString() ?? "" : "";
            var code = json.RootElement.TryGetProperty("versionCode", out var vc) && vc.TryGetInt64(out var n) ? n : 0;
            // A blank name becomes "unknown". Its single non-numeric segment parses as 0 in
            // CompareVersions.
            return new ReleaseInfo(string.IsNullOrWhiteSpace(name) ? "unknown" : name, code);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>True if <paramref name="installDir"/> already holds an extracted Snowfield app.</summary>
    public static bool HasInstalledFiles(string installDir) =>
        File.Exists(Path.Combine(installDir, AppExe)) || File.Exists(Path.Combine(installDir, "snowfield-client.bin"));

    /// <summary>Compares two versions: versionCode when both are known, otherwise versionName segments.</summary>
    public static int CompareVersions(ReleaseInfo left, ReleaseInfo right)
    {
        // Codes decide only when both are positive. Otherwise the names are compared segment by
        // segment.
        if (left.Code > 0 && right.Code > 0)
            return left.Code.CompareTo(right.Code);
        var l = left.Name.Split('.');
        var r = right.Name.Split('.');
        // Missing or non-numeric segments count as 0, so "1.6" equals "1.6.0". For "1.6.4" against
        // "1.10", 1 equals 1, then 6 is less than 10, giving -1.
        for (var i = 0; i < Math.Max(l.Length, r.Length); i++)
        {
            var a = i < l.Length && int.TryParse(l[i], out var x) ? x : 0;
            var b = i < r.Length && int.TryParse(r[i], out var y) ? y : 0;
            if (a != b) return a.CompareTo(b);
        }
        return 0;
    }

    /// <summary>Extract the bundled payload into <paramref name="installDir"/> with progress reporting.</summary>
    public static InstallResult Run(
        string installDir,
        bool createDesktopShortcut,
        bool createStartMenuShortcut,
        IProgress<InstallProgress> progress,
        CancellationToken ct)
    {
        if (string.IsNullOrWhiteSpace(installDir))
            throw new ArgumentException("install path is empty", nameof(installDir));

        var dir = Path.GetFullPath(installDir);
        // The trailing separator keeps a sibling such as C:\SnowfieldOld from passing the
        // containment check meant for C:\Snowfield.
        var dirPrefix = dir.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        // A drive root is rejected because the steps below delete subfolders and write files
        // directly under the target.
        if (Path.GetPathRoot(dir)?.TrimEnd('\\') == dir.TrimEnd('\\'))
            throw new ArgumentException("refusing to install into a drive root", nameof(installDir));

        progress.Report(new InstallProgress(InstallPhase.Preparing, 0, 0, 1));
        // Running processes are stopped before extraction so their files are not locked while
        // being overwritten.
        StopRunningApp();

        var payload = WritePayloadToTemp();
        try
        {
            using var zip = ZipFile.OpenRead(payload);
            // Entries with an empty Name are directory entries. They are skipped because parent
            // folders are created from the file paths.
            var entries = zip.Entries.Where(e => !string.IsNullOrEmpty(e.Name)).ToList();
            // The total is the uncompressed size of all files and is the denominator for the
            // progress percentage.
            var total = entries.Sum(e => e.Length);
            long done = 0;

            Directory.CreateDirectory(dir);

            // Clear native directories so updates replacing files do not fail on existing in-use/read-only files.
            foreach (var nativeDir in new[] { "jre", "lib", "node-runtime" })
            {
                var p = Path.Combine(dir, nativeDir);
                if (Directory.Exists(p))
                {
                    // Attributes are reset first because a recursive Directory.Delete fails on
                    // read-only files.
                    ClearReadOnly(p);
                    Directory.Delete(p, true);
                }
            }

            foreach (var entry in entries)
            {
                // Cancellation is checked only between entries. Files already written stay in
                // place, and the finally block still deletes the payload.
                ct.ThrowIfCancellationRequested();
                var rel = entry.FullName.Replace('/', Path.DirectorySeparatorChar);
                var target = Path.GetFullPath(Path.Combine(dir, rel));
                // An entry such as "../x" resolves outside the install folder and aborts the whole
                // install with an IOException.
                if (!target.StartsWith(dirPrefix, StringComparison.OrdinalIgnoreCase))
                    throw new IOException("zip entry escapes install directory: " + entry.FullName);

                var parent = Path.GetDirectoryName(target);
                if (!string.IsNullOrEmpty(parent)) Directory.CreateDirectory(parent);

                // A read-only attribute on an existing file would make FileMode.Create fail, so it
                // is reset first.
                if (File.Exists(target)) File.SetAttributes(target, FileAttributes.Normal);

                using var src = entry.Open();
                using var dst = new FileStream(target, FileMode.Create, FileAccess.Write, FileShare.None);
                var buf = new byte[256 * 1024];
                int n;
                while ((n = src.Read(buf, 0, buf.Length)) > 0)
                {
                    dst.Write(buf, 0, n);
                    done += n;
                    // After 512 KiB of a 2 MiB payload this reports 25.0. When the total is 0, no
                    // extraction progress is reported.
                    if (total > 0) progress.Report(new InstallProgress(InstallPhase.Extracting, done * 100.0 / total, done, total));
                }
            }

            // Registration runs after extraction so that it reads the version.json that was just
            // written.
            RegisterUninstall(dir);

            progress.Report(new InstallProgress(InstallPhase.Shortcuts, 100, total, total));
            var shortcutsCreated = CreateShortcuts(dir, createDesktopShortcut, createStartMenuShortcut);
            return new InstallResult(shortcutsCreated);
        }
        finally
        {
            try { File.Delete(payload); } catch { }
        }
    }

    /// <summary>Launch the installed app.</summary>
    public static void Launch(string installDir)
    {
        var exe = Path.Combine(installDir, AppExe);
        if (!File.Exists(exe)) throw new FileNotFoundException(AppExe + " not found", exe);
        // UseShellExecute starts the exe through the shell, detached from this process.
        Process.Start(new ProcessStartInfo(exe) { WorkingDirectory = installDir, UseShellExecute = true });
    }

    private static string WritePayloadToTemp()
    {
        var asm = Assembly.GetExecutingAssembly();
        using var src = asm.GetManifestResourceStream(PayloadResource)
            ?? throw new PayloadMissingException();
        // The GUID gives each run its own file, so concurrent setups and leftover files do not
        // collide.
        var path = Path.Combine(Path.GetTempPath(), "snowfield-setup-" + Guid.NewGuid().ToString("N") + ".zip");
        using (var dst = File.Create(path)) src.CopyTo(dst);
        // A zero-length resource is treated the same as a missing one.
        if (new FileInfo(path).Length == 0)
        {
            try { File.Delete(path); } catch { }
            throw new PayloadMissingException();
        }
        return path;
    }

    private static void StopRunningApp()
    {
        foreach (var name in new[] { "snowfield", "snowfield-update" })
        {
            foreach (var proc in Process.GetProcessesByName(name))
            {
                try
                {
                    if (proc.MainWindowHandle != IntPtr.Zero) proc.CloseMainWindow();
                    // Each process first gets a close request if it has a window. After 5 seconds
                    // it and its child processes are killed, then there is up to 3 more seconds to
                    // exit. Errors for any one process are ignored.
                    if (!proc.WaitForExit(5000)) proc.Kill(true);
                    proc.WaitForExit(3000);
                }
                catch { /* best effort */ }
            }
        }
    }

    /// <summary>
    /// Failures are logged and swallowed, so the install still succeeds without an uninstall entry.
    /// </summary>
    private static void RegisterUninstall(string installDir)
    {
        try
        {
            var version = "1.0.0";
            var versionFile = Path.Combine(installDir, "version.json");
            if (File.Exists(versionFile))
            {
                using var json = JsonDocument.Parse(File.ReadAllText(versionFile));
                // If versionName is absent or null, the version stays "1.0.0".
                if (json.RootElement.TryGetProperty("versionName", out var vn)) version = vn.GetString() ?? version;
            }

            var uninstallExe = Path.Combine(installDir, "snowfield-uninstall.exe");
            // The key is under HKEY_CURRENT_USER, so no elevation is needed. CreateSubKey opens an
            // existing key, so a reinstall overwrites its values.
            using var key = Registry.CurrentUser.CreateSubKey(
                @"Software\Microsoft\Windows\CurrentVersion\Uninstall\Snowfield");
            key.SetValue("DisplayName", "Snowfield");
            key.SetValue("DisplayVersion", version);
            key.SetValue("Publisher", "Snowfield");
            key.SetValue("InstallLocation", installDir);
            key.SetValue("DisplayIcon", Path.Combine(installDir, AppExe));
            key.SetValue("UninstallString", "\"" + uninstallExe + "\"");
            // These DWORD flags tell Windows to offer only uninstall, with no modify or repair.
            key.SetValue("NoModify", 1, RegistryValueKind.DWord);
            key.SetValue("NoRepair", 1, RegistryValueKind.DWord);
        }
        catch (Exception ex)
        {
            Program.Log("uninstall registration failed: " + ex);
        }
    }

    /// <summary>
    /// Accepts either a file or a directory path. Every error is swallowed, leaving a later delete
    /// to fail on its own.
    /// </summary>
    private static void ClearReadOnly(string path)
    {
        try
        {
            if (File.Exists(path))
            {
                File.SetAttributes(path, FileAttributes.Normal);
                return;
            }

            if (!Directory.Exists(path)) return;

            foreach (var file in Directory.EnumerateFiles(path, "*", SearchOption.AllDirectories))
            {
                try { File.SetAttributes(file, FileAttributes.Normal); } catch { }
            }

            foreach (var child in Directory.EnumerateDirectories(path, "*", SearchOption.AllDirectories))
            {
                // File.SetAttributes also works on directories, clearing their read-only flag.
                try { File.SetAttributes(child, FileAttributes.Normal); } catch { }
            }

            File.SetAttributes(path, FileAttributes.Normal);
        }
        catch { }
    }

    private static bool CreateShortcuts(string installDir, bool desktop, bool startMenu)
    {
        var exe = Path.Combine(installDir, AppExe);
        // Without the exe, no shortcut is attempted and false is returned even if none was
        // requested.
        if (!File.Exists(exe)) return false;
        // The results are ANDed, so one failed shortcut makes the whole result false. An empty
        // desktop path skips that shortcut without affecting the result.
        var result = true;
        if (startMenu)
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.StartMenu), "Programs");
            result &= CreateShortcut(Path.Combine(folder, "Snowfield.lnk"), exe, installDir);
        }
        if (desktop)
        {
            var folder = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            if (!string.IsNullOrEmpty(folder))
                result &= CreateShortcut(Path.Combine(folder, "Snowfield.lnk"), exe, installDir);
        }
        return result;
    }

    private static bool CreateShortcut(string linkPath, string target, string workingDir)
    {
        try
        {
            var dir = Path.GetDirectoryName(linkPath);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            // WshShortcut COM object, driven late-bound so no extra NuGet dependency is needed.
            var shellType = Type.GetTypeFromProgID("WScript.Shell");
            if (shellType == null) return false;
            dynamic shell = Activator.CreateInstance(shellType)!;
            dynamic shortcut = shell.CreateShortcut(linkPath);
            shortcut.TargetPath = target;
            shortcut.WorkingDirectory = workingDir;
            // The ",0" suffix selects the first icon resource inside the exe.
            shortcut.IconLocation = target + ",0";
            shortcut.Description = "Snowfield";
            shortcut.Save();
            return true;
        }
        catch
        {
            // Any failure in creating the folder or in the COM calls yields false instead of an
            // exception.
            return false;
        }
    }
}
