/// <summary>
/// Numbered zero to six without gaps. Not-invited-yet is zero, so an unset field reads as a
/// participant who has not yet been invited.
/// </summary>
public enum GP_RTM_ParticipantStatus {
      /**
       * Indicates that the participant has not yet been invited to the room.  If
       * you create a room with {@link GP_RTM_ManagerClient#AutoMatchWhenCreating}, this will
       * be the initial value.
       */
      STATUS_NOT_INVITED_YET = 0,

      /**
       * Indicates that the participant has yet to respond to the invitation.
       */
      STATUS_INVITED = 1,

      /**
       * Indicates that the participant has joined the room.
       */
      STATUS_JOINED = 2,

      /**
       * Indicates that the participant has declined an invitation to join a
       * room.
       */
      STATUS_DECLINED = 3,

      /**
       * Indicates that the participant has voluntarily left a room that they
       * once joined.
       */
      STATUS_LEFT = 4,

      /**
       * Indicates that the participant finished playing but has not left the
       * room.
       */
      STATUS_FINISHED = 5,

      /**
       * Indicates that the participant has become unresponsive and might have
       * left the game as a result.
       */
      STATUS_UNRESPONSIVE = 6
}
