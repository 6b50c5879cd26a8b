using System.Diagnostics;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlraVio.Tests;

/// Carpetas temporales y el entorno que el lanzador espera: registro, PATH y carpeta de trabajo.
static class Prueba
{
    static Prueba()
    {
        // The registry stand-in lives under the local data folder; keep it away from the user's.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Carpeta());
        Environment.SetEnvironmentVariable("PATH", AppContext.BaseDirectory + ":" + Environment.GetEnvironmentVariable("PATH"));
    }

    public static string Carpeta() =>
        Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "velrilor-" + Guid.NewGuid().ToString("N"))).FullName;

    public static string Clave(string valor) => File.ReadAllText(Path.Combine(Environment.GetFolderPath(
        Environment.SpecialFolder.LocalApplicationData), "Registry", "HKEY_CURRENT_USER", "Software", "Microsoft",
        "Windows", "CurrentVersion", "Uninstall", Instalador.AppName, valor));

    /// Instala desde la carpeta del lanzador `origen` como lo hace `--instalar`; devuelve la carpeta instalada.
    public static string Instalar(string origen)
    {
        var target = Instalador.NormalizeFolder(Carpeta());
        var config = new Cliente(target, origen).Config;
        Directory.CreateDirectory(target);
        Directory.SetCurrentDirectory(target);
        Instalador.Finish(target, config, new Cliente(origen).LocalVersion);
        Directory.CreateDirectory(Path.Combine(target, "system"));
        return target;
    }

    public static bool Esperar(Func<bool> condicion)
    {
        var reloj = Stopwatch.StartNew();
        while (!condicion() && reloj.Elapsed < TimeSpan.FromSeconds(10)) Thread.Sleep(100);
        return condicion();
    }
}
