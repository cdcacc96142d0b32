/// <summary>
/// Recently updated first is zero, the default of an unset field.
/// </summary>
public enum GP_QuestSortOrder {
    /**
     * An order where the most recently updated quests are first.
     */
    SORT_ORDER_RECENTLY_UPDATED_FIRST = 0,

    /**
     * An order where quests are ordered by soonest expiration
     * time first, and then in alphabetical order.  Quests with no end time
     * will be last.
     */
    SORT_ORDER_ENDING_SOON_FIRST = 1,
}
