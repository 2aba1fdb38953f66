using UnityEngine;
using Mirror;

// The program's start on the server: creates the session's database and game state
// and hands the game state the page queue to play.
public class FlipChartNetworkManager : NetworkManager
{
    public string pageQueuePath;
    public string databaseFolder;

    public override void OnStartServer()
    {
        DatabaseAccessor database = new GameObject("DatabaseAccessor(Clone)").AddComponent<DatabaseAccessor>();
        database.databaseFolder = databaseFolder;
        PageQueue pageQueue = database.LoadPageQueue(pageQueuePath);

        GameStateInterface gameState = new GameObject("GameStateInterface(Clone)").AddComponent<GameStateInterface>();
        gameState.SetQuestionQueue(pageQueue);
    }
}
