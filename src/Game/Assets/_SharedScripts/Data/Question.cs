using System;

// repeated rounds of a question are the same Question object.
[Serializable]
public class Question
{
    public QuestionSettings settings;
}
