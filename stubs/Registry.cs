// Stand-in for the Windows registry (Microsoft.Win32), compiled into the launcher only when it is
// not built on Windows: keys are folders and values are files (the value as text) under
// <local data folder>/Registry/HKEY_CURRENT_USER. Only the members Instalador calls.
namespace Microsoft.Win32;

/// Raíz HKEY_CURRENT_USER del registro simulado.
public static class Registry
{
    public static RegistryKey CurrentUser => new(Path.Combine(Environment.GetFolderPath(
        Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Registry", "HKEY_CURRENT_USER"));
}

/// Tipos de valor que usa el instalador.
public enum RegistryValueKind { String = 1, DWord = 4 }

/// Clave del registro simulado: una carpeta.
public sealed class RegistryKey : IDisposable
{
    private readonly string dir;

    internal RegistryKey(string dir) => this.dir = dir;

    private string Sub(string name) => Path.Combine(dir, Path.Combine(name.Split('\\')));

    public RegistryKey? CreateSubKey(string name) => new(Directory.CreateDirectory(Sub(name)).FullName);

    public RegistryKey? OpenSubKey(string name, bool writable) => Directory.Exists(Sub(name)) ? new(Sub(name)) : null;

    public void DeleteSubKeyTree(string name, bool throwOnMissingSubKey)
    {
        if (Directory.Exists(Sub(name))) Directory.Delete(Sub(name), true);
        else if (throwOnMissingSubKey) throw new ArgumentException("No existe la clave " + name);
    }

    public void SetValue(string name, object value, RegistryValueKind kind = RegistryValueKind.String) =>
        File.WriteAllText(Path.Combine(dir, name), value.ToString());

    public void Dispose() { }
}
