// Stand-in for UnityEngine.Time, Screen and Application: the simulated clock (advanced by Engine.Frame), a fixed
// screen size, batch mode and the quit request (the start program ends when Application.QuitRequested is set).
namespace UnityEngine
{
    public class Time
    {
        /// <summary>Seconds the current frame advanced the clock (Engine.FrameDeltaTime).</summary>
        public static float deltaTime { get; internal set; }

        /// <summary>Game seconds since the start.</summary>
        public static float time { get; internal set; }

        public static int frameCount { get; internal set; }
    }

    public sealed class Screen
    {
        public static int width => 1920;
    }

    public class Application
    {
        /// <summary>True for a server build run with -batchmode (set by the start program).</summary>
        public static bool isBatchMode { get; set; }

        /// <summary>Set by Quit(); the start program ends when it sees it.</summary>
        public static bool QuitRequested { get; set; }

        public static void Quit()
        {
            QuitRequested = true;
            Debug.Log("[Application] Quit");
        }
    }
}
