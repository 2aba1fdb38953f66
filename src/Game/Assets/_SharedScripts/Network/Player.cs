/*
 * On becoming the local player it builds a User from username and starts its FlipChart controller,
 * then forwards ranking and confidence responses as Commands to the game state object.
 */
using UnityEngine;
using Mirror;

// A connected player: starts its FlipChart and hands its responses to the server.
public class Player : NetworkBehaviour
{
    public string username;
    public FlipChartController flipChartController;
    public User user;

    public override void OnStartLocalPlayer()
    {
        user = new User(username);
        flipChartController.Init(user);
        flipChartController.SetupPlayerReference(this);
        flipChartController.LoadStart();
    }

    public void LogRankingMessage(QuestionResponse response)
    {
        CmdLogRanking(response);
    }

    public void LogConfidenceMessage(ConfidenceResponse response)
    {
        CmdLogConfidence(response);
    }

    [Command]
    void CmdLogRanking(QuestionResponse response)
    {
        GetGameState().AddResponse(response);
    }

    [Command]
    void CmdLogConfidence(ConfidenceResponse response)
    {
        GetGameState().AddConfidence(response);
    }

    GameStateInterface GetGameState()
    {
        // Finds the game state by the name the network manager gives it, so that object must exist
        // and be active, since Find returns null otherwise.
        return GameObject.Find("GameStateInterface(Clone)").GetComponent<GameStateInterface>();
    }
}
