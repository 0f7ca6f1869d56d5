// Stand-in for the game and its script host, not ScriptHookVDotNet itself: it holds the stand-in
// world's state and plays the host's part for the example and the tests. Its callers create the
// scripts, as the host would, and run them with Tick, KeyDown and Abort.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace GTA
{
    public static class Host
    {
        internal static readonly List<Script> Scripts = new List<Script>();
        internal static readonly HashSet<Control> Pressed = new HashSet<Control>();
        internal static int GameTime;
        internal static List<string> Drawing = new List<string>();

        /// <summary>
        /// What the last frame drew, showed or posted, one line each, key presses before it
        /// included.
        /// </summary>
        public static List<string> Shown = new List<string>();
        /// <summary>
        /// Controls that a script disabled during the last tick.
        /// </summary>
        public static readonly HashSet<Control> Disabled = new HashSet<Control>();
        /// <summary>
        /// Source of GET_RANDOM_INT_IN_RANGE.
        /// </summary>
        public static Random Random = new Random();
        /// <summary>
        /// What the player types into the next text box; null cancels it.
        /// </summary>
        public static string UserInput;

        /// <summary>
        /// Empties the world and puts a new player on foot at the origin.
        /// </summary>
        public static void Reset()
        {
            Scripts.Clear();
            Pressed.Clear();
            Drawing = new List<string>();
            Shown = new List<string>();
            Disabled.Clear();
            World.Vehicles.Clear();
            Random = new Random(0);
            UserInput = null;
            GameTime = 0;
            Game.Player = new Player();
        }

        /// <summary>
        /// Advances the game time by ms, then runs one frame of every script. Controls pressed
        /// before it count as just pressed during that frame only.
        /// </summary>
        public static void Tick(int ms = 0)
        {
            GameTime += ms;
            Disabled.Clear();
            foreach (Script script in Scripts.ToArray())
                script.OnTick();
            Pressed.Clear();
            Shown = Drawing;
            Drawing = new List<string>();
        }

        public static void KeyDown(Keys key)
        {
            foreach (Script script in Scripts.ToArray())
                script.OnKeyDown(new KeyEventArgs(key));
        }

        public static void Press(Control control) => Pressed.Add(control);

        public static void Abort()
        {
            foreach (Script script in Scripts.ToArray())
                script.OnAborted();
            Scripts.Clear();
        }
    }
}
