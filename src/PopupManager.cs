using System;
using System.Linq;
using SmartLocalization;

/// <summary>
/// One popup at a time: its title, texts and button labels are translated, except those marked by
/// LocalizationExtension.NL. A button's press closes the popup, then calls that button's callback.
/// </summary>
public class PopupManager
{
    public delegate void PopupCallback();

    public enum PopupType
    {
        ChoicesAndMessage,
        SideButtonsAndMessage
    }

    public static string Title;
    public static string[] Texts;
    public static string[] Buttons;

    private static PopupCallback[] s_arrCallbacks = null;

    public static bool IsShowing()
    {
        return s_arrCallbacks != null;
    }

    public static void Show(string title, object[] texts, string[] buttons, PopupCallback[] callbacks, int selected, PopupType type)
    {
        Title = Translate(title);
        Texts = texts.Select(text => Translate((string)text)).ToArray();
        Buttons = buttons.Select(Translate).ToArray();
        s_arrCallbacks = callbacks;
    }

    // The handler of the popup's buttons
    public static void OnButtonPressed(int index)
    {
        PopupCallback callback = s_arrCallbacks[index];
        s_arrCallbacks = null;
        callback();
    }

    private static string Translate(string text)
    {
        return text.StartsWith(LocalizationExtension.NOT_TRANSLATED, StringComparison.Ordinal) ? text.Substring(1) : LanguageManager.Instance.GetTextValue(text);
    }
}
