/*
 * Sets the top instruction text for each stage of a round: two fixed overview messages, a summary
 * of the polled round, a move-limit prompt for the Group Ranking, and a move-limit prompt for a
 * fresh list. SetPolledInstructions1 stores the available move count that SetPolledInstructions2
 * later prints, so it has to run first. ToggleInstructions shows or hides the whole object.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using System;

// this script manages text instructions displayed during a FlipChart round.
public class InstructionController : MonoBehaviour
{
    public TMP_Text topInstructionText;
    public ButtonController buttonController;

    public RectTransform flipChartScrollView;

    /// <summary>
    /// Stored by SetPolledInstructions1 and read by SetPolledInstructions2 when it builds its
    /// message.
    /// </summary>
    private int numFlipsAvailable;
    private int numFlipsMadeToUserRanking;

    public void Init()
    {
    }

    public void SetOverviewInstructions()
    {
        string message = "When using FlipChart your job is to create the best <b>ranking</b> you can by <b>dragging tiles</b> up and down. Click 'Show Animation' to see an example.";
        topInstructionText.text = message;
    }

    public void SetOverviewInstructions2()
    {
        string message = "There's a catch: you're only allowed a <b>limited number of moves</b> (as shown in blue) each round.\nThis means you must choose your moves carefully.";
        topInstructionText.text = message;
    }

    public void SetPolledInstructions1(int round, int responsesToLastRound, List<string> items, int numFlips, int flipsMadeToUserRanking)
    {
        numFlipsAvailable = numFlips;
        numFlipsMadeToUserRanking = flipsMadeToUserRanking;

        string message = String.Format("In <b>Round {0}</b> you created the above ranking. \n We combined <b>{1}</b> other users' rankings to create a Group Ranking.", round, responsesToLastRound);
        topInstructionText.text = message;
    }

    public void SetPolledInstructions2(int numMoves = -1)
    {
        // Only a positive count replaces the stored value. The default of -1, or 0, keeps the
        // figure from SetPolledInstructions1.
        if (numMoves > 0) { numFlipsMadeToUserRanking = numMoves; } // please don't judge me...

        // The singular is used only for exactly one, so 1 gives "1 move" and 0 gives "0 moves".
        string numFlipsAvailableString = numFlipsAvailable.ToString() + " " + (numFlipsAvailable != 1 ? "moves" : "move");

        string message = "Using no more than <b>" + numFlipsAvailableString + "</b>, optimize the order of the Group Ranking ranking above.";
        topInstructionText.text = message;
    }

    public void SetDefaultInstructions(int numFlips)
    {

        string message = string.Format("Using no more than <b>{0} moves</b>, optimize the order of this list.", numFlips);
        topInstructionText.text = message;
    }
    
    public void ToggleInstructions(bool show)
    {
        gameObject.SetActive(show);
    }
}
