/// <summary>
/// Invited is zero, so an unset field reads as an invitation; values run zero to three with no
/// gaps.
/// </summary>
public enum GP_TBM_MatchTurnStatus
{
    /**
     * Indicates the player has been invited to play in a match.
     */
    MATCH_TURN_STATUS_INVITED = 0,

    /**
     * Indicates it's the player's turn.
     */
    MATCH_TURN_STATUS_MY_TURN = 1,

    /**
     * Indicates it's another player's turn.
     */
    MATCH_TURN_STATUS_THEIR_TURN = 2,

    /**
     * Indicates the player has finished their turn.
     * <para> This happens when the match is in {@link GP_TBM_MatchStatus#MATCH_STATUS_COMPLETE}
     * state, meaning there's nothing else to be done.
     * The meaning of complete is game-dependent:
     * Completion can mean game over, but perhaps it's time to
     * transition to another phase of the game. </para>
     */
    MATCH_TURN_STATUS_COMPLETE = 3
}
