namespace MelnoVo.Models;

/// <summary>
/// BaseUrl reads the environment on every access, so a changed MELNOVO_PORTAL applies at once.
/// </summary>
public static class AppConstant
{
    public enum ResponseStatus
    {
        OK,
        KO,
        CLIENTEKO,
        DATOSKO
    }

    /// <summary>
    /// Adreça base del portal, de la variable d'entorn MELNOVO_PORTAL
    /// </summary>
    public static string BaseUrl => Environment.GetEnvironmentVariable("MELNOVO_PORTAL") ?? "https://hrportal.example";
}
