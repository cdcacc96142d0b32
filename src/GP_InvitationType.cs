/// <summary>
/// Real-time invitations are zero, turn-based ones one.
/// </summary>
public enum GP_InvitationType {
    /**
     * Invitation type indicating the invitation is for a real-time game.
     */
    INVITATION_TYPE_REAL_TIME = 0,

    /**
     * Invitation type indicating the invitation is for a turn-based game.
     */
    INVITATION_TYPE_TURN_BASED = 1
}
