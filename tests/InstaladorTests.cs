/*
 * Checks the installer end to end. Installing must leave the launcher, the copied config, the
 * version and an uninstall entry read back through Prueba.Clave, and the entry's version must
 * follow later updates. Uninstall must refuse folders lacking either launcher.json or the game
 * executable, and delete a real install. NormalizeFolder is checked for appending the install
 * folder name.
 */
namespace AlraVio.Tests;

public class InstaladorTests
{
    [Fact]
    public void Instalar_DejaLanzadorConfigVersionYEntradaDeDesinstalacion()
    {
        var origen = Prueba.Carpeta();
        // The keys are lowercase here yet must bind to Server and ServerPort.
        File.WriteAllText(Path.Combine(origen, "launcher.json"), """{ "server": "pruebas", "serverPort": 9100 }""");
        // The trailing newline must be dropped, giving version "2.3.1".
        File.WriteAllText(Path.Combine(origen, "version.txt"), "2.3.1\n");

        var root = Prueba.Instalar(origen);

        var exe = Path.Combine(root, Instalador.ExeName);
        Assert.True(File.Exists(exe));
        var cli = new Cliente(root);
        // Language is absent from the source config and must default to "es".
        Assert.Equal(("pruebas", 9100, "es"), (cli.Config.Server, cli.Config.ServerPort, cli.Config.Language));
        Assert.Equal("2.3.1", cli.LocalVersion);
        Assert.Equal("2.3.1", Prueba.Clave("DisplayVersion"));
        Assert.Equal(root, Prueba.Clave("InstallLocation"));
        // The quoted path plus --desinstalar routes an uninstall back through Program to
        // Instalador.Uninstall.
        Assert.Equal($"\"{exe}\" --desinstalar", Prueba.Clave("UninstallString"));

        Instalador.UpdateRegisteredVersion("2.4.0");
        Assert.Equal("2.4.0", Prueba.Clave("DisplayVersion"));
    }

    [Fact]
    public void Desinstalar_RechazaLoQueNoEsInstalacionYBorraLaInstalada()
    {
        // One folder has only launcher.json and the other only the game executable; both must be
        // rejected with their files kept.
        var sinJuego = Prueba.Carpeta();
        File.WriteAllText(Path.Combine(sinJuego, "launcher.json"), "{}");
        var sinConfig = Prueba.Carpeta();
        Directory.CreateDirectory(Path.Combine(sinConfig, "system"));
        File.WriteAllText(Path.Combine(sinConfig, "system", "Asda2.exe"), "");
        Assert.False(Instalador.Uninstall(sinJuego));
        Assert.False(Instalador.Uninstall(sinConfig));
        Assert.True(File.Exists(Path.Combine(sinJuego, "launcher.json")));
        Assert.True(File.Exists(Path.Combine(sinConfig, "system", "Asda2.exe")));

        var root = Prueba.Instalar(Prueba.Carpeta());
        File.Copy(Path.Combine(AppContext.BaseDirectory, "Asda2.exe"), Path.Combine(root, "system", "Asda2.exe"));
        Assert.True(Instalador.Uninstall(root));
        // Once uninstalled, the entry is gone and reading it throws.
        Assert.Throws<DirectoryNotFoundException>(() => Prueba.Clave("DisplayName"));
        // The folder is removed after Uninstall returns, so the test polls until it disappears.
        Assert.True(Prueba.Esperar(() => !Directory.Exists(root)));
    }

    [Fact]
    public void NormalizeFolder_AnadeVelrilorSalvoSiYaTermina()
    {
        // The name is appended after trimming blanks and a trailing slash, but a path already
        // ending in it, in any case and with or without a trailing slash, stays as given.
        Assert.Equal("/juegos/Velrilor", Instalador.NormalizeFolder("/juegos"));
        Assert.Equal("/juegos/Velrilor", Instalador.NormalizeFolder(" /juegos/ "));
        Assert.Equal("/juegos/velrilor", Instalador.NormalizeFolder("/juegos/velrilor"));
        Assert.Equal("/juegos/Velrilor/", Instalador.NormalizeFolder("/juegos/Velrilor/"));
    }
}
