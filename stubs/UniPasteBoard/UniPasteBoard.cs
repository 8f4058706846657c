// Stand-in for UniPasteBoard (the device clipboard): keeps the copied string in memory.
public static class UniPasteBoard
{
    static string s_text = "";
    public static void SetClipBoardString(string text) { s_text = text ?? ""; }
    public static string GetClipBoardString() { return s_text; }
}
