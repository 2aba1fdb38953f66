using System.Collections.Generic;

public static class DebugLogUtils
{
    // one item a line
    public static string ListToItemizedString<T>(List<T> list)
    {
        return string.Join("\n", list);
    }
}
