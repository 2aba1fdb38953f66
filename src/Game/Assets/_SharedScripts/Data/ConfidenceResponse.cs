using System;
using System.Collections.Generic;

// the user's answers to the follow-up question of a page.
[Serializable]
public class ConfidenceResponse
{
    public int page;
    public User user;
    public List<float> confidences;

    public ConfidenceResponse(int page, User user, List<float> confidences)
    {
        this.page = page;
        this.user = user;
        this.confidences = confidences;
    }
}
