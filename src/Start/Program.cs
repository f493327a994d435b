using System;
using UnityEngine.SceneManagement;

namespace Start
{
    /// <summary>
    /// The start: reads the settings, registers the scenes built in code, loads the "Client" scene
    /// and reads the player's typed commands until quit or the end of the input.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            YG.YG2.lang = "en";

            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--lang" && i + 1 < args.Length)
                {
                    YG.YG2.lang = args[++i] == "ru" ? "ru" : "en";
                }
                else if (args[i] == "--no-master")
                {
                    Stubs.Settings.NoMaster = true;
                }
            }

            Stubs.Engine.RegisterScene("Client", ClientScene.Build);
            RoomScene.Register();

            SceneManager.LoadScene("Client");

            Stubs.Commands.Run(Console.In);
        }
    }
}
