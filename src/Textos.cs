/*
 * Maps message keys to the Spanish texts the launcher prints. Several of them are composite-format
 * strings whose placeholders callers fill through Console.WriteLine.
 */
namespace AlraVio;

/// Mensajes del lanzador, en español.
public static class Textos
{
    /// <summary>
    /// The placeholder count must match the arguments at each call site; "display" takes width,
    /// height and the mode word. Get indexes the dictionary directly, so an unknown key throws
    /// KeyNotFoundException.
    /// </summary>
    private static readonly Dictionary<string, string> Mensajes = new()
    {
        ["missingGame"] = "No se encuentra el cliente del juego (system/Asda2.exe).",
        ["alreadyRunning"] = "El juego ya está en marcha.",
        ["uacCancelled"] = "Se canceló el permiso de administrador: el juego no se ha iniciado.",
        ["freeSpace"] = "Espacio libre en {0}: {1} MB",
        ["noSpace"] = "No hay espacio suficiente para instalar el lanzador.",
        ["installed"] = "Instalado: {0}",
        ["serverOnline"] = "Servidor {0}:{1} en línea.",
        ["serverOffline"] = "Servidor {0}:{1} fuera de línea.",
        ["language"] = "Idioma: {0}",
        ["display"] = "Pantalla: {0}x{1} {2}",
        ["uninstalled"] = "Desinstalando: la carpeta se borrará en unos segundos.",
        ["notInstalled"] = "Esta carpeta no es una instalación del juego: no se ha borrado nada.",
        ["usage"] = "Uso: Velrilor [--instalar [carpeta] | --idioma CODIGO | --pantalla [ANCHOxALTO ventana|completa] | --desinstalar]",
    };

    /// Mensaje que corresponde a la clave.
    public static string Get(string key) => Mensajes[key];
}
