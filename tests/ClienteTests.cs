/*
 * Exercises Cliente against throwaway folders from Prueba.Carpeta: server setup and launch in an
 * installed folder, language packs, ini display settings and config saving. Carpeta builds a
 * client folder with a system subfolder and optional ini text. Paquete lays down a language pack.
 * Tests that need an open or a closed port start a loopback listener on port 0 and read back the
 * port that was assigned.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace AlraVio.Tests;

public class ClienteTests
{
    /// <summary>
    /// The system subfolder is created because ConfigureServer writes nothing when it is missing,
    /// and the ini is written only when text is given, so the missing-ini case can be tested.
    /// </summary>
    private static Cliente Carpeta(string? ini = null)
    {
        var cli = new Cliente(Prueba.Carpeta());
        Directory.CreateDirectory(Path.Combine(cli.Root, "system"));
        if (ini != null) File.WriteAllText(cli.IniPath, ini);
        return cli;
    }

    /// <summary>
    /// The manifest always lists a.txt and b.txt, but only the named files exist, each containing
    /// the language code, so tests can check that listed but absent files are skipped.
    /// </summary>
    private static void Paquete(string root, string lang, params string[] files)
    {
        var pack = Path.Combine(root, "idiomas");
        Directory.CreateDirectory(Path.Combine(pack, lang));
        File.WriteAllText(Path.Combine(pack, "manifest.json"), """{ "files": ["a.txt", "b.txt"] }""");
        foreach (var f in files) File.WriteAllText(Path.Combine(pack, lang, f), lang);
    }

    [Fact]
    public async Task Arrancar_EscribeIpVeElServidorYLanzaElJuegoUnaVez()
    {
        var servidor = new TcpListener(IPAddress.Loopback, 0);
        servidor.Start();
        var origen = Prueba.Carpeta();
        // The $$ raw string keeps single braces as JSON, while {{...}} interpolates the listener's
        // port.
        File.WriteAllText(Path.Combine(origen, "launcher.json"),
            $$"""{ "Server": "pruebas", "TestHost": "127.0.0.1", "ServerPort": {{((IPEndPoint)servidor.LocalEndpoint).Port}} }""");
        var root = Prueba.Instalar(origen);

        // The same calls, in the same order, as a run with no flag.
        var cli = new Cliente(root);
        Instalador.MigrateFromOldName(root, cli.LocalVersion);
        Instalador.UpdateRegisteredVersion(cli.LocalVersion);
        cli.ApplyLanguage(cli.Config.Language);
        await cli.ConfigureServer();
        // The resolved host is written three times, each line ending in CRLF.
        Assert.Equal("127.0.0.1\r\n127.0.0.1\r\n127.0.0.1\r\n", File.ReadAllText(Path.Combine(root, "system", "ip.txt")));
        Assert.True(await cli.IsServerOnline());
        servidor.Stop();
        // With no game executable under system, Launch returns the missingGame message and starts
        // nothing.
        Assert.Equal(Textos.Get("missingGame"), cli.Launch());

        File.Copy(Path.Combine(AppContext.BaseDirectory, "Asda2.exe"), cli.GameExe);
        try
        {
            Assert.Null(cli.Launch());
            var log = Path.Combine(root, "system", "juego.log");
            // Launch returns before the game has written its log, so the test polls.
            Assert.True(Prueba.Esperar(() => File.Exists(log) && Cliente.IsGameRunning()));
            // The log must hold exactly two lines, the second being the install root.
            Assert.Equal(["EIRUDJES2385AKDJF74", root], File.ReadAllLines(log));
            Assert.Equal(Textos.Get("alreadyRunning"), cli.Launch());
        }
        finally
        {
            // Killing every matching process in finally keeps a failed assert from leaving the
            // game running for later tests.
            foreach (var p in Process.GetProcessesByName("Asda2")) p.Kill();
        }
    }

    [Fact]
    public void Idioma_GuardaLaConfigYCopiaElPaquete()
    {
        var cli = Carpeta();
        Paquete(cli.Root, "en", "a.txt");

        cli.Config.Language = "en";
        cli.SaveConfig();
        cli.ApplyLanguage("en");

        // A fresh Cliente rereads the config, proving the language was saved to disk and not only
        // held in memory.
        Assert.Equal("en", new Cliente(cli.Root).Config.Language);
        Assert.Equal("en", File.ReadAllText(Path.Combine(cli.Root, "a.txt")));
    }

    [Fact]
    public void ApplyLanguage_SaltaLoQueFaltaYSoloCopiaDeNuevoSiCambiaOSeFuerza()
    {
        // Without a manifest ApplyLanguage does nothing, not even create the idiomas folder.
        var sinManifest = Carpeta();
        sinManifest.ApplyLanguage("en");
        Assert.False(Directory.Exists(Path.Combine(sinManifest.Root, "idiomas")));

        var cli = Carpeta();
        Paquete(cli.Root, "en", "a.txt");
        // b.txt is listed in the manifest but absent from the pack, so the root's own copy must
        // survive.
        File.WriteAllText(Path.Combine(cli.Root, "b.txt"), "propio");
        cli.ApplyLanguage("en");
        Assert.Equal("propio", File.ReadAllText(Path.Combine(cli.Root, "b.txt")));

        // The pack file changes, but a repeat of the same language does not recopy; only force:
        // true does.
        File.WriteAllText(Path.Combine(cli.Root, "idiomas", "en", "a.txt"), "nuevo");
        cli.ApplyLanguage("en");
        Assert.Equal("en", File.ReadAllText(Path.Combine(cli.Root, "a.txt")));
        cli.ApplyLanguage("en", force: true);
        Assert.Equal("nuevo", File.ReadAllText(Path.Combine(cli.Root, "a.txt")));
    }

    [Fact]
    public async Task ConfigureServer_NoTocaNadaSiElHostNoResuelveONoHaySystem()
    {
        var cli = Carpeta();
        cli.Config.Server = "pruebas";
        // The .invalid domain never resolves, so ip.txt must keep its old content.
        cli.Config.TestHost = "no-existe.invalid";
        var ip = Path.Combine(cli.Root, "system", "ip.txt");
        File.WriteAllText(ip, "viejo");
        await cli.ConfigureServer();
        Assert.Equal("viejo", File.ReadAllText(ip));

        // A folder without system must stay without one.
        var sinSystem = new Cliente(Prueba.Carpeta());
        sinSystem.Config.Server = "pruebas";
        await sinSystem.ConfigureServer();
        Assert.False(Directory.Exists(Path.Combine(sinSystem.Root, "system")));
    }

    [Fact]
    public async Task IsServerOnline_FalsoConElPuertoCerrado()
    {
        var cerrado = new TcpListener(IPAddress.Loopback, 0);
        cerrado.Start();
        // Starting and then stopping the listener yields a port known to be closed.
        var cli = new Cliente(Prueba.Carpeta(), new LauncherConfig
            { Server = "pruebas", ServerPort = ((IPEndPoint)cerrado.LocalEndpoint).Port });
        cerrado.Stop();
        Assert.False(await cli.IsServerOnline());
    }

    [Fact]
    public void Pantalla_EscribeYLeeElIni()
    {
        // Spaces around '=' differ between keys, so reading and writing must accept both forms.
        var cli = Carpeta("[Display]\r\nResolutionX = 1280\r\nResolutionY=720\r\nWindow_Mode=FALSE\r\n");
        cli.WriteDisplay(1600, 900, true);
        Assert.Equal((1600, 900, true), cli.ReadDisplay());
    }

    [Fact]
    public void Display_SinIniDaLosValoresPorDefectoYSoloCambiaClavesExistentes()
    {
        var sinIni = Carpeta();
        // With no ini, WriteDisplay creates nothing and ReadDisplay falls back to 1280x720 full
        // screen.
        sinIni.WriteDisplay(1600, 900, true);
        Assert.False(File.Exists(sinIni.IniPath));
        Assert.Equal((1280, 720, false), sinIni.ReadDisplay());

        var cli = Carpeta("ResolutionX=800\n");
        cli.WriteDisplay(1600, 900, true);
        // Only keys already present are rewritten; missing keys are not added and the LF line
        // ending is kept.
        Assert.Equal("ResolutionX=1600\n", File.ReadAllText(cli.IniPath));
    }

    [Fact]
    public void SaveConfig_EscribeEnRootAunqueSeLeyeraDeConfigDir()
    {
        var configDir = Prueba.Carpeta();
        var leida = Path.Combine(configDir, "launcher.json");
        File.WriteAllText(leida, """{ "Language": "fr" }""");
        // The config is read from the second argument's folder, yet SaveConfig writes into Root
        // and leaves the source file untouched.
        var cli = new Cliente(Prueba.Carpeta(), configDir);
        Assert.Equal("fr", cli.Config.Language);

        cli.SaveConfig();
        Assert.Equal("fr", new Cliente(cli.Root).Config.Language);
        Assert.Equal("""{ "Language": "fr" }""", File.ReadAllText(leida));
    }
}
