/// <summary>
/// One to six mirror GP_QuestState; 101 and 102 are combined filters with no matching state. Zero,
/// the default value, names no filter.
/// </summary>
public enum GP_QuestsSelect {
    /**
       * A filter that selects upcoming quests.
       */
    SELECT_UPCOMING = 1,

    /**
       * A filter that selects open quests.
       */
    SELECT_OPEN = 2,

    /**
       * A filter that selects accepted quests.
       */
    SELECT_ACCEPTED = 3,

    /**
       * A filter that selects completed quests.
       */
    SELECT_COMPLETED = 4,

    /**
       * A filter that selects expired quests.
       */
    SELECT_EXPIRED = 5,

    /**
    * A filter that selects failed quests.
    */
    SELECT_FAILED = 6,

    /**
       * A filter that selects completed quests that have one or more
       * milestones to claim.
       */
    SELECT_COMPLETED_UNCLAIMED = 101,

    /**
       * A filter that selects active quests that are also ending within the next
       * 5 minutes.
       */
    SELECT_ENDING_SOON = 102
}
