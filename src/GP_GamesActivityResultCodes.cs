using System;

/// <summary>
/// RESULT_OK is minus one, not zero. Zero, the default of an unset field, means canceled, so code
/// that treats zero as success reads a cancel as success. RESULT_FIRST_USER follows the Android
/// convention that app-defined results start at one. Service codes run from 10001 to 10008 with no
/// gaps, and any other value has no name here.
/// </summary>
public enum GP_GamesActivityResultCodes {
    /**
     * Result code indicating that the operation succeeded.
     */
    RESULT_OK = -1,

    /**
     * Result code indicating the user explicitly canceled the operation.
     */
    RESULT_CANCELED = 0,

    /**
     * Result code to provide backwards compatibility with the Android SDK API.
     */
    RESULT_FIRST_USER = 1,

    /**
     * Result code indicating that reconnection of the Google Play Game services
     * client is required. When the result is {@link Result#RESULT_RECONNECT_REQUIRED},
     * some of Google Play Game services API methods invoked after
     * the result was returned may not execute correctly.
     * Applications should reset any internal state and call
     * {@link GamesClient#disconnect} followed by using the game helper to reconnect.
     */
    RESULT_RECONNECT_REQUIRED = 10001,

    /**
     * Result indicating that the Google Play Game services sign-in failed.
     * Returning null {@link RealTimeRoom} instance in the onRoomCreated(), onJoinedRoom(),
     * or onLeftRoom() methods of {@link RoomUpdateListener} or null wait room intent
     * from {@link RealTimeMultiplayer#getWaitingRoomIntent} can also indicate this.
     */
    RESULT_SIGN_IN_FAILED = 10002,

    /**
     * Result code indicating that the operation (for example, real-time room creation)
     * failed because the application is not licensed to the user. This can happen
     * if the user account was not listed as a test account in the Google Play Game
     * Services administrative console or if the user is using a device different from
     * the one listed as a test account or is an unknown
     * account (when the developer account is configured to not share games with
     * unlisted users).
     */
    RESULT_LICENSE_FAILED = 10003,

    /**
     * Result code indicating that the operation (for example, sign-in) failed
     * because the application is misconfigured. This could be for a number
     * of reasons, for example, did not sign the binary being run with the
     * certificate whose fingerprint the user registered in
     * the Google Play Games developer console.
     */
    RESULT_APP_MISCONFIGURED = 10004,

    /**
     * Result code indicating that the user left a real-time room.
     * After getting this result code, the UI must be sent an intent to leave
     * the room by sending an intent to close the activity.
     * {@link RealTimeMultiplayer#leave(GoogleApiClient, RoomUpdateListener, String)}
     * handles this in the example implementation.
     */
    RESULT_LEFT_ROOM = 10005,

    /**
     * Result code indicating that the user was unable to sign in because of
     * network connectivity.
     * Prompting the user to connect to a network might resolve this issue.
     */
    RESULT_NETWORK_FAILURE = 10006,

    /**
     * Result code indicating that an operation run synchronously was not
     * completed due to service connectivity.
     * {@link AchievementsClient#load} is an example of
     * such an operation.
     */
    RESULT_SEND_REQUEST_FAILED = 10007,

    /**
     * Result code indicating that the {@link Room} the operation was invoked for
     * had expired.
     */
    RESULT_INVALID_ROOM = 10008
}
