/// <summary>
/// Most-recent-first is zero, so an unset sort order sorts by recency.
/// </summary>
public enum GP_TBM_MatchesSortOrder {
    /**
       * An order where the most recently updated Matches are first.
       */
    SORT_ORDER_MOST_RECENT_FIRST = 0,

    /**
       * Order Matches by an aggregate of how the user's social groups
       * have been involved with Matches.
       *
       *<p>Matches where more of the user's friends are participating are
       * weighted slightly more strongly.</p>
       *
       *<p>This order allows games to refresh with an assumption
       * that more interesting or active games are at the top of the stream.</p>
       */
    SORT_ORDER_SOCIAL_AGGREGATION = 1
}
