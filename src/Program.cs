/*
 * Dispatches on the first argument. With no flag it syncs install metadata, applies the saved
 * language, points the game at the server, reports whether the server answers and launches the
 * game. The other flags install the launcher, change the language or display settings, or
 * uninstall. Install is handled before the working folder is set, because it works on a target
 * folder rather than the executable's own. Exit code 0 means success, 1 a failure reported on the
 * console, and 2 an unrecognised flag.
 */
namespace AlraVio;

/// Arranque del lanzador: instala, prepara y lanza el juego, cambia ajustes o desinstala.
public static class Program
{
    public static async Task<int> Main(string[] args)
    {
        var exe = Environment.ProcessPath!;
        var dir = Path.GetDirectoryName(exe)!;
        var flag = args.Length > 0 ? args[0] : "";
        if (flag == "--instalar")
        {
            // With no folder argument the default folder is used; a given folder goes through
            // NormalizeFolder first.
            var target = args.Length > 1 ? Instalador.NormalizeFolder(args[1]) : Instalador.DefaultFolder;
            var free = Instalador.FreeSpace(target);
            // Free space is in bytes and printed in whole MB by integer division, so 5,000,000
            // bytes prints 4.
            Console.WriteLine(Textos.Get("freeSpace"), target, free / (1024 * 1024));
            // The only space check is that at least the running executable's size is free.
            if (free < new FileInfo(exe).Length) { Console.WriteLine(Textos.Get("noSpace")); return 1; }
            // Passing dir as the second argument makes the config come from the launcher.json
            // beside the running executable, not from the target.
            var config = new Cliente(target, dir).Config;
            Directory.CreateDirectory(target);
            // Off Windows the desktop and Start-menu folders have no path and resolve against the
            // working folder: the launcher works in the folder it installs or runs from.
            Directory.SetCurrentDirectory(target);
            Console.WriteLine(Textos.Get("installed"), Instalador.Finish(target, config, new Cliente(dir).LocalVersion));
            return 0;
        }

        // Every later relative path resolves against the executable's own folder.
        Directory.SetCurrentDirectory(dir);
        var cli = new Cliente(dir);
        switch (flag)
        {
            case "":
                // The test for a run with no flag repeats these steps in this order before Launch.
                Instalador.MigrateFromOldName(dir, cli.LocalVersion);
                Instalador.UpdateRegisteredVersion(cli.LocalVersion);
                cli.ApplyLanguage(cli.Config.Language);
                await cli.ConfigureServer();
                // The online check is only reported, and Launch runs whatever it returns.
                Console.WriteLine(Textos.Get(await cli.IsServerOnline() ? "serverOnline" : "serverOffline"),
                    cli.ServerHost, cli.Config.ServerPort);
                // Launch returns null on success, otherwise a message to print.
                var error = cli.Launch();
                if (error == null) return 0;
                Console.WriteLine(error);
                return 1;
            // Without a language code this case does not match, so the run falls to usage and
            // exits with 2.
            case "--idioma" when args.Length > 1:
                cli.Config.Language = args[1];
                cli.SaveConfig();
                cli.ApplyLanguage(args[1]);
                Console.WriteLine(Textos.Get("language"), args[1]);
                return 0;
            case "--pantalla":
                // The size and mode are written only when both are given, as in "1600x900
                // ventana"; any mode other than "ventana" means full screen, and a malformed size
                // makes int.Parse throw. In every case the current values are printed.
                if (args.Length > 2)
                {
                    var size = args[1].Split('x');
                    cli.WriteDisplay(int.Parse(size[0]), int.Parse(size[1]), args[2] == "ventana");
                }
                var (w, h, windowed) = cli.ReadDisplay();
                Console.WriteLine(Textos.Get("display"), w, h, windowed ? "ventana" : "completa");
                return 0;
            case "--desinstalar":
                // A false result means the folder was not recognised as an installation and
                // nothing was deleted.
                if (!Instalador.Uninstall(dir)) { Console.WriteLine(Textos.Get("notInstalled")); return 1; }
                Console.WriteLine(Textos.Get("uninstalled"));
                return 0;
            default:
                Console.WriteLine(Textos.Get("usage"));
                return 2;
        }
    }
}
