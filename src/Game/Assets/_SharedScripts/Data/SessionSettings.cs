/*
 * Session-wide options loaded with the page queue: responses per round, move limits, follow-up and
 * aggregation parameters.
 */
using System;

[Serializable]
public class SessionSettings
{
    public int responsesPerRound;
    public bool useFlips;
    public FollowUpQuestionType followUpQuestion;
    public AggregationMechanism aggregationMechanism;
    public int hyperswarmSize;
    public int bootstrappingSamples;
    public float clipping;
}
