namespace AlraVio;

/// Ajustes del lanzador guardados en launcher.json.
public class LauncherConfig
{
    /// "pruebas" elige el servidor de pruebas; cualquier otro valor, el oficial.
    public string Server { get; set; } = "oficial";
    /// Host del servidor de pruebas (vacío: esta máquina).
    public string TestHost { get; set; } = "";
    /// Puerto TCP del servidor de juego.
    public int ServerPort { get; set; } = 7000;
    /// Idioma del cliente (carpeta de idiomas/).
    public string Language { get; set; } = "es";
}
