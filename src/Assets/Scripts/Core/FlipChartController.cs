using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using TMPro;

//---------------------------------------------------------------------------
// FlipChartController.cs
// Orchestrates a "round" of FlipChart. Loads questions in order specified in gamestate.
//---------------------------------------------------------------------------

// OVERVIEW:
//---------------------------------------------------------------------------
// creates: responses
//      QuestionResponse: the user's ranking submitted for a question.
//      ConfidenceResponse: submitted after a QuestionResponse when a follow-up question is enabled.
//

// calls: PLAYER
//      player.LogRankingMessage(questionResponse)
//      player.LogConfidenceMessage(confidenceResponse)
//

// eng_note:  there are some undesirable dependencies here, e.g. the page object references UI
// elements of ListController and GroupCursor.
public class FlipChartController : MonoBehaviour
{
    // references to things passed to dynamically generated Page
    [SerializeField] private int currentPage = -1;
    /// <summary>
    /// Indexed by question ID, not page index. It holds the user's latest ranking for each question
    /// so a later round of the same question can start from it.
    /// </summary>
    private List<List<string>> lastResponsesToQuestions = new List<List<string>>();

    [Header("Object References")]
    public Question currentQuestion;
    /// <summary>
    /// Assigned by reference from lastResponsesToQuestions, so it is the same list that
    /// SubmitRanking stored.
    /// </summary>
    private List<string> userResponsesToLastRound;
    private List<string> newPageOrder;

    // references to things associated with other object
    [Header("In Game References")]
    private RoundCounterController counterController;
    private InstructionController instructionController;

    // these, I think, are DONE to the page after creation.
    public GameStateInterface gameState;
    public DatabaseAccessor database;
    public Player player;
    public User user;
    public Color background;

    // references to things manually set in the Unity Editor
    // presets
    [Header("Preset References")]
    public bool useFlipsByDefault = false;
    public List<string> exampleQuestionDesiredOrder;
    public QuestionSettings exampleQuestion;

    // Direct prefab children
    public ListController listController;
    public CounterController arrowCounter;
    public TimerController timer;

    public TMP_Text questionFrontText;
    public TMP_Text questionBackText;

    public GameObject endPanel;
    public WaitScreenController waitScreen;
    public Transform scrollViewTransform;
    public ButtonController buttonController;
    public NewRoundScreenController newRoundScreen;
    public GroupCursorController groupCursor;
    public GameObject disableUIScreen;
    public FollowUpScreenController followUpScreen;

    private Animator animator;
    public AudioClip flipSound;
    private AudioSource audioSource;

    public GlassPaneController glassPane;
    public ProgressBarController progressBar;
    //---------------------------------------------------------------------------
    //  INITIALIZATION METHODS. Must be called before Game can function.
    //---------------------------------------------------------------------------

    public void Init(User u) // NEW
    {
        // The child controllers are initialised here, before any page or instruction text is set
        // through them.
        user = u;
        counterController = GetComponentInChildren<RoundCounterController>();
        counterController.Init();
        instructionController = GetComponentInChildren<InstructionController>();
        instructionController.Init();
        // GameObject.Find matches the exact name the instantiated object gets by default, and it
        // only finds active objects. If the object is renamed or inactive, Find returns null and
        // GetComponent throws.
        gameState = GameObject.Find("GameStateInterface(Clone)").GetComponent<GameStateInterface>();
        animator = GetComponent<Animator>();

        waitScreen.gameObject.SetActive(false);
        // This also depends on an active object with this exact name.
        audioSource = GameObject.Find("Audio Source").GetComponent<AudioSource>();
    }

    void Update()
    {
        // Continuously polls until further responses are no longer required
        if (waitScreen.gameObject.activeSelf)
        {
            // This keeps polling only while the wait screen is shown. The waiting flag is cleared
            // before LoadNextPage hides that screen.
            if (NextPageReady())
            {
                animator.SetBool("Waiting For Responses", false);
                LoadNextPage(); ;
            }
        }
        
        // Runs timer, and if, then forces submission of a ranking.
        if (timer.IsFinished())
        {
            // The timer is stopped here and again inside SubmitRanking, which also serves the
            // manual submit path.
            timer.Stop();
            SubmitRanking();
        }
    }

    public void SetupPlayerReference(Player p) // NEW
    {
        player = p;
    }

    public async void LoadStart()
    {
        listController.Init(exampleQuestion.objects, false, useFlipsByDefault);
        arrowCounter.Init(exampleQuestion.flipsPerRound[0], false);

        // Starting at -1 means the first LoadNextPage increment lands on page 0.
        currentPage = -1;
        timer.Init(1, true);


        SetInstructionView();
        scrollViewTransform.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -500); // magic number... 
        questionFrontText.text = exampleQuestion.text;

        counterController.frontText.text = "Example Question";
        instructionController.SetOverviewInstructions();
        buttonController.DisableAllButtons();
        scrollViewTransform.GetComponent<ScrollRect>().enabled = false;
        await AwaitSeconds(0.5f);
    }

    public void ShowExampleReorder()
    {
        groupCursor.SetMode(CursorMode.cursor);
        groupCursor.DemonstrateReorder(listController.GetListElements(), exampleQuestion.objects, exampleQuestionDesiredOrder, buttonController.beginButton, animator);
        instructionController.SetOverviewInstructions2();
        animator.SetTrigger("Animate");
    }

    public async void LoadQuestion(int pageID)
    {
        animator.SetTrigger("Begin");
        // Scrolling stays disabled and no list is loaded until this delay after the Begin trigger
        // has elapsed.
        await AwaitSeconds(1.75f);
        scrollViewTransform.GetComponent<ScrollRect>().enabled = true;

        listController.Init(gameState.pageRankings[pageID], gameState.showPoints, gameState.sessionSettings.useFlips);
        arrowCounter.Init(gameState.GetPageFlips(pageID), gameState.sessionSettings.useFlips);

        // LoadNextPage increments before using currentPage. So with pageID 3 this becomes 2, and
        // the page that loads is 3.
        currentPage = pageID - 1; // hack?
        LoadNextPage();
    }

    //---------------------------------------------------------------------------
    // Primary Methods
    //---------------------------------------------------------------------------
    // Fisher-Yates shuffle with the option to specify a maximum movement allowed per element.
    // (maximum movement of 0 will not randomize list order)
    public List<string> RandomizeOrder(List<string> elementOrder, int maxMovement)
    {
        // The input is copied, so elementOrder is never modified. An empty input gives an empty
        // result.
        List<string> outOrder = new List<string>();
        List<string> workingOrder = new List<string>(elementOrder);

        int numElements = workingOrder.Count;
        for (int i = 0; i < numElements; i++)
        {
            // The integer Random.Range excludes its upper bound, so each pick is one of the first
            // min(maxMovement, remaining) elements. With maxMovement 0 or 1 it always takes index
            // 0 and keeps the order. With 2 it picks one of the first two remaining elements each
            // step.
            int randomIndex = UnityEngine.Random.Range(0, Mathf.Min(maxMovement, numElements - i));
            outOrder.Add(workingOrder[randomIndex]);
            workingOrder.RemoveAt(randomIndex);
        }

        return outOrder;
    }

    // ugh naming
    private void FinishQuestion()
    {
        Debug.Log("Ranking Logged.");
        // The end check comes first, so a finished game never enters the wait screen.
        if (gameState.IsFinished(currentPage))
        {
            LoadEndScreen();
        }
        else if (NextPageReady())
        {
            LoadNextPage();
        }
        else
        {
            EnterWaitScreen();
        }
    }

    public async void SubmitConfidencePage()
    {
        List<float> confidences = followUpScreen.GetResponses();
        ConfidenceResponse response = new ConfidenceResponse(currentPage, user, confidences);
        player.LogConfidenceMessage(response);

        animator.SetTrigger("Submit Confidence");
        await AwaitSeconds(1);
        // The follow-up panel is hidden only after FinishQuestion, which may already have loaded
        // the next page or the wait screen.
        FinishQuestion();
        followUpScreen.gameObject.SetActive(false);
    }

    // called when timer finishes, or when ranking is manually submitted
    public void SubmitRanking()
    {
        timer.Stop();

        // Any drag in progress is cancelled before the current move is read below.
        foreach (ReorderableListElement r in transform.GetComponentsInChildren<ReorderableListElement>())
        {
            r.MaybeCancelDrag(); // silly hacky fix. 
        }
        listController.LogMoveNextFrame(); // kick it down the road.
        List<string> userRanking = listController.moveHistory.GetCurrentMove();

        // Log ranking as most recent vote to current qID
        while (lastResponsesToQuestions.Count <= gameState.pageQuestionIDs[currentPage])
        {
            lastResponsesToQuestions.Add(new List<string>());
        }

        Debug.Log(string.Format("Submitting User Ranking: {0}, {1}, {2}", user.username, lastResponsesToQuestions.Count, gameState.pageQuestionIDs[currentPage]));
        lastResponsesToQuestions[gameState.pageQuestionIDs[currentPage]] = userRanking;

        // This needs the move history to have at least one entry, since index 0 is read.
        QuestionResponse questionResponse = new QuestionResponse(currentPage, user, userRanking, listController.moveHistory.GetMoveHistory()[0]);
        player.LogRankingMessage(questionResponse);

        // trigger animations
        
        animator.SetInteger("Follow Up Question Type", (int)gameState.sessionSettings.followUpQuestion);
        // Both parameters are set before the trigger so the transition it starts can read them.
        animator.SetBool("Show Confidence Question", gameState.sessionSettings.followUpQuestion != FollowUpQuestionType.none);
        animator.SetTrigger("Submit Ranking");


        // activate UI confidence scale if requested. Complete confidence question first
        if (gameState.sessionSettings.followUpQuestion == FollowUpQuestionType.none)
        {
            FinishQuestion();
        }
        else
        {
            followUpScreen.gameObject.SetActive(true);
            Debug.Log("Played Reset");
            if (gameState.sessionSettings.followUpQuestion == FollowUpQuestionType.top)
            {
                // Assumes the ranking has at least one element.
                followUpScreen.EnableTopQuestion(userRanking[0], gameState.pageSettings[currentPage].rankingType);
            }
            else if (gameState.sessionSettings.followUpQuestion == FollowUpQuestionType.topBot)
            {
                // For a single-element ranking, the same item is passed as both top and bottom.
                followUpScreen.EnableTopAndBotQuestion(userRanking[0], userRanking[userRanking.Count-1], gameState.pageSettings[currentPage].rankingType);
            }
            else if (gameState.sessionSettings.followUpQuestion == FollowUpQuestionType.scaledRanking)
            {
                followUpScreen.EnableScaledRanking(userRanking);
            }
        }
    }

    public void LoadConfidenceQuestion()
    {

    }

    //---------------------------------------------------------------------------
    // SECONDARY FUNCTIONS
    //---------------------------------------------------------------------------

    // CALLED BY:
    //      Update()
    private bool NextPageReady()
    {
        // A page is ready once the game state's active page is ahead of the page shown locally.
        return gameState.activePageID > currentPage;
    }

    private void EnterWaitScreen()
    {
        animator.SetBool("Waiting For Responses", true);
        timer.Stop();

        waitScreen.SetActive(true, gameState);
        // Counts responses to the page after the active one. The text shows how many more are
        // needed to reach minResponsesToNextRound.
        int numResponses = gameState.GetNumResponsesToPage(gameState.activePageID + 1);
        waitScreen.UpdateWaitScreenText(gameState.minResponsesToNextRound - numResponses);
    }

    private void LoadEndScreen()
    {
        endPanel.SetActive(true);
        // Deactivating this object also stops Update, so no further polling or timer checks run.
        gameObject.SetActive(false);
    }

    private IEnumerator AwaitSeconds(float time)
    {
        yield return new WaitForSeconds(time);
    }

    private void SetQuestionAndCounterTexts()
    {
        buttonController.DisableAllButtons();
        questionFrontText.text = string.Format("Q{0}: {1}", gameState.pageQuestionIDs[currentPage] + 1, gameState.pageSettings[currentPage].text);
        // Reads the previous page, so this must only run with currentPage >= 1. SetPageContext
        // guarantees that.
        if (gameState.pageRounds[currentPage - 1] != gameState.pageRounds[currentPage])
        {
            
            counterController.SetBackText(gameState.pageRounds[currentPage - 1]);
            counterController.SetFrontText(gameState.pageRounds[currentPage]);

        }
    }

    private void UpdatePageVariables()
    {
        // load the newly * ranking
        // Update round tracking header
        // Load new User Responses to Last Round's question (if last page had one).
        newPageOrder = gameState.GetPageRanking(currentPage, user);
        // Later rounds start from the user's own last answer to this question. That answer must
        // have been logged by SubmitRanking on an earlier page, or this index is out of range or
        // gives an empty padding list.
        if (gameState.pageRounds[currentPage] > 0)
        {
            userResponsesToLastRound = lastResponsesToQuestions[gameState.pageQuestionIDs[currentPage]];
        }

        animator.SetInteger("Round ID", gameState.pageRounds[currentPage]);
    }

    private async void SetPageContext()
    {
        if (currentPage > 0)
        {
            if (gameState.pageRounds[currentPage] != gameState.pageRounds[currentPage - 1])
            {
                animator.SetTrigger("Show New Round");
            }

            SetQuestionAndCounterTexts();
        }
        else
        {
            // The progress bar is only initialised on page 0; later pages just update it.
            progressBar.Init(gameState.pageSettings.Count); 
            questionFrontText.text = string.Format("Q{0}: {1}", gameState.pageQuestionIDs[currentPage] + 1, gameState.pageSettings[currentPage].text);
            counterController.SetFrontText(gameState.pageRounds[currentPage]);
        }
        progressBar.UpdateProgress(currentPage);

        SetInstructionsPage1();
        
        // The timer is restarted for every page, including the first.
        timer.Init(gameState.maxTime, true);
        timer.UpdateDisplay();

        // turn off the wait screen
        waitScreen.gameObject.SetActive(false);
    }

    private void SetFlipChartContext()
    {
        arrowCounter.Init(gameState.GetPageFlips(currentPage), gameState.sessionSettings.useFlips);

        // If not the first round, enable polling mode. The user must first reorder the presented polled ranking.
        // If no more responses are available, continue and enable default mode where user makes there own ranking.
        if (gameState.pageRounds[currentPage] > 0)
        {
            // The list starts as the user's previous ranking; AnimateRoundTransition then moves it
            // to the group order in newPageOrder.
            listController.LoadNewList(userResponsesToLastRound, gameState.showPoints); // no going back to the user's old response
        }
        else
        {
            listController.LoadNewList(newPageOrder, gameState.showPoints);
        }

    }

    private async void LoadNextPage()
    {
        currentPage++;

        // This runs first because the steps after it read newPageOrder and
        // userResponsesToLastRound.
        UpdatePageVariables();

        SetPageContext();

        SetFlipChartContext();

    }


    public void AnimateRoundTransition()
    {
        // Round 0 has no earlier ranking to animate from.
        if (gameState.pageRounds[currentPage] == 0) { return; }

        timer.Pause(true);
        scrollViewTransform.GetComponent<ScrollRect>().enabled = false;
        // The flip limit is lifted while the cursor reorders the list and restored in
        // GetStartedOnNewRound.
        listController.enforceFlipLimit = false;
        List<ReorderableListElement> listElements = listController.GetListElements(); // eh, this is a little messy... maybe could be cleaned up?

        // reorder list with visual cues
        groupCursor.SetMode(CursorMode.gantry);
        groupCursor.ReorderList(listElements, userResponsesToLastRound, newPageOrder, buttonController.getStartedButton, animator, 1f);
        buttonController.getStartedButton.interactable = false;
    }

    // Make list interactable and animate off-screen
    // DEPENDS ON ASYNC PATH ENDING: recall that this method is indirectly called from ReorderList() asynchronously.
    public void ShowGroupRanking()
    {
        animator.SetTrigger("Show Group Ranking");
        AnimateRoundTransition();

        if (gameState.sessionSettings.useFlips)
        {
            // -1 leaves the move count stored by SetPolledInstructions1 unchanged.
            instructionController.SetPolledInstructions2(-1);
        }
        else
        {
            // Integer division of the trajectory length minus two by waypointsPerMove. For
            // example, 11 waypoints with 3 per move gives 9 / 3 = 3.
            instructionController.SetPolledInstructions2((groupCursor.trajectoryQueue.trajectory.Count - 2) / GroupCursorController.waypointsPerMove);
        }
    }

    // in the process of clearing things up!
    public void GetStartedOnNewRound()
    {
        // list controller
        listController.enforceFlipLimit = true; // wooo
        // Reloads the list in its current order rather than the page's stored order.
        listController.LoadNewList(listController.GetCurrentOrder(), gameState.showPoints); // un-grey out the elements
        listController.UpdateFlipCount(false); // set to false to disable warning message on first flip...

        //      re-enabling UI Screens and whatnot
        timer.transform.parent.gameObject.SetActive(true);
        scrollViewTransform.GetComponent<ScrollRect>().enabled = true;
        scrollViewTransform.GetComponent<ReorderableList>().IsDraggable = true;
        animator.SetTrigger("Expand");

        buttonController.EnableControlButtons();
        timer.Init(gameState.maxTime, false);
        instructionController.ToggleInstructions(false);
        disableUIScreen.SetActive(false);
    }

    public void SetInstructionView()
    {
        // make sure theres space for instructions by disabling UI and increasing list size
        timer.transform.parent.gameObject.SetActive(false);
        instructionController.ToggleInstructions(true);
    }

    // user was previously doing their own thing, but now we're connecting them to the group.
    // tell them what the polled ranking was, how many other rankings got combined in the polled ranking
    // and their current ranking, and how many flips were made on the previous ranking.
    public void SetInstructionsPage1()
    {
        SetInstructionView();
        if (gameState.pageRounds[currentPage] > 0)
        {

            // Counts the flips between the user's previous answer and the group ranking.
            int userFlips = ListController.CalculateFlips(userResponsesToLastRound, newPageOrder); // Number of flips made by the user's ranking to the group ranking
            string debugString = "USER RANKING OLD: "; foreach (string s in userResponsesToLastRound) { debugString += "\n   " + s;} debugString += "\n\n New: ";
            foreach (string s in newPageOrder) { debugString += "\n   " + s;}  debugString += String.Format("\n\n num Flips total: {0}", userFlips);
            Debug.Log(debugString);
            
            instructionController.SetPolledInstructions1(gameState.pageRounds[currentPage], gameState.GetNumResponsesInAggregation(currentPage), newPageOrder, gameState.GetPageFlips(currentPage), userFlips);
        

        }
        else // this is an edge case handler that may be able to be removed
        {
            instructionController.SetDefaultInstructions(gameState.GetPageFlips(currentPage));
        }
    }


    //---------------------------------------------------------------------------
    // Helper Functions
    //---------------------------------------------------------------------------

    // Recursively find the most recent version of question[pageID] in the gamestate
    // and return that pages list.
    private List<string> GetPageOrder(int pageID) // should move this to the gamestate
    {
        // if round >= 1, recursively check the previous question
        // I think this is invalid, as it's best to create subsequent rounds with
        // the most recent list (of same question). Even in the case of the
        // Consecutive repeated question after Follow Up Questions.

        if (gameState.pageRounds[pageID] == 0)
        {
            /// no further instances of question; return a random load
            return RandomizeOrder(gameState.pageRankings[pageID], gameState.pageRankings[pageID].Count);
        }
        else
        {
            // Later rounds reuse the ranking stored at the page index FindLastInstanceOfQuestion
            // returns.
            int previousQuestionID = gameState.FindLastInstanceOfQuestion(pageID);
            return gameState.pageRankings[previousQuestionID];
        }
    }
    
    // maybe move to a Sound Manager component, etc, etc
    // this was a gross (but easy) hack to fix animation-caused issues with play sound at start
    private void PlayFlipSound() {
        audioSource.PlayOneShot(flipSound);
    }
}
