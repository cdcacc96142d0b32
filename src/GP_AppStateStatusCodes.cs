using System;

/// <summary>
/// Values are explicit and not contiguous: nothing is named for eight to thirteen, or between
/// fifteen and 2000, where the write and key codes begin. Zero, the default of an unset field, is
/// the only success code. Casting an int from the service to this type never fails, so an unlisted
/// code arrives as an unnamed value and needs a default branch.
/// </summary>
public enum GP_AppStateStatusCodes
{
    /**
     * Status code for a successful operation.
     */
    STATUS_OK = 0,

    /**
     * Status code when all operations have failed due to an internal error. The client will need
     * to reconnect before trying any more operations. This usually indicates a permanent error such
     * as an invalid or expired authentication token.
     */
    STATUS_INTERNAL_ERROR = 1,

    /**
     * Status code when all operations have failed because the client must reconnect to the service
     * before any more operations can be performed.
     */
    STATUS_CLIENT_RECONNECT_REQUIRED = 2,

    /**
     * Status code when a network error occurred. The data returned from this call is stale, the
     * operation may be retried once the network is available.
     */
    STATUS_NETWORK_ERROR_STALE_DATA = 3,

    /**
     * Status code when a network error occurred. The data returned from this call is not available,
     * the operation should be retried once the network is available.
     */
    STATUS_NETWORK_ERROR_NO_DATA = 4,

    /**
     * Status code when a network operation failed, but the request was queued for later processing,
     * and will complete when the network is available.
     */
    STATUS_NETWORK_ERROR_OPERATION_DEFERRED = 5,

    /**
     * Status code when a network operation failed without recovery. The operation may be retried
     * without queuing if the device is connected to a network.
     */
    STATUS_NETWORK_ERROR_OPERATION_FAILED = 6,

    /**
     * Status code when a failed operation is the result of a misconfiguration of the Google Play
     * Game services SDK.
     */
    STATUS_DEVELOPER_ERROR = 7,

    /* Status codes that indicate an error in the service. */

    /**
     * Status code for an input/output error.
     */
    STATUS_INTERRUPTED = 14,

    /**
     * Status code for an operation that timed out.
     */
    STATUS_TIMEOUT = 15,

    /**
     * Status code for writing an older version of the state, when one or more newer versions exist
     * in the cloud. Update the local state with the latest version. This can also indicate that
     * the SDK attempted to update the same version of the state with different data.
     */
    STATUS_WRITE_OUT_OF_DATE_VERSION = 2000,

    /**
     * Status code for attempting to write a version that exceeds the maximum allowed size. The
     * maximum size per state is 128kb.
     */
    STATUS_WRITE_SIZE_EXCEEDED = 2001,

    /**
     * Status code for attempting to upload state for a key that is not associated with
     * the current client ID in the Google Play Developer Console.
     */
    STATUS_STATE_KEY_NOT_FOUND = 2002,

    /**
     * Status code for attempting to upload state for a key outside the allowed range of keys.
     */
    STATUS_STATE_KEY_LIMIT_EXCEEDED = 2003
}
