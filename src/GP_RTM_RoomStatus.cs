/// <summary>
/// ROOM_VARIANT_DEFAULT is minus one, while zero means inviting, so an unset field reads as
/// inviting rather than the unknown variant. Statuses zero to three run in setup order.
/// </summary>
public enum GP_RTM_RoomStatus {
            /**
         * Indicates an unknown or unset room variant.
         */
        ROOM_VARIANT_DEFAULT = -1,

        /**
         * Room status indicating the room is still being set up. It has not been
         * instantiated yet fully on the server.
         */
        ROOM_STATUS_INVITING = 0,

        /**
         * Room status indicating that the room is currently attempting to automatch a
         * player into the room.
         */
        ROOM_STATUS_AUTO_MATCHING = 1,

        /**
         * Room status indicating that all participants have joined and that peers are
         * busy establishing connections with one another.
         */
        ROOM_STATUS_CONNECTING = 2,

        /**
         * Room status active, indicating that all participants are now connected and
         * the game can begin. Note that a room can be active without being fully
         * connected. Some participants may have failed to connect, dropped out or left
         * during connection, but the room might be playable as long as enough
         * participants are left that it's fun to play.
         */
        ROOM_STATUS_ACTIVE = 3
}
