/*
 * Holds one shared mediator instance together with the fixed channel keys that repositories and
 * views use to exchange status, progress and update messages through it.
 */
using GRepositories.Models;

namespace GRepositories
{
    public static class GRepositoriesMediatorMessages
    {
        /// <summary>
        /// MEDIATOR CHANNELS USED FOR MESSAGING
        /// </summary>
        public static Mediator TheMediator = new Mediator();
        /// <summary>
        /// Each key is a readonly object that holds a string, so every publisher and subscriber
        /// refers to the same channel through these shared fields.
        /// </summary>
        public static readonly object LocalRepositoryStatusUpdate = "LocalRepositoryStatusUpdate";
        public static readonly object WebRepositoryStatusUpdate = "WebRepositoryStatusUpdate";
        public static readonly object DeviceRepositoryStatusUpdate = "DeviceRepositoryStatusUpdate";
        public static readonly object DeviceMonitorUpdate = "DeviceMonitorUpdate";
        public static readonly object ProgressUpdate = "ProgressUpdate";
        public static readonly object ChangeLogRead = "ChangeLogRead";
        public static readonly object UpdateFailed = "UpdateFailed";
        public static readonly object IsUpdateComplete = "IsUpdateComplete";
        public static readonly object SBtoUpdate = "SBtoUpdate";
    }
}
