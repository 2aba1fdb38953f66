using System;
using System.Collections.Generic;

// a session: one question and one round a page.
[Serializable]
public class PageQueue
{
    public SessionSettings settings;
    public List<Question> questions;
    public List<int> rounds;
}
