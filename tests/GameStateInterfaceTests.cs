/*
 * Each test builds a fresh host with a DatabaseAccessor writing to its own temp folder and a
 * GameStateInterface given a three-page queue. It then feeds in rankings through AddResponse and
 * checks which page is active, the group ranking GetPageRanking returns, or the saved session
 * file. Tests run one at a time because they share the static Engine and server state that
 * StartServer resets.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mirror;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// the server's session state, driven as the server drives it: SetQuestionQueue, then players' responses.
public class GameStateInterfaceTests
{
    static readonly List<string> items = new List<string> { "A", "B", "C", "D" };
    /// <summary>
    /// A new folder for every test, as xUnit makes a new instance of the class for each one.
    /// </summary>
    readonly string databaseFolder = Path.Combine(Path.GetTempPath(), "flipchart-" + System.Guid.NewGuid());

    // pages: question 1 round 0, question 1 round 1, question 2 round 0; two responses a round
    GameStateInterface StartServer(AggregationMechanism mechanism, float clipping = 0)
    {
        Engine.Reset();
        // The base NetworkManager loads no page queue, so the accessor and game state are made
        // here under the names FlipChartNetworkManager gives them.
        new GameObject("NetworkManager").AddComponent<NetworkManager>().StartHost();
        new GameObject("DatabaseAccessor(Clone)").AddComponent<DatabaseAccessor>().databaseFolder = databaseFolder;
        GameStateInterface gameState = new GameObject("GameStateInterface(Clone)").AddComponent<GameStateInterface>();
        Question question = new Question { settings = new QuestionSettings { text = "Rank", objects = items, flipsPerRound = new List<int> { 3, 3 }, rankingType = "x" } };
        Question other = new Question { settings = new QuestionSettings { text = "Other", objects = items, flipsPerRound = new List<int> { 3 }, rankingType = "y" } };
        SessionSettings settings = new SessionSettings { responsesPerRound = 2, aggregationMechanism = mechanism, hyperswarmSize = 1, bootstrappingSamples = 2, clipping = clipping };
        // The first question appears twice as the same object, for its rounds 0 and 1.
        gameState.SetQuestionQueue(new PageQueue { settings = settings, questions = new List<Question> { question, question, other }, rounds = new List<int> { 0, 1, 0 } });
        // A short run of the frame loop after the queue is set, before any response comes in.
        Engine.Run(0.1f);
        return gameState;
    }

    static User Respond(GameStateInterface gameState, int page, params string[] ranking)
    {
        User user = new User("player");
        gameState.AddResponse(new QuestionResponse(page, user, new List<string>(ranking), items));
        return user;
    }

    [Fact]
    public void NextRoundOpensOnlyOnceEnoughResponsesCameIn()
    {
        GameStateInterface gameState = StartServer(AggregationMechanism.consensus);

        Respond(gameState, 0, "A", "B", "C", "D");
        Assert.Equal(0, gameState.activePageID);
        Respond(gameState, 0, "A", "B", "C", "D");
        // The second response to page 0 meets responsesPerRound and opens page 1.
        Assert.Equal(1, gameState.activePageID);
        // a round 0 page needs no responses
        Respond(gameState, 1, "A", "B", "C", "D");
        Assert.Equal(2, gameState.activePageID);
    }

    [Fact]
    public void ConsensusOrdersItemsByTheirSummedPlaces()
    {
        GameStateInterface gameState = StartServer(AggregationMechanism.consensus);

        // places summed: A 2, B 4, C 5, D 7
        Respond(gameState, 0, "B", "A", "C", "D");
        User user = Respond(gameState, 0, "A", "D", "B", "C");
        // This third response arrives after page 1 opened, yet the expected order needs all three
        // sums, lowest first; the first two alone would give A, B, D, C.
        Respond(gameState, 0, "C", "A", "B", "D");

        Assert.Equal(new List<string> { "A", "B", "C", "D" }, gameState.GetPageRanking(1, user));
    }

    [Theory]
    [InlineData(AggregationMechanism.hyperswarm)]
    [InlineData(AggregationMechanism.bootstrapping)]
    [InlineData(AggregationMechanism.probabilistic)]
    public void EveryMechanismKeepsARankingAllPlayersShare(AggregationMechanism mechanism)
    {
        GameStateInterface gameState = StartServer(mechanism);

        List<User> users = new List<User>();
        for (int i = 0; i < 3; i++)
        {
            // Three identical rankings, so every mechanism has only this order to draw on.
            users.Add(Respond(gameState, 0, "D", "B", "A", "C"));
        }

        foreach (User user in users)
        {
            // Each user gets the same ranking as the others.
            Assert.Equal(new List<string> { "D", "B", "A", "C" }, gameState.GetPageRanking(1, user));
        }
    }

    // bootstrapping with the requester's response the only one; probabilistic with both first places clipped
    [Theory]
    [InlineData(AggregationMechanism.bootstrapping, 0f, 1)]
    [InlineData(AggregationMechanism.probabilistic, 0.6f, 2)]
    public void AMechanismWithNoOtherRankingToDrawOnStillRanksEveryItem(AggregationMechanism mechanism, float clipping, int responses)
    {
        GameStateInterface gameState = StartServer(mechanism, clipping);

        User user = Respond(gameState, 0, "D", "B", "A", "C");
        if (responses > 1) Respond(gameState, 0, "A", "B", "C", "D");

        // Sorted before comparing, so the test checks only that the result holds each item exactly
        // once, not the order.
        Assert.Equal(items, gameState.GetPageRanking(1, user).OrderBy(o => o));
    }

    [Fact]
    public void EveryResponseAndConfidenceIsSavedInTheSessionFile()
    {
        GameStateInterface gameState = StartServer(AggregationMechanism.consensus);

        User user = Respond(gameState, 0, "C", "A", "B", "D");
        // The confidence comes between the two responses, and the file shows both responses saved
        // in arrival order.
        gameState.AddConfidence(new ConfidenceResponse(0, user, new List<float> { 0.75f }));
        Respond(gameState, 0, "B", "A", "C", "D");

        JObject saved = JObject.Parse(File.ReadAllText(Path.Combine(databaseFolder, gameState.sessionID + ".json")));
        Assert.Equal(new[] { "C", "A", "B", "D" }, saved["questionResponses"][0]["finalList"].ToObject<string[]>());
        Assert.Equal("B", (string)saved["questionResponses"][1]["finalList"][0]);
        // The confidence is tied to its user by the User's generated uniqueID.
        Assert.Equal(user.uniqueID, (string)saved["confidenceResponses"][0]["user"]["uniqueID"]);
        Assert.Equal(0.75f, (float)saved["confidenceResponses"][0]["confidences"][0]);
    }
}
