using System;
using MasterServerToolkit.MasterServer;

namespace Game.Loop
{
    /// <summary>
    /// Reads the options the room was created with (map, match type) from the room server.
    /// </summary>
    public class CustomPropertyReader
    {
        private readonly RoomServerManager _roomServerManager;

        public CustomPropertyReader(RoomServerManager roomServerManager)
        {
            _roomServerManager = roomServerManager;
        }

        /// <summary>
        /// Returns the option's text (the name of a value of T), or defaultValue when the room has none.
        /// </summary>
        public string GetEnum<T>(string key, string defaultValue) where T : struct, Enum
        {
            return _roomServerManager.RoomOptions.AsString(key, defaultValue);
        }
    }
}
