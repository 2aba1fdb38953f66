using System;
using System.Collections.Generic;

[Serializable]
public class QuestionSettings
{
    public string text;
    public List<string> objects;
    public List<int> flipsPerRound; // one per round
    public bool showPoints;
    public string rankingType; // the quality the ranking orders by, e.g. "populous"
}
