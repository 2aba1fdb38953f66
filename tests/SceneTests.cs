/*
 * Drives a Session with typed text commands and checks four things: the screen text it returns,
 * each player's tile order, the responses recorded on GameStateInterface, and the JSON file
 * written to the database folder. BeginRound and FinishRound chain clicks in the order the screens
 * allow them: join, show the animation, begin, get started, then submit and submit the confidence.
 * xUnit creates a new class instance for each test, so each test gets a fresh Session and its own
 * folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// each step of a session, played through the example's scene as a person plays it:
// the shipped session, two players A and B, commands as typed.
public class SceneTests
{
    /// <summary>
    /// A new Guid per instance keeps one test's saved session files apart from another's.
    /// </summary>
    readonly string databaseFolder = Path.Combine(Path.GetTempPath(), "flipchart-" + Guid.NewGuid());
    readonly Session session;
    readonly GameStateInterface gameState;

    public SceneTests()
    {
        session = new Session(Path.Combine(AppContext.BaseDirectory, "PageQueue.json"), databaseFolder);
        // Unity adds a (Clone) suffix to the name of an instantiated prefab copy, and this lookup
        // expects such a copy to exist once the Session is built.
        gameState = GameObject.Find("GameStateInterface(Clone)").GetComponent<GameStateInterface>();
    }

    // the screen after the last command
    string Run(params string[] commands)
    {
        // With no commands, null is returned.
        string screen = null;
        foreach (string command in commands)
        {
            // Only the last screen is kept, so tests that check an intermediate screen call Run
            // separately for it.
            screen = session.Execute(command);
        }
        return screen;
    }

    FlipChartController FlipChart(string name)
    {
        return session.players[name].flipChartController;
    }

    List<string> Tiles(string name)
    {
        return FlipChart(name).listController.GetCurrentOrder();
    }

    static int SecondsLeft(string screen)
    {
        // Takes the number before " seconds left"; a screen without that text makes the parse
        // fail.
        return int.Parse(Regex.Match(screen, @"(\d+) seconds left").Groups[1].Value);
    }

    void BeginRound(params string[] names)
    {
        foreach (string name in names)
        {
            // The order matters: begin stays disabled until the animation has run, and the list
            // stays locked until get-started.
            Run("join " + name, "click " + name + " show-animation", "click " + name + " begin", "click " + name + " get-started");
        }
    }

    string FinishRound(string name)
    {
        // The returned screen shows, for example, "Waiting for 1 more responses" while another
        // player is unfinished.
        return Run("click " + name + " submit", "click " + name + " submit-confidence");
    }

    [Fact]
    public void ServerStartsTheShippedSession()
    {
        Assert.Equal(4, gameState.numPages);
        // Pages alternate rounds 0 and 1 for question 0, then again for question 1.
        Assert.Equal(new[] { 0, 1, 0, 1 }, gameState.pageRounds);
        Assert.Equal(new[] { 0, 0, 1, 1 }, gameState.pageQuestionIDs);
    }

    [Fact]
    public void JoinShowsTheTutorialAndItsAnimation()
    {
        string screen = Run("join A");
        Assert.Contains("Example: rank these animals by size", screen);
        Assert.Contains("Click 'Show Animation' to see an example.", screen);
        Assert.Contains("[begin] (disabled)", screen);

        screen = Run("click A show-animation");
        Assert.Equal(FlipChart("A").exampleQuestionDesiredOrder, Tiles("A"));
        // The begin button losing its "(disabled)" mark means it is now enabled.
        Assert.Contains("   [begin]\n", screen);
    }

    [Fact]
    public void BeginLoadsPageOneAndGetStartedUnlocksIt()
    {
        string screen = Run("join A", "click A show-animation", "click A begin");
        Assert.Contains("Q1: Rank these cities by population", screen);
        Assert.Contains("Using no more than 3 moves", screen);
        // Both lists are sorted before comparing, so the check ignores the order the tiles start
        // in.
        Assert.Equal(gameState.pageSettings[0].objects.OrderBy(o => o), Tiles("A").OrderBy(o => o));
        Assert.Equal("The list is locked.\n", Run("drag A 1 2"));

        screen = Run("click A get-started");
        // The countdown has moved on between the get-started screen and the later show.
        Assert.True(SecondsLeft(Run("show A")) < SecondsLeft(screen));
        Assert.DoesNotContain("Using no more than", screen);
        Assert.NotEqual("The list is locked.\n", Run("drag A 1 2"));
    }

    [Fact]
    public void DragsWithinTheMovesLeftMoveTilesAndOthersAreRefused()
    {
        BeginRound("A");
        List<string> tiles = Tiles("A");

        // Drags are 1-based: tile 2 to slot 1 passes one tile and spends one of three moves.
        string screen = Run("drag A 2 1");
        Assert.Equal(tiles[1], Tiles("A")[0]);
        Assert.Contains("2 moves left", screen);

        List<string> before = Tiles("A");
        // Moving tile 5 to the front passes four tiles, which is more than the two moves left.
        screen = Run("drag A 5 1");
        Assert.Equal(before, Tiles("A"));
        Assert.Contains("Not enough moves left!", screen);
    }

    [Fact]
    public void SubmitSendsTheRankingAndTheConfidenceToTheServerAndDatabase()
    {
        BeginRound("A");
        Run("drag A 3 1");
        List<string> ranking = Tiles("A");

        string screen = Run("click A submit");
        Assert.Contains("How confident are you that " + ranking[0] + " is the most populous?", screen);
        Run("slide A 1 0.8", "click A submit-confidence");

        Assert.Equal(ranking, gameState.questionResponses.Single().finalList);
        Assert.Equal(0.8f, gameState.confidenceResponses.Single().confidences.Single());
        // The database file is named by the session ID inside the per-test folder.
        string saved = File.ReadAllText(Path.Combine(databaseFolder, gameState.sessionID + ".json"));
        Assert.Contains("\"" + ranking[0] + "\"", saved);
        Assert.Contains("0.8", saved);
    }

    [Fact]
    public void AnEarlyPlayerWaitsForTheOthersAndTheNextPageOpensByItself()
    {
        BeginRound("A", "B");

        Assert.Contains("Waiting for 1 more responses", FinishRound("A"));
        FinishRound("B");

        string screen = Run("show A");
        Assert.DoesNotContain("Waiting", screen);
        // Once both have submitted, page two (round 1) appears without any click.
        Assert.Contains("In Round 1 you created the above ranking.", screen);
    }

    [Fact]
    public void ANewRoundStartsFromTheOwnRankingAndShowsTheGroupRanking()
    {
        BeginRound("A", "B");
        Run("drag A 4 1");
        List<string> ownRanking = Tiles("A");
        FinishRound("A");
        FinishRound("B");

        // The new round keeps the player's own final order instead of resetting it.
        Assert.Equal(ownRanking, Tiles("A"));
        string screen = Run("click A show-group-ranking");
        Assert.Equal(gameState.pageRankings[0], Tiles("A"));
        Assert.Contains("   [get-started]\n", screen);
    }

    [Fact]
    public void WhenTheTimeRunsOutTheRankingIsSubmittedAndADragCancelled()
    {
        BeginRound("A");
        List<string> tiles = Tiles("A");
        var tile = FlipChart("A").listController.GetListElements()[0];
        // A drag is left open across the timeout.
        tile.BeginDrag();

        // Waiting out the time submits the current ranking; the later drop into slot 3 must not
        // reorder it.
        Run("wait 45");
        tile.EndDrag(3);

        Assert.Equal(tiles, gameState.questionResponses.Single().finalList);
        Assert.Equal(tiles, Tiles("A"));
        Assert.Contains("How confident are you", Run("show A"));
    }

    [Fact]
    public void AfterTheLastPageTheEndPanelShows()
    {
        BeginRound("A", "B");
        // Each of the four pages needs both players to submit before the next one opens.
        for (int page = 0; page < 4; page++)
        {
            FinishRound("A");
            FinishRound("B");
            Run("click A get-started", "click B get-started");
        }

        Assert.Equal("---- A ----\nThe session is over. Thank you for taking part!\n", Run("show A"));
        Assert.False(FlipChart("A").gameObject.activeSelf);
        // Four pages times two players gives eight responses.
        Assert.Equal(8, gameState.questionResponses.Count);
    }
}
