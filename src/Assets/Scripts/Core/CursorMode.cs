/// <summary>
/// Two modes a cursor can be in: cursor or gantry.
/// </summary>
public enum CursorMode { cursor, gantry }
