namespace DalraVia.Constants;

public static class AppConfig
{
    public const string BaseUrl = "https://medportal.example";
    /// <summary>
    /// Appends "/api" to BaseUrl, so BaseUrl must not end with a slash.
    /// </summary>
    public static string ApiUrl => $"{BaseUrl}/api";

}
