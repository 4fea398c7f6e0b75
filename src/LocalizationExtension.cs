public class LocalizationExtension
{
    // Starts a text that is shown as it is
    public const string NOT_TRANSLATED = "\u0001";

    public static string NL(string text)
    {
        return NOT_TRANSLATED + text;
    }
}
