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
        /// Returns the option's text when it names a value of T, otherwise defaultValue.
        /// </summary>
        public string GetEnum<T>(string key, string defaultValue) where T : struct, Enum
        {
            string value = _roomServerManager.RoomOptions.AsString(key, defaultValue);
            return Enum.TryParse(value, out T _) ? value : defaultValue;
        }
    }
}
