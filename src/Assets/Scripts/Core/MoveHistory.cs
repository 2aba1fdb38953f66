using System.Collections.Generic;

// The orders of a round's list, the first one the order as loaded.
public class MoveHistory
{
    private readonly List<List<string>> moves = new List<List<string>>();

    public MoveHistory(List<string> loadedOrder)
    {
        AddMove(loadedOrder);
    }

    public void AddMove(List<string> order)
    {
        moves.Add(new List<string>(order));
    }

    public List<string> GetCurrentMove()
    {
        return moves[moves.Count - 1];
    }

    public List<List<string>> GetMoveHistory()
    {
        return moves;
    }
}
