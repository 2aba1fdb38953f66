using UnityEngine;
using TMPro;

// the round header, a card whose back shows the last round and front the current one.
public class RoundCounterController : MonoBehaviour
{
    public TMP_Text frontText;
    public TMP_Text backText;

    public void Init()
    {
        SetFrontText(0);
        SetBackText(0);
    }

    public void SetFrontText(int round)
    {
        frontText.text = "Round " + (round + 1);
    }

    public void SetBackText(int round)
    {
        backText.text = "Round " + (round + 1);
    }
}
