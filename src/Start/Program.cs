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
            Boot(args);
            Stubs.Commands.Run(Console.In);
        }

        /// <summary>
        /// Everything the start does before reading commands; the tests boot the game through it too.
        /// </summary>
        public static void Boot(string[] args)
        {
            YG.YG2.lang = "en";
            Stubs.Settings.NoMaster = false;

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

            // As in Unity, the scene is built at the end of the next frame and its objects start in the one after.
            SceneManager.LoadScene("Client");
            Stubs.Engine.Step(2);
        }
    }
}
