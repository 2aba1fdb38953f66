/*
 * Starts a Mirror host whose network manager loads the page queue and database folder given to the
 * constructor. It then builds each joining player's FlipChart as a tree of GameObjects under an
 * object named after the player, and adds that tree as the player's connection. Execute turns a
 * typed line into a click, drag or slide on a named player's objects, runs the frame loop for 2 s
 * and prints that player's active tree as text. Buttons carry no handlers of their own: AddButton
 * stores each one's action in onClick, and Click runs it from there.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

// Unity's part of a FlipChart session, as its scene and inspector set it up: starts the host,
// builds each player's FlipChart with every reference set, and takes the players' clicks, drags
// and slides as typed commands, running the frame loop for 2 s after each.
public class Session
{
    /// <summary>
    /// Keyed by the name typed with join; every command except wait names its player as the second
    /// word and is looked up here.
    /// </summary>
    public readonly Dictionary<string, Player> players = new Dictionary<string, Player>();
    /// <summary>
    /// Filled only by AddButton, so a command can click only a button that was made through
    /// AddButton.
    /// </summary>
    private readonly Dictionary<Button, Action> onClick = new Dictionary<Button, Action>();

    public Session(string pageQueuePath, string databaseFolder)
    {
        Engine.Reset();
        new GameObject("Audio Source").AddComponent<AudioSource>();
        FlipChartNetworkManager manager = new GameObject("NetworkManager").AddComponent<FlipChartNetworkManager>();
        // Both fields are set before StartHost because FlipChartNetworkManager.OnStartServer reads
        // them to load the page queue and to set the database folder.
        manager.pageQueuePath = pageQueuePath;
        manager.databaseFolder = databaseFolder;
        manager.StartHost();
    }

    // the scene builder: a player's FlipChart as the scene holds it, then the player's connection.
    public Player Join(string name)
    {
        GameObject root = new GameObject(name);
        FlipChartController flipChart = Child<FlipChartController>(root, "FlipChart");
        GameObject chart = flipChart.gameObject;
        chart.AddComponent<Animator>();
        flipChart.flipSound = new AudioClip { name = "flip" };
        flipChart.exampleQuestion = new QuestionSettings
        {
            text = "Example: rank these animals by size, largest first.",
            objects = new List<string> { "Cat", "Elephant", "Mouse", "Horse" },
            flipsPerRound = new List<int> { 3 },
            rankingType = "large"
        };
        flipChart.exampleQuestionDesiredOrder = new List<string> { "Elephant", "Horse", "Cat", "Mouse" };

        RoundCounterController roundCounter = Child<RoundCounterController>(chart, "Round Counter");
        roundCounter.frontText = Child<TextMeshProUGUI>(roundCounter.gameObject, "Front");
        roundCounter.backText = Child<TextMeshProUGUI>(roundCounter.gameObject, "Back");
        flipChart.progressBar = Child<ProgressBarController>(chart, "Progress Bar");
        // ProgressBarController.Init and UpdateProgress write maxValue and value on this slider.
        flipChart.progressBar.slider = flipChart.progressBar.gameObject.AddComponent<Slider>();
        flipChart.questionFrontText = Child<TextMeshProUGUI>(chart, "Question");
        flipChart.questionBackText = Child<TextMeshProUGUI>(chart, "Question Back");

        ButtonController buttons = chart.AddComponent<ButtonController>();
        flipChart.buttonController = buttons;
        InstructionController instructions = Child<InstructionController>(chart, "Instructions");
        instructions.topInstructionText = Child<TextMeshProUGUI>(instructions.gameObject, "Instruction Text");
        instructions.buttonController = buttons;
        GameObject tutorial = Child(instructions.gameObject, "Tutorial");
        GameObject roundButtons = Child(instructions.gameObject, "Round Buttons");
        // Hidden until the begin action swaps the groups; Print skips inactive objects along with
        // their children, and GetComponentsInChildren leaves inactive ones out by default, so
        // neither round button can be seen or clicked before then.
        roundButtons.SetActive(false);
        AddButton(tutorial, "show-animation", flipChart.ShowExampleReorder);
        // the Begin animation takes the tutorial's buttons away
        buttons.beginButton = AddButton(tutorial, "begin", () => { flipChart.LoadQuestion(0); tutorial.SetActive(false); roundButtons.SetActive(true); });
        AddButton(roundButtons, "show-group-ranking", flipChart.ShowGroupRanking);
        buttons.getStartedButton = AddButton(roundButtons, "get-started", flipChart.GetStartedOnNewRound);

        GameObject scrollView = Child(chart, "Scroll View");
        scrollView.AddComponent<ScrollRect>();
        ReorderableList list = scrollView.AddComponent<ReorderableList>();
        // ListController makes each tile a child of Content and reads the tiles back from its
        // children, so a tile's place in a drag command is its child index plus one.
        list.Content = (RectTransform)Child(scrollView, "Content").transform;
        flipChart.scrollViewTransform = scrollView.transform;
        instructions.flipChartScrollView = (RectTransform)scrollView.transform;
        flipChart.listController = scrollView.AddComponent<ListController>();
        flipChart.listController.reorderableList = list;
        flipChart.arrowCounter = Child<CounterController>(chart, "Moves Counter");
        flipChart.arrowCounter.counterText = flipChart.arrowCounter.gameObject.AddComponent<TextMeshProUGUI>();
        flipChart.listController.counter = flipChart.arrowCounter;
        flipChart.groupCursor = Child<GroupCursorController>(chart, "Group Cursor");

        GameObject timerPanel = Child(chart, "Timer Panel");
        flipChart.timer = Child<TimerController>(timerPanel, "Timer");
        flipChart.timer.timerText = flipChart.timer.gameObject.AddComponent<TextMeshProUGUI>();
        buttons.submitButton = AddButton(timerPanel, "submit", flipChart.SubmitRanking);

        flipChart.waitScreen = Child<WaitScreenController>(chart, "Wait Screen");
        flipChart.waitScreen.waitText = flipChart.waitScreen.gameObject.AddComponent<TextMeshProUGUI>();
        flipChart.followUpScreen = Child<FollowUpScreenController>(chart, "Follow Up Screen");
        flipChart.followUpScreen.questionText = Child<TextMeshProUGUI>(flipChart.followUpScreen.gameObject, "Follow Up Question");
        AddButton(flipChart.followUpScreen.gameObject, "submit-confidence", flipChart.SubmitConfidencePage);
        // Its sliders and submit-confidence button stay hidden until the follow-up screen is set
        // active again.
        flipChart.followUpScreen.gameObject.SetActive(false);
        flipChart.newRoundScreen = Child<NewRoundScreenController>(chart, "New Round Screen");
        flipChart.glassPane = Child<GlassPaneController>(chart, "Glass Pane");
        flipChart.disableUIScreen = Child(chart, "Disable UI Screen");

        flipChart.endPanel = Child(root, "End Panel");
        flipChart.endPanel.AddComponent<TextMeshProUGUI>().text = "The session is over. Thank you for taking part!";
        flipChart.endPanel.SetActive(false);

        Player player = root.AddComponent<Player>();
        player.username = name;
        player.flipChartController = flipChart;
        // Stored before the connection is made, so players.Count gives the new connection's id:
        // the first player gets 1, the second 2.
        players[name] = player;
        NetworkServer.AddPlayerForConnection(new NetworkConnectionToClient(players.Count), root);
        return player;
    }

    private static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        return child;
    }

    private static T Child<T>(GameObject parent, string name) where T : Component, new()
    {
        return Child(parent, name).AddComponent<T>();
    }

    private Button AddButton(GameObject parent, string name, Action action)
    {
        Button button = Child<Button>(parent, name);
        onClick[button] = action;
        return button;
    }

    // runs a command, then the frame loop for 2 s; returns the player's screen, or a one-line message.
    public string Execute(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Only an exact two-word wait with an invariant-culture number advances time without
        // printing a screen; 'wait x' fails TryParse and goes on as a player command, answering
        // 'No player named x', or 'Unknown command' if a player x exists.
        if (words.Length == 2 && words[0] == "wait" && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds))
        {
            Engine.Run(seconds);
            return "";
        }
        // An empty line or a single word ends here, before words[1] is read.
        if (words.Length < 2)
        {
            return "Unknown command: " + line + "\n";
        }
        if (words[0] == "join" && words.Length == 2)
        {
            // A repeated name is refused here, so Join never replaces a player in the map.
            if (players.ContainsKey(words[1]))
            {
                return words[1] + " has joined already.\n";
            }
            Join(words[1]);
        }
        else if (!players.TryGetValue(words[1], out Player player))
        {
            return "No player named " + words[1] + "\n";
        }
        else
        {
            // Each helper returns null on success or a message; show changes nothing and only
            // falls through to the frame loop and the screen.
            string mistake = (words[0], words.Length) switch
            {
                ("click", 3) => Click(player, words[2]),
                ("drag", 4) => Drag(player, words[2], words[3]),
                ("slide", 4) => Slide(player, words[2], words[3]),
                ("show", 2) => null,
                _ => "Unknown command: " + line
            };
            // A rejected command returns before Engine.Run, so it lets no time pass.
            if (mistake != null)
            {
                return mistake + "\n";
            }
        }
        Engine.Run(2);
        return Screen(players[words[1]]);
    }

    private string Click(Player player, string buttonName)
    {
        // Only the first button with that name is used; a disabled one is reported the same as a
        // missing one.
        Button button = player.GetComponentsInChildren<Button>().FirstOrDefault(b => b.gameObject.name == buttonName);
        if (button == null || !button.interactable)
        {
            return "There is no button " + buttonName + " to click now.";
        }
        onClick[button]();
        return null;
    }

    private string Drag(Player player, string from, string to)
    {
        List<ReorderableListElement> tiles = player.flipChartController.listController.GetListElements();
        // Places are 1-based and both must lie within the tile count: with four tiles 'drag NAME 4
        // 1' moves the bottom tile to the top, while 0 or 5 is refused.
        if (!int.TryParse(from, out int fromPlace) || !int.TryParse(to, out int toPlace) || fromPlace < 1 || toPlace < 1 || fromPlace > tiles.Count || toPlace > tiles.Count)
        {
            return "Places go from 1 to " + tiles.Count + ".";
        }
        // BeginDrag returns false while the list is not draggable, which LoadNewList sets for each
        // newly loaded list.
        if (!tiles[fromPlace - 1].BeginDrag())
        {
            return "The list is locked.";
        }
        // EndDrag moves the tile and fires OnElementDropped, where ListController may move it back
        // if the round's moves run out.
        tiles[fromPlace - 1].EndDrag(toPlace - 1);
        return null;
    }

    private string Slide(Player player, string number, string value)
    {
        // Only sliders on active objects are found, so while the follow-up screen is hidden the
        // range reads 1 to 0 and every slide is refused.
        Slider[] sliders = player.flipChartController.followUpScreen.GetComponentsInChildren<Slider>();
        if (!int.TryParse(number, out int n) || n < 1 || n > sliders.Length || !float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float v) || v < 0 || v > 1)
        {
            return "Sliders go from 1 to " + sliders.Length + ", values from 0 to 1.";
        }
        sliders[n - 1].value = v;
        return null;
    }

    // every active text, the tiles in order, sliders and buttons
    private string Screen(Player player)
    {
        StringBuilder screen = new StringBuilder("---- " + player.username + " ----\n");
        Print(player.transform, screen);
        return screen.ToString();
    }

    private static void Print(Transform t, StringBuilder screen)
    {
        GameObject o = t.gameObject;
        // activeSelf checks only this object's own flag, but returning before the child loop hides
        // the whole subtree of an inactive object.
        if (!o.activeSelf) return;

        TMP_Text text = o.GetComponent<TMP_Text>();
        // The lazy match removes each tag on its own: '<b>Cat</b> (3)' becomes 'Cat (3)', where a
        // greedy match would cut from the first '<' to the last '>'.
        string shown = text == null ? "" : Regex.Replace(text.text, "<.*?>", "");
        if (o.GetComponent<ReorderableListElement>() != null)
        {
            screen.AppendLine("   " + (t.GetSiblingIndex() + 1) + ". " + shown);
        }
        else if (shown != "")
        {
            screen.AppendLine(shown);
        }
        Slider slider = o.GetComponent<Slider>();
        if (slider != null)
        {
            // For example '<Confidence 1: 0.75 of 1>' for the first confidence slider.
            screen.AppendLine("   <" + o.name + ": " + slider.value.ToString(CultureInfo.InvariantCulture) + " of " + slider.maxValue + ">");
        }
        Button button = o.GetComponent<Button>();
        if (button != null)
        {
            screen.AppendLine("   [" + o.name + "]" + (button.interactable ? "" : " (disabled)"));
        }
        for (int i = 0; i < t.childCount; i++)
        {
            Print(t.GetChild(i), screen);
        }
    }
}
