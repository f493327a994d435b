// Stand-in for the YG2 plugin's language and save slot (YG), for the game's code only.
using System.IO;
using System.Text.Json;

namespace YG
{
    public static class YG2
    {
        /// <summary>Set by the start from --lang ru|en.</summary>
        public static string lang = "en";

        /// <summary>The save file, in the working folder unless pointed elsewhere.</summary>
        public static string SavePath = "yg_saves.json";

        private static SavesYG _saves;
        private static readonly JsonSerializerOptions Json = new JsonSerializerOptions { IncludeFields = true };

        static YG2() => Stubs.Engine.OnReset += () => _saves = null;

        /// <summary>Read from SavePath on first use (again after Engine.Reset, as at a restart); defaults without a file.</summary>
        public static SavesYG saves => _saves ??= File.Exists(SavePath)
            ? JsonSerializer.Deserialize<SavesYG>(File.ReadAllText(SavePath), Json)
            : new SavesYG();

        public static void SaveProgress() => File.WriteAllText(SavePath, JsonSerializer.Serialize(saves, Json));
    }

    public class SavesYG
    {
        public string nickname;
        public int PlayerLevel = 1;
        public int PlayerXP;
        public float musicVolume = 0.5f;
        public float soundVolume = 1f;
        public float mouseSensitivity = 1f;
    }
}
