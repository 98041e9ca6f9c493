namespace MelnoVo.Platforms;

public static class KeyboardHelper
{
    /// <summary>
    /// Treu el focus dels camps de la pàgina actual, i així s'amaga el teclat
    /// </summary>
    public static void HideKeyboard()
    {
        // Every Entry loses focus, nested ones included, not only the focused field.
        foreach (var entry in Shell.Current.CurrentPage.GetVisualTreeDescendants().OfType<Entry>())
        {
            entry.Unfocus();
        }
    }
}
