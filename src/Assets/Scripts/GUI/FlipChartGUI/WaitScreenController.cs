/*
 * Shows how many more responses the page after the active one still needs, recounting every frame
 * until the game state moves on to that page.
 */
using UnityEngine;
using TMPro;

// shown while the next page waits for other players' responses.
public class WaitScreenController : MonoBehaviour
{
    public TMP_Text waitText;

    private GameStateInterface gameState;
    private int awaitedPage;

    public void SetActive(bool active, GameStateInterface gameState)
    {
        this.gameState = gameState;
        // Fixed when shown: with active page 3 it awaits page 4.
        awaitedPage = gameState.activePageID + 1;
        gameObject.SetActive(active);
    }

    void Update()
    {
        if (gameState.activePageID < awaitedPage)
        {
            UpdateWaitScreenText(gameState.minResponsesToNextRound - gameState.GetNumResponsesToPage(awaitedPage));
        }
    }

    public void UpdateWaitScreenText(int numResponsesNeeded)
    {
        waitText.text = string.Format("Waiting for {0} more responses", numResponsesNeeded);
    }
}
