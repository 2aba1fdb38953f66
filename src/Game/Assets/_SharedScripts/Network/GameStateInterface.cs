/*
 * Holds the shared state of a networked ranking session and turns players' ordered answers into
 * the orderings shown on later pages. On the server, SetQuestionQueue builds per-page lists from a
 * PageQueue. The same page index is used across pageSettings, pageRounds, pageRankings,
 * responsesReceivedToPage and the other page lists, and Mirror copies the SyncVars and SyncLists
 * to clients. Each AddResponse stores the answer, updates per-page rank counts and arrival order,
 * recomputes that page's consensus, may advance activePageID, and uploads everything to the
 * database. For later rounds, GetPageRanking reads the earlier page of the same question and
 * builds an order by consensus, hyperswarm neighbours, bootstrap samples or weighted sampling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Mirror;


public class GameStateInterface : NetworkBehaviour
{
    //session vars
    public string sessionID;
    /// <summary>
    /// Set by SetQuestionQueue; its questions and rounds are read by page index, so both need at
    /// least numPages entries.
    /// </summary>
    public PageQueue pageQueue;
    public Question question;

    //question-specific
    [SyncVar]
    public bool showPoints;
    [SyncVar]
    public int minResponsesToNextRound;
    [SyncVar]
    public int numPages;
    [SyncVar]
    public int activePageID;
    [SyncVar]
    public int maxTime = 45; //choose max time for a round
    [SyncVar]
    public int numUsers;
    [SyncVar]
    public SessionSettings sessionSettings;

    //Sync Lists
    public readonly SyncList<QuestionSettings> pageSettings = new SyncList<QuestionSettings>();
    /// <summary>
    /// Round number per page. A page with round 0 is shown in random order, adds its answerers to
    /// the hyperswarm order and opens without waiting for answers.
    /// </summary>
    public readonly SyncList<int> pageRounds = new SyncList<int>();
    public readonly SyncList<string> pageTexts = new SyncList<string>();
    /// <summary>
    /// Maps each page to a dense question index, so pages that repeat a question share an ID;
    /// questions A, B, A give 0, 1, 0.
    /// </summary>
    public readonly SyncList<int> pageQuestionIDs = new SyncList<int>();
    /// <summary>
    /// Starts as each page's settings object list and is replaced by the consensus of that page's
    /// answers after each response.
    /// </summary>
    public readonly SyncList<List<string>> pageRankings = new SyncList<List<string>>();
    /// <summary>
    /// Per question ID, the uniqueIDs of users in the order their round-0 answers arrived;
    /// hyperswarm neighbours are taken from it.
    /// </summary>
    public readonly SyncList<List<string>> userOrdersByQuestion = new SyncList<List<string>>();
    /// <summary>
    /// Per page, the number of answers received to that page itself; GetNumResponsesToPage reads
    /// the entry of the earlier page of the same question.
    /// </summary>
    public readonly SyncList<int> responsesReceivedToPage = new SyncList<int>();
    public readonly SyncList<List<string>> localGroupRankingsByPage = new SyncList<List<string>>();
    /// <summary>
    /// Per page, a flattened n-by-n count of how often each object was placed at each rank, indexed
    /// as rank * n + objectID.
    /// </summary>
    public readonly SyncList<int[]> itemRankCounter = new SyncList<int[]>();

    /// <summary>
    /// Plain lists, not synchronised, so only the instance that receives AddResponse and
    /// AddConfidence holds them.
    /// </summary>
    public readonly List<QuestionResponse> questionResponses = new List<QuestionResponse>();
    public readonly List<ConfidenceResponse> confidenceResponses = new List<ConfidenceResponse>();

    //web server
    DatabaseAccessor database;


    // Server logic
    public void Start()
    {
        // The session key and the database are set up on the server only, so clients keep the
        // defaults.
        if (!isServer) return;
        Debug.Log("Start: starting server.");
        // The current time as a UTC file time, written as a decimal string, serves as the session
        // key for database uploads.
        sessionID = System.DateTime.Now.ToFileTimeUtc().ToString();
        // Finds the accessor by the name Unity gives an instantiated prefab; no object with that
        // exact name means Find returns null.
        database = GameObject.Find("DatabaseAccessor(Clone)").GetComponent<DatabaseAccessor>();
        question = database.currentQuestion;
    }


    void Update()
    {
        if (isServer)
        {
            UpdateNumUsers();
            // Heartbeat log every 100 frames.
            if (Time.frameCount % 100 == 0)
            {
                Debug.Log($"Server is working, {(int)Time.fixedTime} seconds in, {Time.frameCount} frames");
            }
        }
    }


    void UpdateNumUsers()
    {
        int count = 0;
        foreach (var conn in NetworkServer.connections.Values)
        {
            if (conn != null)
            {
                count += 1;
            }
        }
        numUsers = count;
    }

    public void SetQuestion(Question q)
    {
        if (!isServer)
        {
            return;
        }

        Debug.Log("Server now setting question");
        question = q; // mostly just used for refreshing

        ResetQuestionVariables();
    }

    public int GetPageFlips(int pageID)
    {
        // flipsPerRound is indexed by the page's round, so it needs an entry for every round a
        // question reaches.
        int round = pageRounds[pageID];
        return pageSettings[pageID].flipsPerRound[round];
    }

    // Stuff that happens when question queue gets set
    public void SetQuestionQueue(PageQueue qQueue)
    {
        if (!isServer)
        {
            return;
        }
        Debug.Log("SetQuestionQueue: now running");

        pageQueue = qQueue;
        sessionSettings = qQueue.settings;
        // The first page's question sets the session-wide showPoints flag.
        question = pageQueue.questions[0];

        showPoints = question.settings.showPoints;
        minResponsesToNextRound = sessionSettings.responsesPerRound;
        numPages = pageQueue.questions.Count;
        activePageID = 0;

        // pageSettings
        pageSettings.Clear();
        // Each list below is cleared before it is filled, so a second call rebuilds the state
        // instead of appending to it.
        foreach (Question q in qQueue.questions)
        {
            pageSettings.Add(q.settings);
        }

        // Page -> Question IDs
        pageQuestionIDs.Clear();
        var uniqueQ = new List<Question>();
        foreach (Question q in qQueue.questions)
        {
            if (!uniqueQ.Contains(q))
            {
                uniqueQ.Add(q);
            }
            // FindIndex gives the position of the first equal question in first-seen order;
            // equality is whatever == means for Question.
            pageQuestionIDs.Add(uniqueQ.FindIndex(o => o == q));
        }

        // Rankings
        pageRankings.Clear();
        for (int i = 0; i < numPages; i++)
        {
            pageRankings.Add(qQueue.questions[i].settings.objects);
        }

        // Rounds
        pageRounds.Clear();
        for (int i = 0; i < numPages; i++)
        {
            // qQueue.rounds must have at least numPages entries.
            pageRounds.Add(qQueue.rounds[i]);
        }

        // Responses Received
        responsesReceivedToPage.Clear();
        for (int i = 0; i < numPages; i++)
        {
            responsesReceivedToPage.Add(0);
        }

        userOrdersByQuestion.Clear();
        // One arrival-order list for each question ID from 0 up to the largest ID.
        for (int q = 0; q <= pageQuestionIDs.Max(); q++)
        {
            userOrdersByQuestion.Add(new List<string>());
        }

        // Group Ranking factory
        localGroupRankingsByPage.Clear();
        for (int i = 0; i < numPages; i++)
        {
            localGroupRankingsByPage.Add(new List<string>());
        }

        // Favorites factory
        itemRankCounter.Clear();
        for (int i = 0; i < numPages; i++)
        {
            // n objects give an n*n counter array; 4 objects give 16 counters.
            itemRankCounter.Add(new int[pageSettings[i].objects.Count * pageSettings[i].objects.Count]);
        }

    }

    void ResetQuestionVariables()
    {
    }


    public bool IsFinished(int pageID)
    {
        // Only the last page counts as finished, so MaybeEnableNextPage never moves past it.
        if (pageID == numPages - 1)
        {
            return true;
        }
        return false;
    }


    bool IsNextPageReady()
    {
        // A round-0 page opens at once; a later round opens when the earlier page of the same
        // question has at least minResponsesToNextRound answers. activePageID + 1 is valid only
        // because MaybeEnableNextPage first checks that the active page is not the last.
        if (pageRounds[activePageID+1] == 0 ||
            GetNumResponsesToPage(activePageID + 1) >= minResponsesToNextRound)
        {
            Debug.Log("IsNextPageReady: next page is ready.");
            return true;
        }
        return false;
    }

    private void SaveGameStateInDatabase()
    {
        // Upload responses to database by session id
        Debug.Log("Saving GameState in Database");
        // Sends a copy of the responses together with the live confidence list, so the full
        // history is uploaded again on every call.
        database.UploadGameState(questionResponses.ToList(), confidenceResponses, sessionID);
    }

    public void AddConfidence(ConfidenceResponse confidence)
    {
        Debug.Log("AddConfidence: Adding confidence");
        confidenceResponses.Add(confidence);
        SaveGameStateInDatabase();
    }

    public int GetRankCounterIndex(int page, int rank, int objectID)
    {
        // Recovers n from the n*n array length: length 16 gives 4, so rank 2 of object 3 maps to 2
        // * 4 + 3 = 11.
        int numObjects = (int)Mathf.Sqrt(itemRankCounter[page].Length);
        return rank * numObjects + objectID;
    }

    public void UpdateQuestionResponseCount(QuestionResponse response)
    {
        Debug.Log($"UpdateQuestionResponseCount: server working");

        // Counts go into a copy that is then assigned back through the indexer, which is how the
        // SyncList registers the change for clients.
        int[] newRankArray = new int[itemRankCounter[response.page].Length];
        for (int i = 0; i < itemRankCounter[response.page].Length; i++)
        {
            newRankArray[i] = itemRankCounter[response.page][i];
        }

        for (int rank = 0; rank < response.finalList.Count; rank++)
        {
            // An item missing from the page's object list gives -1 and is skipped; rank is the
            // item's zero-based position in the answer.
            var objectIndex = pageSettings[response.page].objects.FindIndex(o => o == response.finalList[rank]);
            if (objectIndex >= 0 & objectIndex < itemRankCounter[response.page].Length)
            {
                int rankIndex = GetRankCounterIndex(response.page, rank, objectIndex);
                newRankArray[rankIndex]++;
            }
        }

        itemRankCounter[response.page] = newRankArray;
    }

    // User responses
    public void AddResponse(QuestionResponse response)
    {
        Debug.Log($"AddResponse: server received question respose from user {response.user}");

        // Update question response Count
        questionResponses.Add(response);
        // The order of these steps matters. The response is stored before the recalculation, which
        // reads questionResponses, and the page counter is raised before MaybeEnableNextPage
        // checks readiness.
        UpdateQuestionResponseCount(response);

        // Update ordering based on user arrival
        MaybeAddUserToHyperswarmOrder(response);

        // Update Page Count
        IncrementPageResponseCounter(response);

        // Recalculate Question Ranking
        RecalculateQuestionRankings(response);

        // Save game state
        SaveGameStateInDatabase();
    }

    public void MaybeAddUserToHyperswarmOrder(QuestionResponse response)
    {
        // Only answers to a question's round-0 page define the arrival order, and only under
        // hyperswarm.
        if (IsHyperswarmEnabled(response.page) && pageRounds[response.page] == 0)
        {
            userOrdersByQuestion[pageQuestionIDs[response.page]].Add(response.user.uniqueID);
            Debug.Log("Added user to hyperswarm order: " + response.user.uniqueID +
                ", \n " + DebugLogUtils.ListToItemizedString(userOrdersByQuestion[pageQuestionIDs[response.page]]));
        }
    }

    public int GetNumResponsesInAggregation(int pageID)
    {
        // Number of answers that feed one aggregated ranking: a fixed count for hyperswarm and
        // bootstrapping, otherwise the answers to the earlier page minus one.
        if (sessionSettings.aggregationMechanism == AggregationMechanism.hyperswarm)
        {
            return sessionSettings.hyperswarmSize;
        }
        if (sessionSettings.aggregationMechanism == AggregationMechanism.bootstrapping)
        {
            return sessionSettings.bootstrappingSamples;
        }
        return GetNumResponsesToPage(pageID) - 1;
    }

    public int GetNumResponsesToPage(int pageID)
    {
        // A round-0 page has no earlier page to count from.
        if (pageRounds[pageID] == 0) return 0;

        // Counts the answers to the previous page with the same question, not to this page.
        int lastPageOfSameQuestion = FindLastInstanceOfQuestion(pageID);
        return responsesReceivedToPage[lastPageOfSameQuestion];
    }

    void IncrementPageResponseCounter(QuestionResponse response)
    {
        responsesReceivedToPage[response.page] += 1;
    }

    void MaybeRecalculateLocalGroupRankings(QuestionResponse response)
    {

    }


    void RecalculateQuestionRankings(QuestionResponse qR)
    {
        if (!isServer)
        {
            Debug.Log("Question Ranking call not called from SERVER!");
            return;
        }
        Debug.Log("Server now recalculating question rankings");

        // Use all data to calculate ranking
        var pageResponses = questionResponses.FindAll(o => o.page == qR.page);
        // The consensus for a page uses every stored answer to that page.
        List<string> newRanking = CalculateRankingFromResponses(pageResponses);

        // Set ranking
        SetNewOrder(newRanking, qR.page);

        // Maybe Enable next round 
        MaybeEnableNextPage();
    }


    // Called locally
    public List<string> GetPageRanking(int pageID, User user)
    {
        Debug.Log($"GetPageRanking: getting user page ranking. ");

        // Return random if no rounds
        if (pageRounds[pageID] == 0)
        {
            // maxMovement equal to the list length lets any item land anywhere, which gives a full
            // shuffle.
            return RandomizeOrder(pageRankings[pageID], pageRankings[pageID].Count);
        }

        // Return group consensus or local groups
        if (sessionSettings.aggregationMechanism == AggregationMechanism.consensus)
        {
            // Consensus returns the stored pageRankings entry of the earlier page, which
            // RecalculateQuestionRankings keeps up to date.
            return GetFullRanking(pageID, user);
        }
        else if (sessionSettings.aggregationMechanism == AggregationMechanism.hyperswarm)
        {
            return GetLocalGroupRanking(pageID, user);
        }
        else if (sessionSettings.aggregationMechanism == AggregationMechanism.bootstrapping)
        {
            return GetBootstrappedRanking(pageID, user);
        }
        else if (sessionSettings.aggregationMechanism == AggregationMechanism.probabilistic)
        {
            return GetProbabilisticRanking(pageID, user);
        }

        Debug.LogError($"Aggregation Mechanism not found. Page: {pageID}, mechanism: {sessionSettings.aggregationMechanism}.");
        // Callers get null when the mechanism matches none of the four.
        return null;
    }

    public List<string> GetFullRanking(int pageID, User user)
    {
        int lastPageOfSameQuestion = FindLastInstanceOfQuestion(pageID);
        string log = $" Calculated Full Ranking for: \nPage {pageID}, Question {pageQuestionIDs[pageID]}, Round {pageRounds[pageID]}. \n" +
                     $"Aggregated {pageRankings[lastPageOfSameQuestion].Count} rankings";
        user.AddLog(log);
        // Returns the stored list itself, not a copy.
        return pageRankings[lastPageOfSameQuestion];
    }

    public List<string> GetBootstrappedRanking(int pageID, User user)
    {
        // Get bootstrapping mechanism users
        int numUsers = sessionSettings.bootstrappingSamples;
        int lastPageOfSameQuestion = FindLastInstanceOfQuestion(pageID);
        // Samples are drawn from the answers to the earlier page of the same question.
        List<QuestionResponse> pageResponses = questionResponses.FindAll(o => o.page == lastPageOfSameQuestion);

        List<QuestionResponse> responsesToAggregate = new List<QuestionResponse>();
        List<int> sampledIndecies = new List<int>();
        int userIndex;
        // Index of the requester's own answer, or -1 if they did not answer that page.
        int requester = pageResponses.FindIndex(o => o.user.uniqueID == user.uniqueID);
        for (int i = 0; i < numUsers; i++)
        {
            // Draws with replacement; the integer Random.Range excludes the upper bound.
            userIndex = UnityEngine.Random.Range(0, pageResponses.Count);
            // A draw of the requester's own answer is retried by repeating the step, unless it is
            // the only answer. With 3 answers and the requester at 1, a draw of 1 is retried,
            // while 0 or 2 is kept.
            if (userIndex == requester && pageResponses.Count > 1)
            {
                i--;
            }
            else
            {
                sampledIndecies.Add(userIndex);
                responsesToAggregate.Add(pageResponses[userIndex]);
            }
        }

        Debug.Log($"Defined {numUsers} users to aggregate for user {requester}: {DebugLogUtils.ListToItemizedString(sampledIndecies)} ");

        List<string> newRanking = CalculateRankingFromResponses(responsesToAggregate, true);

        Debug.Log("Calculated Bootstrapped Ranking with users: " + DebugLogUtils.ListToItemizedString(newRanking));

        string log = $" Calculated Bootstrap Ranking for: \nPage {pageID}, Question {pageQuestionIDs[pageID]}, Round {pageRounds[pageID]}. \n" +
                     "Users to aggregate: " + DebugLogUtils.ListToItemizedString(sampledIndecies);
        user.AddLog(log);
        return newRanking;
    }

    /// <summary>
    /// Zeroes every weight below sessionSettings.clipping times the sum of the non-negative weights
    /// and returns the same array, changed in place. For example, [5, 3, 2] with clipping 0.25 has
    /// total 10 and threshold 2.5, and becomes [5, 3, 0].
    /// </summary>
    public int[] ClipCounts(int[] weights)
    {
        int total = 0;
        for (int i = 0; i < weights.Length; i++)
        {
            if (weights[i] >= 0)
            {
                total += weights[i];
            }
        }
        for (int i = 0; i < weights.Length; i++)
        {
            if (weights[i] < sessionSettings.clipping * total)
            {
                weights[i] = 0;
            }
        }
        return weights;
    }

    /// <summary>
    /// Roulette-wheel pick: weights at or below zero are skipped, and a uniform r is compared with
    /// the running share of the total. [0, 3, 1] with r = 0.8 reaches 0.75 at index 1 and 1.0 at
    /// index 2, so it returns 2. Null, empty or all-non-positive weights give -1.
    /// </summary>
    public int GetRandomWeightedIndex(int[] weights)
    {
        if (weights == null || weights.Length == 0) return -1;

        int total = 0;
        for (int i = 0; i < weights.Length; i++)
        {
            if (weights[i] >= 0)
            {
                total += weights[i];
            }
        }

        float r = UnityEngine.Random.value;
        float s = 0f;
        int last = -1;

        for (int j = 0; j < weights.Length; ++j)
        {
            if (weights[j] <= 0f) continue;
            last = j;
            s += (float)weights[j] / (float)total;
            if (s >= r) return j;
        }
        // If rounding leaves the running sum below r, the last positive weight is chosen.
        return last;
    }

    /// <summary>
    /// Chooses the rank counters used at step currentRankIndex: the ranks visited so far whose
    /// steps share its parity (the same end of the list), or every visited rank at the last step.
    /// With rankOrder [4, 0, 3, 1, 2], step 2 gives [4, 3] and step 3 gives [0, 1].
    /// </summary>
    public List<int> GetRanksToAggregate(List<int> rankOrder, int currentRankIndex)
    {
        var terms = rankOrder.GetRange(0, currentRankIndex + 1);

        if (currentRankIndex == rankOrder.Count - 1)
        {
            return terms;
        }

        List<int> selectedRanks = terms
                .Where((o, i) => i % 2 == currentRankIndex % 2).ToList();

        Debug.Log($"Rank ID: {currentRankIndex}, chose: {DebugLogUtils.ListToItemizedString(selectedRanks)} possible ranks to aggregate: {DebugLogUtils.ListToItemizedString(terms)}");
        return selectedRanks;
    }

    public List<string> GetProbabilisticRanking(int pageID, User user)
    {
        //Convert Ranking into numbers
        int lastPageOfSameQuestion = FindLastInstanceOfQuestion(pageID);
        int numObjects = pageSettings[lastPageOfSameQuestion].objects.Count;

        //Get Rank Order
        // Start at the edges and walk inwards
        List<int> rankOrder = Enumerable.Range(0, numObjects).ToList();
        // Orders positions by distance from the middle, farthest first, so 5 objects give [4, 0,
        // 3, 1, 2]: the two ends in turn, moving inwards. OrderBy is stable, so ties stay
        // ascending until Reverse flips them.
        rankOrder = Enumerable.OrderBy(rankOrder, o => Mathf.Abs(o - rankOrder.Count / 2)).Reverse().ToList();
        Debug.Log(rankOrder);

        // Create new list of items
        List<int> indexList = new List<int>();
        // Step i picks an object for position rankOrder[i]. Each unplaced object is weighted by
        // how often it was placed at the ranks from GetRanksToAggregate, using the earlier page's
        // counters.
        for (int rankIndex = 0; rankIndex < numObjects; rankIndex++)
        {
            //Find the rank to aggregate
            var ranksToAggregate = GetRanksToAggregate(rankOrder, rankIndex);

            //Aggreagte Rank counter
            int[] rankWeights = new int[numObjects];
            for (int objectIndex = 0; objectIndex < numObjects; objectIndex++)
            {
                // Objects already placed keep weight 0, so they cannot be picked again.
                if (indexList.Contains(objectIndex)) continue;

                foreach (int rankToAggregate in ranksToAggregate)
                {
                    rankWeights[objectIndex] += itemRankCounter[lastPageOfSameQuestion][GetRankCounterIndex(lastPageOfSameQuestion, rankToAggregate, objectIndex)];
                }
            }
            
            //Get rid of weights where each pos is clipped by clipping
            rankWeights = ClipCounts(rankWeights);

            //Get weighted random value
            int selectedIndex = GetRandomWeightedIndex(rankWeights);

            // -1 means no weight survived clipping. Each unplaced object then gets weight 1, which
            // gives a uniform pick among the rest.
            if (selectedIndex == -1)
            {
                Debug.Log("What");
                selectedIndex = GetRandomWeightedIndex(Enumerable.Range(0, numObjects).Select(o => indexList.Contains(o) ? 0 : 1).ToArray());
            }

            //If no weight was left, one of the objects left was picked evenly
            indexList.Add(selectedIndex);
        }

        string[] newRankString = new string[numObjects];
        for (int i = 0; i < numObjects; i++)
        {
            Debug.Log($"{lastPageOfSameQuestion}, {indexList.Count}, {i}, {pageSettings[lastPageOfSameQuestion].objects.Count}");
            Debug.Log(DebugLogUtils.ListToItemizedString(indexList));
            Debug.Log($"{indexList[0]}");
            Debug.Log($"{indexList[i]}");
            string objStr = pageSettings[lastPageOfSameQuestion].objects[indexList[i]];
            // The object from step i goes to position rankOrder[i], which turns the edge-first
            // picking order back into top-to-bottom order.
            newRankString[rankOrder[i]] = objStr;
        }

        return newRankString.ToList();
    }

    /// <summary>
    /// Borda-style sum: each item adds its zero-based position in every answer, and lower sums rank
    /// higher. [A, B, C], [B, A, C] and [A, B, C] give A 1, B 2, C 6, so the result is A, B, C.
    /// Ties follow the dictionary's enumeration order, and no answers give an empty list.
    /// </summary>
    private List<string> CalculateRankingFromResponses(List<QuestionResponse> responses, bool printCounts = false)
    {
        Debug.Log("CalculateRankingFromResponses: Calculating Local Group Ranking for userIDs" );

        Dictionary<string, int> itemCount = new Dictionary<string, int>();

        foreach (QuestionResponse qr in responses)
        {
            for (int i = 0; i < qr.finalList.Count; i++)
            {
                if(!itemCount.ContainsKey(qr.finalList[i]))
                {
                    itemCount.Add(qr.finalList[i], 0);
                }
                itemCount[qr.finalList[i]] += i;
            }
        }

        List<string> sortedString = new List<string>();
        foreach (KeyValuePair<string, int> entry in itemCount.OrderBy(key => key.Value))
        {
            sortedString.Add(entry.Key);
        }
        if (printCounts)
        {
            Debug.Log(itemCount);
        }

        return sortedString;
    }

    public List<string> GetLocalGroupRanking(int pageID, User user)
    {
        // Get hyperswarm users
        int lastPageOfSameQuestion = FindLastInstanceOfQuestion(pageID);
        int questionID = pageQuestionIDs[pageID];
        int userIndex;
        try
        {
            // An unknown user gives -1 from FindIndex; the catch handles a question ID outside
            // userOrdersByQuestion.
            userIndex = userOrdersByQuestion[questionID].FindIndex(o => o == user.uniqueID);
        } catch (ArgumentOutOfRangeException)
        {
            Debug.LogError($"User not found in hyperswarm list: "+ user.uniqueID +
                ", \n USERS: " + DebugLogUtils.ListToItemizedString(userOrdersByQuestion[questionID]));
            return null;
        }

        List<string> userIDsToAggregate = new List<string>();
        // Takes the hyperswarmSize users just before this one in the circular arrival order. With
        // order [u0, u1, u2, u3], the user at 1 and size 2, it picks u0, then u3 via (1 - 2 + 4) %
        // 4 = 3.
        for (int i = 1; i < sessionSettings.hyperswarmSize + 1; i++)
        {
            int localUserIndex = (userIndex - i + userOrdersByQuestion[questionID].Count) % userOrdersByQuestion[questionID].Count;
            userIDsToAggregate.Add(userOrdersByQuestion[questionID][localUserIndex]);
        }

        Debug.Log($"Defined {userIDsToAggregate.Count} users to aggregate for user {user.uniqueID}: {DebugLogUtils.ListToItemizedString(userIDsToAggregate)}");

        // Aggregates only those neighbours' answers to the earlier page of the same question, not
        // the requester's own.
        List<string> newRanking = CalculateLocalGroupRanking(lastPageOfSameQuestion, userIDsToAggregate);

        Debug.Log("Calculated Local Group Ranking: " + DebugLogUtils.ListToItemizedString(newRanking));

        string log = $" Calculated Local Group Ranking for: \nPage {pageID}, Question {questionID}, Round {pageRounds[pageID]}. \n" +
                     "Users to aggregate: " + DebugLogUtils.ListToItemizedString(userIDsToAggregate);
        user.AddLog(log);

        return newRanking;
    }

    private List<string> CalculateLocalGroupRanking(int pageID, List<string> userIDs)
    {
        Debug.Log("CalculateLocalGroupRanking: Calculating Local Group Ranking for userIDs");

        // Keeps the stored answers to this page whose user is in userIDs.
        var pageUserResponses = questionResponses.FindAll(o => o.page == pageID && userIDs.Contains(o.user.uniqueID));
        return CalculateRankingFromResponses(pageUserResponses);
    }

    /// <summary>
    /// Builds the output by repeatedly taking a random item from the first min(maxMovement,
    /// remaining) items. maxMovement 1 keeps the order, and a value of at least the list length
    /// allows any order. The input list is copied, not changed.
    /// </summary>
    public List<string> RandomizeOrder(List<string> elementOrder, int maxMovement)
    {
        List<string> output = new List<string>();
        List<string> currentItems = new List<string>(elementOrder);
        int numElements = currentItems.Count;

        for (int i = 0; i < numElements; i++)
        {
            int swapIndex = UnityEngine.Random.Range(0, Mathf.Min(maxMovement, numElements - i));
            output.Add(currentItems[swapIndex]);
            currentItems.RemoveAt(swapIndex);
        }
        
        return output;
    }


    void PrintRankings()
    {
        for (int i = 0; i < pageRankings.Count; i++)
        {
            Debug.Log($"Page {i} ranking: {pageRankings[i].Count} Items \n {FormatListOfStrings(pageRankings[i])}");
        }
    }

    /// <summary>
    /// Each item is followed by a newline; an empty list gives an empty string.
    /// </summary>
    string FormatListOfStrings(List<string> listString)
    {
        string outputStr = "";
        foreach(string s in listString)
        {
            outputStr += s + "\n";
        }
        return outputStr;
    }

    void SetNewOrder(List<string> newOrder, int page)
    {
        if (!isServer)
        {
            Debug.Log("SetNewOrder not called from SERVER!");
            return;
        }

        Debug.Log("Server now setting question");

        // Pads pageRankings with empty lists up to the page index before assigning.
        while (pageRankings.Count < page)
        {
            pageRankings.Add(new List<string>());
        }
        // Assigning through the indexer replaces the element, so the SyncList sends the new order
        // to clients.
        pageRankings[page] = newOrder;

        Debug.Log($"New Order set for round {page}: {newOrder}, numItems: {newOrder.Count}");
    }

    void MaybeEnableNextPage()
    {

        if (!isServer)
        {
            Debug.Log("EnableNewPage not called from SERVER!");
            return;
        }

        Debug.Log("MaybeEnableNextPage");
        // The last page has no next page to enable.
        if (IsFinished(activePageID))
        {
            return;
        }

        // The active page advances by at most one page per response.
        if (IsNextPageReady())
        {
            activePageID += 1;
            Debug.Log($"Page {activePageID} now active!");
            
            // Scramble user order for next page
            if (IsHyperswarmEnabled(activePageID) && pageRounds[activePageID] != 0)
            {
                // Before a later round of a question starts under hyperswarm, its arrival order is
                // reshuffled, which changes who counts as a neighbour in GetLocalGroupRanking.
                RandomizeHyperswarmOrder(activePageID);
            }
        }
    }

    /// <summary>
    /// Depends only on the session's mechanism; the page argument is not consulted.
    /// </summary>
    public bool IsHyperswarmEnabled(int page)
    {
        return sessionSettings.aggregationMechanism == AggregationMechanism.hyperswarm;
    }

    void RandomizeHyperswarmOrder(int page)
    {
        List<string> replacementUsers = new List<string>();
        int questionID = pageQuestionIDs[page];
        Debug.Log($"Randomizing Hyperswarm order: q: {questionID}, page: {page}, current users: " +
            $"{DebugLogUtils.ListToItemizedString(userOrdersByQuestion[questionID])}");

        foreach (string uid in userOrdersByQuestion[questionID])
        {
            // Inserts each ID at a random index in [0, Count) of the new list, so the first goes
            // to 0 and none is appended at the end. The new list is then assigned back so the
            // SyncList sends it.
            replacementUsers.Insert(UnityEngine.Random.Range(0, replacementUsers.Count), uid);
        }

        userOrdersByQuestion[questionID] = replacementUsers;
        Debug.Log("Randomized user order: " + DebugLogUtils.ListToItemizedString(replacementUsers));
    }

    /// <summary>
    /// Walks back from page - 1 to the nearest earlier page with the same question ID; IDs [0, 1,
    /// 0] give 0 for page 2. With no earlier page it logs an error and returns 0, so the first page
    /// of a question maps to page 0.
    /// </summary>
    public int FindLastInstanceOfQuestion(int page)
    {
        int questionID = pageQuestionIDs[page];
        for (int i = page-1; i >= 0; i--)
        {
            if (pageQuestionIDs[i] == questionID)
            {
                return i;
            }
        }
        Debug.LogError($"Question Not Found");
        return 0;
    }




    /*
     * Helpers
     */

    public List<string> ConvertSyncListToList(SyncList<string> sList)
    {
        // Copies the SyncList into a new plain List, so changes to the result do not touch the
        // SyncList.
        List<string> output = new List<string>();
        foreach (string s in sList)
        {
            output.Add(s);
        }
        return output;
    }

    public List<int> ConvertSyncListToList(SyncList<int> iList)
    {
        List<int> output = new List<int>();
        foreach (int i in iList)
        {
            output.Add(i);
        }
        return output;
    }
}
