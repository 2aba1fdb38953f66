using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

// The session's data store: the page queue is read from a JSON file, and the game state
// of each session is written to <databaseFolder>/<sessionID>.json.
public class DatabaseAccessor : MonoBehaviour
{
    public string databaseFolder;
    public Question currentQuestion;

    // a repeated question is written as {"$ref": ...} to its first instance, so it is the same object.
    public PageQueue LoadPageQueue(string path)
    {
        PageQueue pageQueue = JsonConvert.DeserializeObject<PageQueue>(File.ReadAllText(path));
        currentQuestion = pageQueue.questions[0];
        return pageQueue;
    }

    public void UploadGameState(List<QuestionResponse> questionResponses, List<ConfidenceResponse> confidenceResponses, string sessionID)
    {
        Directory.CreateDirectory(databaseFolder);
        var gameState = new { sessionID, questionResponses, confidenceResponses };
        File.WriteAllText(Path.Combine(databaseFolder, sessionID + ".json"), JsonConvert.SerializeObject(gameState, Formatting.Indented));
    }
}
