using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text.Json;
using Microsoft.Win32;

namespace AlraVio;

/// Instalación, registro en Windows y desinstalación del lanzador.
public static class Instalador
{
    public const string AppName = "Velrilor";
    public const string ExeName = "Velrilor.exe";
    private const string UninstallKey =
        @"Software\Microsoft\Windows\CurrentVersion\Uninstall\" + AppName;

    // Nombre y clave del instalador antiguo (antes de pasar a "Velrilor").
    private const string OldName = "AlraVio";
    private const string OldUninstallKey =
        @"Software\Microsoft\Windows\CurrentVersion\Uninstall\" + OldName;

    public static string DefaultFolder => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "Programs", AppName);

    /// Ruta final del juego a partir de lo elegido en el selector (que ya lleva /Velrilor).
    public static string NormalizeFolder(string chosen)
    {
        // "D:\Games" becomes "D:\Games\Velrilor". A path already ending in Velrilor, in any case,
        // is kept as it is.
        var p = Path.GetFullPath(chosen.Trim());
        return Path.GetFileName(p.TrimEnd('\\', '/')).Equals(AppName, StringComparison.OrdinalIgnoreCase)
            ? p
            : Path.Combine(p, AppName);
    }

    /// Bytes libres en la unidad de destino (long.MaxValue si no se puede saber).
    public static long FreeSpace(string folder)
    {
        // Returning long.MaxValue makes a free-space check pass whenever the drive cannot be
        // queried.
        try { return new DriveInfo(Path.GetPathRoot(Path.GetFullPath(folder))!).AvailableFreeSpace; }
        catch { return long.MaxValue; }
    }

    /// Deja el lanzador instalado y devuelve la ruta del ejecutable instalado.
    public static string Finish(string root, LauncherConfig config, string version)
    {
        var exe = Path.Combine(root, ExeName);
        var current = Environment.ProcessPath!;
        // The running exe is copied only when none is installed yet and we are not already running
        // from that path. An existing exe is never overwritten here.
        if (!File.Exists(exe) &&
            !string.Equals(Path.GetFullPath(current), exe, StringComparison.OrdinalIgnoreCase))
            File.Copy(current, exe, true);

        File.WriteAllText(Path.Combine(root, "launcher.json"),
            JsonSerializer.Serialize(config, new JsonSerializerOptions { WriteIndented = true }));
        File.WriteAllText(Path.Combine(root, "version.txt"), version);

        // Registration runs after the files are written, so EstimatedSize counts them.
        Register(root, exe, version);
        return exe;
    }

    private static void Register(string root, string exe, string version)
    {
        CreateShortcut(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
            AppName + ".lnk"), exe, root);
        var startMenu = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), AppName);
        Directory.CreateDirectory(startMenu);
        CreateShortcut(Path.Combine(startMenu, AppName + ".lnk"), exe, root);

        // The key lives under HKCU, so registering needs no administrator rights.
        using var key = Registry.CurrentUser.CreateSubKey(UninstallKey)!;
        key.SetValue("DisplayName", AppName);
        key.SetValue("DisplayVersion", version);
        key.SetValue("Publisher", AppName);
        key.SetValue("DisplayIcon", exe);
        key.SetValue("InstallLocation", root);
        // The path is quoted so folders with spaces survive. --desinstalar is the flag the
        // uninstall entry runs with.
        key.SetValue("UninstallString", "\"" + exe + "\" --desinstalar");
        key.SetValue("NoModify", 1, RegistryValueKind.DWord);
        key.SetValue("NoRepair", 1, RegistryValueKind.DWord);
        // EstimatedSize is in KB, e.g. 2,097,152 bytes gives 2048.
        key.SetValue("EstimatedSize", (int)(DirSize(root) / 1024), RegistryValueKind.DWord);
    }

    /// Migración silenciosa del instalador antiguo ("AlraVio"):
    /// borra su ejecutable, su acceso directo, su entrada de Uninstall y su carpeta de Programa.
    public static void MigrateFromOldName(string root, string version)
    {
        try
        {
            var current = Environment.ProcessPath ?? "";
            var oldExe = Path.Combine(root, OldName + ".exe");
            // Migration runs only from Velrilor.exe and only while AlraVio.exe exists. Once the
            // old exe is deleted, later calls do nothing.
            if (!Path.GetFileName(current).Equals(ExeName, StringComparison.OrdinalIgnoreCase) ||
                !File.Exists(oldExe)) return;   // sólo migra al instalador "Velrilor" y si el viejo está ahí

            // Each cleanup step has its own catch, so one failure does not stop the rest.
            foreach (var stale in new[] { oldExe, oldExe + ".old" })
                try { File.Delete(stale); } catch { }

            try { File.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
                OldName + ".lnk")); } catch { }
            try { Directory.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs),
                OldName), true); } catch { }
            try { Registry.CurrentUser.DeleteSubKeyTree(OldUninstallKey, false); } catch { }

            // Registration uses the running process path, not root\Velrilor.exe.
            Register(root, current, version);
        }
        catch { }
    }

    /// Apunta la versión instalada en el registro (para ver en Windows qué versión hay).
    public static void UpdateRegisteredVersion(string version)
    {
        try
        {
            using var key = Registry.CurrentUser.OpenSubKey(UninstallKey, true);
            key?.SetValue("DisplayVersion", version);
        }
        catch { }
    }

    /// Acceso directo vía WScript.Shell (sin depender de references COM en el build).
    private static void CreateShortcut(string lnk, string target, string workDir)
    {
        try
        {
            // Late-bound COM through the ProgID. When WScript.Shell is not registered, no shortcut
            // is made.
            var t = Type.GetTypeFromProgID("WScript.Shell");
            if (t == null) return;
            var shell = Activator.CreateInstance(t)!;
            var link = t.InvokeMember("CreateShortcut", BindingFlags.InvokeMethod, null, shell, new object[] { lnk })!;
            var lt = link.GetType();
            lt.InvokeMember("TargetPath", BindingFlags.SetProperty, null, link, new object[] { target });
            lt.InvokeMember("WorkingDirectory", BindingFlags.SetProperty, null, link, new object[] { workDir });
            // ",0" selects the first icon inside the exe.
            lt.InvokeMember("IconLocation", BindingFlags.SetProperty, null, link, new object[] { target + ",0" });
            lt.InvokeMember("Save", BindingFlags.InvokeMethod, null, link, null);
        }
        catch { /* el acceso directo no es imprescindible */ }
    }

    private static long DirSize(string dir)
    {
        // Any error, such as a denied subfolder, reports a size of 0.
        try { return new DirectoryInfo(dir).EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => f.Length); }
        catch { return 0; }
    }

    /// Borra el juego: accesos directos, carpeta Programa, entrada de desinstalación y carpeta.
    public static bool Uninstall(string root)
    {
        // Both files must be present so a folder that is not an install is never deleted.
        if (!File.Exists(Path.Combine(root, "system", "Asda2.exe"))) return false;
        if (!File.Exists(Path.Combine(root, "launcher.json"))) return false;

        try { File.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), AppName + ".lnk")); } catch { }
        try
        {
            var startMenu = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), AppName);
            Directory.Delete(startMenu, true);
        }
        catch { }
        try { Registry.CurrentUser.DeleteSubKeyTree(UninstallKey, false); } catch { }

        // Windows no permite borrar el .exe mientras está en ejecución: un proceso
        // espera a que se cierre y después borra la carpeta entera.
        Process.Start(new ProcessStartInfo("cmd.exe",
            $"/c timeout /t 2 /nobreak >nul & rmdir /s /q \"{root}\"")
        { CreateNoWindow = true, UseShellExecute = false, WorkingDirectory = Path.GetTempPath() });
        // True means deletion is scheduled; the folder still exists for about two seconds. cmd
        // starts in the temp folder so it does not hold root as its working directory.
        return true;
    }
}
