// Stand-in for the UniClipboard plugin (the device's clipboard): the text is kept here.
public static class UniClipboard
{
    private static string text = "";

    public static void SetText(string str) { text = str ?? ""; }

    // The host reads the clipboard through it.
    public static string GetText() { return text; }
}
