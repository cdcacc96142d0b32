/// <summary>
/// States start at one, so zero, the default of an unset field, matches no state. Values one to six
/// match the GP_QuestsSelect filters with the same numbers.
/// </summary>
public enum GP_QuestState {
    /**
       * The quest's milestone is not finished, and the user can't accept the
       * quest because it has not started yet.
       */
    STATE_UPCOMING = 1,

    /**
       * The quest's milestone is not finished, and the user can accept the
       * quest.
       */
    STATE_OPEN = 2,

    /**
       * The quest's milestone is not finished, and the user has already
       * accepted the quest.
       */
    STATE_ACCEPTED = 3,

    /**
       * The quest's milestone is finished, but the user has not finished claiming
       * all their rewards for the quest.
       */
    STATE_COMPLETED = 4,

    /**
       * The quest's milestone was not finished during the quest's active
       * window.
       */
    STATE_EXPIRED = 5,

    /**
       * A terminal state for quests that have expired, and their state has been
       * updated to reflect that the user has failed the quest.  This state is
       * only visible after the quest has expired.
       */
    STATE_FAILED = 6
}
