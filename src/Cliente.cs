/*
 * Manages an installed client folder by resolving paths under Root, loading launcher.json at
 * construction and reading or writing version.txt, the language pack, system/ip.txt and
 * NewConfig.ini on demand. ServerHost derives from Config and feeds both ConfigureServer and
 * IsServerOnline. Launch checks the executable and running processes before starting the game with
 * Root as working directory.
 */
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace AlraVio;

/// Gestiona la carpeta del cliente instalado: ejecutable, INI, idioma y lanzamiento.
public class Cliente
{
    public string Root { get; }
    public LauncherConfig Config { get; private set; } = new();

    private string IpTxt => Path.Combine(Root, "system", "ip.txt");
    public string ServerHost =>
        Config.Server == "pruebas" ? (Config.TestHost.Trim().Length > 0 ? Config.TestHost.Trim() : "127.0.0.1")
                                   : "game-server.example";

    private static readonly JsonSerializerOptions Json = new() { WriteIndented = true, PropertyNameCaseInsensitive = true };

    public Cliente(string root, string? configDir = null)
    {
        Root = root;
        // configDir only changes where the config is read from. SaveConfig always writes to Root.
        // A JSON literal null deserializes to null, which falls back to defaults.
        var p = Path.Combine(configDir ?? root, "launcher.json");
        if (File.Exists(p))
            Config = JsonSerializer.Deserialize<LauncherConfig>(File.ReadAllText(p), Json) ?? new LauncherConfig();
    }

    /// Config ya cargada (instalación: la configuración todavía no vive en ninguna carpeta).
    public Cliente(string root, LauncherConfig config) { Root = root; Config = config; }

    public void SaveConfig() => File.WriteAllText(Path.Combine(Root, "launcher.json"), JsonSerializer.Serialize(Config, Json));

    public bool IsInstalled => File.Exists(GameExe);
    public string GameExe => Path.Combine(Root, "system", "Asda2.exe");
    public string IniPath => Path.Combine(Root, "system", "NewConfig.ini");

    public string LocalVersion
    {
        get
        {
            var p = Path.Combine(Root, "version.txt");
            // A missing version.txt reads as "1.0.0". The getter trims, but the setter writes the
            // value as given.
            return File.Exists(p) ? File.ReadAllText(p).Trim() : "1.0.0";
        }
        set => File.WriteAllText(Path.Combine(Root, "version.txt"), value);
    }

    /// Copia los ficheros del idioma elegido sobre la raíz del cliente, pero solo
    /// cuando el idioma ha cambiado (o si se fuerza).
    /// La lista de ficheros sale de idiomas/manifest.json.
    public void ApplyLanguage(string lang, bool force = false)
    {
        var pack = Path.Combine(Root, "idiomas");
        var manifest = Path.Combine(pack, "manifest.json");
        if (!File.Exists(manifest)) return;
        var stamp = Path.Combine(pack, "actual.txt");
        // actual.txt is written only after the copy loop finishes. If a copy throws, the old stamp
        // remains and the next call copies again.
        if (!force && File.Exists(stamp) && File.ReadAllText(stamp).Trim() == lang) return;
        using var doc = JsonDocument.Parse(File.ReadAllText(manifest));
        foreach (var f in doc.RootElement.GetProperty("files").EnumerateArray())
        {
            var rel = f.GetString()!;
            var src = Path.Combine(pack, lang, rel);
            // Files missing from this language's folder are skipped, so the existing copy in the
            // root stays.
            if (!File.Exists(src)) continue;
            var dst = Path.Combine(Root, rel);
            Directory.CreateDirectory(Path.GetDirectoryName(dst)!);
            File.Copy(src, dst, true);
        }
        File.WriteAllText(stamp, lang);
    }

    /// Escribe la IPv4 del servidor en system/ip.txt.
    public async Task ConfigureServer()
    {
        var host = ServerHost;
        // If the system folder is absent, the method returns without creating ip.txt in a folder
        // with no client.
        if (host.Length == 0 || !Directory.Exists(Path.GetDirectoryName(IpTxt))) return;
        string ip;
        if (IPAddress.TryParse(host, out var literal)) ip = literal.ToString();
        else
        {
            try
            {
                // Only IPv4 addresses are requested and the first one is used. A DNS failure or an
                // empty result leaves ip.txt unchanged.
                var addrs = await Dns.GetHostAddressesAsync(host, AddressFamily.InterNetwork);
                if (addrs.Length == 0) return;
                ip = addrs[0].ToString();
            }
            catch { return; }
        }
        // The same address appears on three CRLF-terminated lines. The file is rewritten only when
        // its content differs.
        var content = $"{ip}\r\n{ip}\r\n{ip}\r\n";
        if (!File.Exists(IpTxt) || File.ReadAllText(IpTxt) != content) File.WriteAllText(IpTxt, content);
    }

    /// ¿Responde el servidor? (conexión TCP con 1,2 s de margen)
    public async Task<bool> IsServerOnline()
    {
        try
        {
            using var tcp = new TcpClient();
            var connect = tcp.ConnectAsync(ServerHost, Config.ServerPort);
            // If the 1.2 s delay wins, the result is false. If the connect attempt faults first,
            // tcp.Connected is false, so the result is also false.
            return await Task.WhenAny(connect, Task.Delay(1200)) == connect && tcp.Connected;
        }
        catch { return false; }
    }

    /// Si el cliente ya está corriendo, no se vuelve a lanzar.
    public static bool IsGameRunning() => Process.GetProcessesByName("Asda2").Length > 0;

    /// Devuelve el mensaje de error, o null si se lanzó.
    public string? Launch()
    {
        if (!File.Exists(GameExe)) return Textos.Get("missingGame");
        if (IsGameRunning()) return Textos.Get("alreadyRunning");

        try
        {
            Process.Start(new ProcessStartInfo(GameExe, GameArgs)
            {
                WorkingDirectory = Root,
                UseShellExecute = true
            });
            return null;
        }
        catch (System.ComponentModel.Win32Exception ex) when (ex.NativeErrorCode == 1223)
        {
            return Textos.Get("uacCancelled");
        }
    }

    private const string GameArgs = "EIRUDJES2385AKDJF74";

    /// X/Y/ventana leídos del NewConfig.ini.
    public (int Width, int Height, bool Windowed) ReadDisplay()
    {
        var ini = File.Exists(IniPath) ? File.ReadAllText(IniPath) : "";
        // Get takes the first "key = digits" match. A missing key or a non-numeric value yields
        // the default.
        int Get(string key, int def) { var m = Regex.Match(ini, key + @"\s*=\s*(\d+)"); return m.Success ? int.Parse(m.Groups[1].Value) : def; }
        // A missing Window_Mode gives an empty group, which reads as windowed = false.
        var mode = Regex.Match(ini, @"Window_Mode\s*=\s*(\w+)").Groups[1].Value.Equals("TRUE", StringComparison.OrdinalIgnoreCase);
        return (Get("ResolutionX", 1280), Get("ResolutionY", 720), mode);
    }

    public void WriteDisplay(int w, int h, bool windowed)
    {
        if (!File.Exists(IniPath)) return;
        var ini = File.ReadAllText(IniPath);
        // Every matching occurrence is replaced. Keys that are absent are not added.
        ini = Regex.Replace(ini, @"(ResolutionX\s*=)\s*\d+", "${1}" + w);
        ini = Regex.Replace(ini, @"(ResolutionY\s*=)\s*\d+", "${1}" + h);
        ini = Regex.Replace(ini, @"(Window_Mode\s*=)\s*\w+", "${1}" + (windowed ? "TRUE" : "FALSE"));
        File.WriteAllText(IniPath, ini);
    }
}
