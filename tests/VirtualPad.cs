using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework.Input;

namespace MeteorMadness.Tests
{
    /// <summary>
    /// A gamepad for player one: an SDL virtual game controller made in the SDL library MonoGame
    /// loaded, and handed to MonoGame as its event loop hands over a plugged-in pad (GamePad.AddDevice).
    /// The game then reads it through GamePad.GetState as it would a real pad. Plug it in after
    /// the harness has started the game (which starts SDL) and dispose it before the harness.
    /// </summary>
    public sealed class VirtualPad : IDisposable
    {
        // SDL_JOYSTICK_TYPE_GAMECONTROLLER. SDL maps such a pad's button n to SDL_GameControllerButton n,
        // so the indexes below are SDL's enum values.
        private const int GameControllerType = 1;
        private static readonly Dictionary<Buttons, int> buttonIndex = new Dictionary<Buttons, int>
        {
            { Buttons.A, 0 }, { Buttons.B, 1 }, { Buttons.X, 2 }, { Buttons.Y, 3 },
            { Buttons.Back, 4 }, { Buttons.BigButton, 5 }, { Buttons.Start, 6 },
            { Buttons.LeftStick, 7 }, { Buttons.RightStick, 8 },
            { Buttons.LeftShoulder, 9 }, { Buttons.RightShoulder, 10 },
            { Buttons.DPadUp, 11 }, { Buttons.DPadDown, 12 }, { Buttons.DPadLeft, 13 }, { Buttons.DPadRight, 14 }
        };

        private static readonly Type gamePad = typeof(GamePad);
        private readonly GameHarness harness;
        private readonly int deviceIndex;

        static VirtualPad()
        {
            // "SDL2" below resolves to the very library MonoGame opened: Debian's on Arm, the one
            // MonoGame ships in runtimes/linux-x64/native on x86.
            IntPtr sdl = (IntPtr)gamePad.Assembly.GetType("Sdl").GetField("NativeLibrary").GetValue(null);
            NativeLibrary.SetDllImportResolver(typeof(VirtualPad).Assembly, (name, assembly, path) => name == "SDL2" ? sdl : IntPtr.Zero);
        }

        public VirtualPad(GameHarness harness)
        {
            this.harness = harness;
            deviceIndex = SDL_JoystickAttachVirtual(GameControllerType, 6, 15, 0);
            Assert(deviceIndex >= 0);
            Call("AddDevice", deviceIndex);
        }

        /// <summary>Holds the button down for two frames, then releases it for one, like GameHarness.Press.</summary>
        public void Press(Buttons button)
        {
            Hold(button, true);
            harness.Frames(2);
            Hold(button, false);
            harness.Frames(1);
        }

        public void Hold(Buttons button, bool down)
        {
            Assert(SDL_JoystickSetVirtualButton(Joystick(), buttonIndex[button], (byte)(down ? 1 : 0)) == 0);
            // The new state reaches the game once SDL updates its pads, which its event pump would do.
            SDL_GameControllerUpdate();
        }

        /// <summary>Sets an axis (SDL's order: 0 is the left stick's X) to a value from -32768 to 32767.</summary>
        public void Axis(int axis, short value)
        {
            Assert(SDL_JoystickSetVirtualAxis(Joystick(), axis, value) == 0);
            SDL_GameControllerUpdate();
        }

        /// <summary>Unplugs the pad: MonoGame forgets it (as on SDL's removal event) and SDL drops it.</summary>
        public void Dispose()
        {
            Call("RemoveDevice", SDL_JoystickGetDeviceInstanceID(deviceIndex));
            SDL_JoystickDetachVirtual(deviceIndex);
        }

        private IntPtr Joystick()
        {
            return SDL_JoystickFromInstanceID(SDL_JoystickGetDeviceInstanceID(deviceIndex));
        }

        private static void Call(string method, int argument)
        {
            gamePad.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { argument });
        }

        private static void Assert(bool succeeded)
        {
            if (!succeeded)
                throw new InvalidOperationException("SDL virtual pad: " + Marshal.PtrToStringUTF8(SDL_GetError()));
        }

        [DllImport("SDL2")] private static extern int SDL_JoystickAttachVirtual(int type, int axes, int buttons, int hats);
        [DllImport("SDL2")] private static extern int SDL_JoystickDetachVirtual(int deviceIndex);
        [DllImport("SDL2")] private static extern int SDL_JoystickGetDeviceInstanceID(int deviceIndex);
        [DllImport("SDL2")] private static extern IntPtr SDL_JoystickFromInstanceID(int instanceId);
        [DllImport("SDL2")] private static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);
        [DllImport("SDL2")] private static extern int SDL_JoystickSetVirtualAxis(IntPtr joystick, int axis, short value);
        [DllImport("SDL2")] private static extern void SDL_GameControllerUpdate();
        [DllImport("SDL2")] private static extern IntPtr SDL_GetError();
    }
}
