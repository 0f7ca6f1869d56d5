// Stand-in for the script host's API (ScriptHookVDotNet v3), not the library itself: the game's
// clock, controls, text box and the natives that the script calls, worked from the stand-in
// host's state.
using System;
using System.Globalization;
using System.Linq;

namespace GTA
{
    public enum Control
    {
        VehicleExit,
        VehicleAccelerate,
        FrontendUp,
        FrontendDown,
        FrontendAccept,
        FrontendCancel
    }

    public enum WindowTitle
    {
        EnterMessage20
    }

    public class Player
    {
        public Ped Character = new Ped();
    }

    public static class Game
    {
        public static Player Player { get; internal set; } = new Player();

        public static int GameTime => Host.GameTime;

        public static void DisableControlThisFrame(Control control) => Host.Disabled.Add(control);

        public static bool IsControlJustPressed(Control control) => Host.Pressed.Contains(control);

        /// <summary>
        /// Answers with the host's UserInput, cut to maxLength; a cancelled box gives "".
        /// </summary>
        public static string GetUserInput(WindowTitle windowTitle, string defaultText, int maxLength)
        {
            // windowTitle and defaultText go unused here. In ScriptHookVDotNet the default text is
            // what the on-screen keyboard opens with.
            string text = Host.UserInput ?? "";
            Host.UserInput = null;
            return text.Length > maxLength ? text.Substring(0, maxLength) : text;
        }
    }
}

namespace GTA.Native
{
    public enum Hash : ulong
    {
        GET_VEHICLE_ENGINE_HEALTH,
        GET_VEHICLE_BODY_HEALTH,
        GET_ENTITY_SPEED,
        GET_RANDOM_INT_IN_RANGE,
        SET_VEHICLE_ENGINE_ON,
        SET_VEHICLE_TYRE_FIXED,
        GET_ENTITY_BONE_INDEX_BY_NAME,
        GET_WORLD_POSITION_OF_ENTITY_BONE,
        DRAW_RECT
    }

    public static class Function
    {
        public static void Call(Hash hash, params object[] arguments) => Call<object>(hash, arguments);

        public static T Call<T>(Hash hash, params object[] arguments)
        {
            object first = arguments.Length > 0 ? arguments[0] : null;
            switch (hash)
            {
                case Hash.GET_VEHICLE_ENGINE_HEALTH:
                    return (T)(object)((Vehicle)first).EngineHealth;
                case Hash.GET_VEHICLE_BODY_HEALTH:
                    return (T)(object)((Vehicle)first).BodyHealth;
                case Hash.GET_ENTITY_SPEED:
                    // A ped sitting in a vehicle moves with it.
                    var entity = first is Ped ped && ped.CurrentVehicle != null ? ped.CurrentVehicle : (Entity)first;
                    return (T)(object)entity.Speed;
                case Hash.GET_RANDOM_INT_IN_RANGE:
                    return (T)(object)Host.Random.Next((int)first, (int)arguments[1]);
                case Hash.SET_VEHICLE_ENGINE_ON:
                    ((Vehicle)first).IsEngineRunning = (bool)arguments[1];
                    return default(T);
                case Hash.SET_VEHICLE_TYRE_FIXED:
                    ((Vehicle)first).BurstTyres.Remove((int)arguments[1]);
                    return default(T);
                case Hash.GET_ENTITY_BONE_INDEX_BY_NAME:
                    return (T)(object)((Vehicle)first).Bones.IndexOf((string)arguments[1]);
                case Hash.GET_WORLD_POSITION_OF_ENTITY_BONE:
                    var vehicle = (Vehicle)first;
                    return (T)(object)(vehicle.Position + vehicle.Bones[(int)arguments[1]].Offset);
                case Hash.DRAW_RECT:
                    Host.Drawing.Add("rect " + string.Join(" ", arguments.Select(a => Convert.ToString(a, CultureInfo.InvariantCulture))));
                    return default(T);
            }
            // Any native not listed above throws here, whereas Function.Call in ScriptHookVDotNet
            // passes every hash on to the game.
            throw new NotSupportedException("The stand-in host does not handle " + hash);
        }
    }
}
