/// <summary>
/// Auto-matching is zero, so an unset field reads as a match still being matched; values run zero
/// to four.
/// </summary>
public enum GP_TBM_MatchStatus
{
    /**
     * Indicates that a Match's auto matching is still in progress.
     */
    MATCH_STATUS_AUTO_MATCHING = 0,
    /**
     * Indicates that a Match's auto matching has completed, and all
     * participants have joined.  The game may now begin.
     */
    MATCH_STATUS_ACTIVE = 1,

    /**
     * Matches in this state have concluded and there's nothing else to be done.
     */
    MATCH_STATUS_COMPLETE = 2,

    /**
     * Indicates that a Match's auto matching did not find enough players to
     * start the match before it expired.
     */
    MATCH_STATUS_EXPIRED = 3,

    /**
     * Indicates that a Match is canceled; there's definitely nothing else to be done.
     */
    MATCH_STATUS_CANCELED = 4
}
