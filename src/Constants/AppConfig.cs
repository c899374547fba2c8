namespace DalraVia.Constants;

public static class AppConfig
{
    /// <summary>
    /// The setting API_BASE_URL points the app at another server, such as one on this machine.
    /// </summary>
    public static string BaseUrl => Environment.GetEnvironmentVariable("API_BASE_URL") ?? "https://medportal.example";
    /// <summary>
    /// Appends "/api" to BaseUrl, so BaseUrl must not end with a slash.
    /// </summary>
    public static string ApiUrl => $"{BaseUrl}/api";

}
