using UnityEngine;
using TMPro;

// the moves counter: the moves a round allows, shown only when moves are limited.
public class CounterController : MonoBehaviour
{
    public TMP_Text counterText;
    public int numFlips;

    public void Init(int numFlips, bool useFlips)
    {
        this.numFlips = numFlips;
        gameObject.SetActive(useFlips);
        ShowMovesLeft(numFlips, false);
    }

    public void ShowMovesLeft(int movesLeft, bool warn)
    {
        counterText.text = string.Format("{0} {1} left", movesLeft, movesLeft != 1 ? "moves" : "move") + (warn ? "\nNot enough moves left!" : "");
    }
}
