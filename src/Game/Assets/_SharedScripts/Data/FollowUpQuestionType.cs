/// <summary>
/// A session's follow-up question kind; an unset field defaults to none.
/// </summary>
public enum FollowUpQuestionType { none, top, topBot, scaledRanking }
