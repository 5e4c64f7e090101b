/*
 * Holds at most one popup as static state. Show resolves the title, lines and button labels
 * through the Strings table into one text line and stores the buttons and callbacks; Press runs a
 * button's callback and closes the popup. While it shows, LevelElement and RollingBackground stop
 * moving.
 */
using System.Collections.Generic;
using UnityEngine;

public static class PopupManager
{
    public delegate void PopupCallback();

    public enum PopupType
    {
        Disabled,
        ThisOrNext
    }

    private static Dictionary<string, string> s_strings;
    private static string s_text;
    private static string[] s_buttons;
    private static PopupCallback[] s_callbacks;
    private static PopupType s_type;

    public static bool IsShowing()
    {
        return s_buttons != null;
    }

    public static void Show(string title, object[] lines, string[] buttons, PopupCallback[] callbacks, int defaultButton, PopupType type)
    {
        s_text = Resolve(title);
        foreach (object line in lines)
        {
            string text = Resolve(line.ToString());
            if (text.Length > 0)
            {
                // Lines that resolve to empty are left out, so title Oops, lines "" and No, and
                // button OK give "Oops / No [OK]".
                s_text += " / " + text;
            }
        }
        foreach (string button in buttons)
        {
            s_text += " [" + Resolve(button) + "]";
        }
        s_buttons = buttons;
        s_callbacks = callbacks;
        s_type = type;
    }

    public static string GetTexts()
    {
        return IsShowing() ? s_text : string.Empty;
    }

    public static void Press(int index)
    {
        // A Disabled popup, or an index out of range, ignores the press and stays open.
        if (!IsShowing() || s_type == PopupType.Disabled || index < 0 || index >= s_buttons.Length)
        {
            return;
        }
        PopupCallback callback = s_callbacks != null && index < s_callbacks.Length ? s_callbacks[index] : null;
        // The popup is closed before the callback runs, so a callback may Show a new popup that
        // then stays open.
        s_buttons = null;
        s_callbacks = null;
        callback?.Invoke();
    }

    private static string Resolve(string text)
    {
        // A NOT_KEY prefix marks literal text. Otherwise the Strings table, loaded once, is
        // consulted, and unknown keys show as they are.
        if (text.Length > 0 && text[0] == Extensions.NOT_KEY)
        {
            return text.Substring(1);
        }
        if (s_strings == null)
        {
            s_strings = Resources.Load<TextAsset>("Strings").ToPairs();
        }
        string value;
        return s_strings.TryGetValue(text, out value) ? value : text;
    }
}
