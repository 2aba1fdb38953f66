/// <summary>
/// The four mechanisms a session's settings can name for aggregation.
/// </summary>
public enum AggregationMechanism { consensus, hyperswarm, bootstrapping, probabilistic }
