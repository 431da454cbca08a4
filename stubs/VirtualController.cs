// Stand-in for an Xbox 360 controller (the machines have no gamepad): an SDL2 virtual joystick of
// type game controller (6 axes, 15 buttons, no hat), which MonoGame's GamePad sees as a real pad.
// Also a .NET startup hook (DOTNET_STARTUP_HOOKS=/path/to/Stubs.dll) that plugs in pad 0 and lets the
// game window's keyboard drive it.
//
// MonoGame 3.8.6 (DesktopGL) gives each game controller it has not seen yet the lowest free PlayerIndex,
// in its event pump at the start of a frame. So pad N is PlayerIndex N when the lower pads are in when
// it is plugged, as with the startup hook (pad 0 alone) and the tests (pad 0 first, then pad 1).
// All state is guarded by SDL's own joystick lock.
using System;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Stubs
{
    public static unsafe class VirtualController
    {
        const string Sdl = "SDL2-2.0.so.0";
        const uint InitJoystick = 0x200;
        const int MaxPads = 4;            // PlayerIndex.One .. Four

        [StructLayout(LayoutKind.Sequential)]
        struct VirtualJoystickDesc // SDL_VirtualJoystickDesc, SDL_VIRTUAL_JOYSTICK_DESC_VERSION 1
        {
            public ushort version, type, naxes, nbuttons, nhats, vendor_id, product_id, padding;
            public uint button_mask, axis_mask;
            public IntPtr name, userdata, Update, SetPlayerIndex, Rumble, RumbleTriggers, SetLED, SendEffect;
        }

        [DllImport(Sdl)] internal static extern uint SDL_WasInit(uint flags);
        [DllImport(Sdl)] internal static extern byte* SDL_GetKeyboardState(out int numkeys);
        [DllImport(Sdl)] static extern int SDL_JoystickAttachVirtualEx(ref VirtualJoystickDesc desc);
        [DllImport(Sdl)] static extern int SDL_JoystickDetachVirtual(int deviceIndex);
        [DllImport(Sdl)] static extern IntPtr SDL_JoystickOpen(int deviceIndex);
        [DllImport(Sdl)] static extern void SDL_JoystickClose(IntPtr joystick);
        [DllImport(Sdl)] static extern int SDL_NumJoysticks();
        [DllImport(Sdl)] static extern int SDL_JoystickGetDeviceInstanceID(int deviceIndex);
        [DllImport(Sdl)] static extern IntPtr SDL_JoystickFromInstanceID(int instanceId);
        [DllImport(Sdl)] static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);
        [DllImport(Sdl)] static extern int SDL_JoystickSetVirtualAxis(IntPtr joystick, int axis, short value);
        [DllImport(Sdl)] static extern void SDL_JoystickUpdate();
        [DllImport(Sdl)] static extern void SDL_LockJoysticks();
        [DllImport(Sdl)] static extern void SDL_UnlockJoysticks();

        sealed class Device { public int Instance; public IntPtr Handle; }

        static readonly Device[] Pads = new Device[MaxPads];    // what the game sees; opened by us

        /// <summary>Plugs in pad (0 = PlayerIndex.One). Seen by GamePad.GetState after MonoGame's next event pump.</summary>
        public static void Attach(int pad)
        {
            Check(pad);
            if ((SDL_WasInit(InitJoystick) & InitJoystick) == 0)
                throw new InvalidOperationException("SDL's joystick subsystem is not up: construct the MonoGame Game first.");
            SDL_LockJoysticks();
            try
            {
                Prune();
                if (Pads[pad] == null) Pads[pad] = Plug();
            }
            finally { SDL_UnlockJoysticks(); }
        }

        /// <summary>Unplugs pad: GamePad.GetState(...).IsConnected is false after MonoGame's next event pump.</summary>
        public static void Detach(int pad)
        {
            Check(pad);
            SDL_LockJoysticks();
            try
            {
                Prune();
                Device d = Pads[pad];
                if (d == null) return;
                Pads[pad] = null;
                Unplug(d);
            }
            finally { SDL_UnlockJoysticks(); }
        }

        public static bool IsAttached(int pad)
        {
            Check(pad);
            SDL_LockJoysticks();
            try { Prune(); return Pads[pad] != null; }
            finally { SDL_UnlockJoysticks(); }
        }

        /// <summary>Presses or releases a button; GamePad.GetState shows it at once (no frame needed).
        /// On a pad that is not attached it does nothing (a new Attach starts with all released).</summary>
        public static void SetButton(int pad, Buttons button, bool down)
        {
            Check(pad);
            int b = SdlButton(button);
            if (b < 0) throw new ArgumentException("Not a button of the virtual controller: " + button, nameof(button));
            Set(pad, b, down);
            SDL_JoystickUpdate();
        }

        /// <summary>Left stick in XNA convention: X right, Y up, each -1..1. GamePad.GetState shows it at once.</summary>
        public static void SetLeftStick(int pad, Vector2 value)
        {
            Check(pad);
            SetStick(pad, value.X, value.Y);
            SDL_JoystickUpdate();
        }

        // ---- without SDL_JoystickUpdate: the startup hook relies on the game's own event pump ----

        internal static void Set(int pad, int sdlButton, bool down)
        {
            SDL_LockJoysticks();
            try
            {
                Device d = Live(pad);
                if (d != null) SDL_JoystickSetVirtualButton(d.Handle, sdlButton, (byte)(down ? 1 : 0));
            }
            finally { SDL_UnlockJoysticks(); }
        }

        internal static void SetStick(int pad, float x, float y)
        {
            SDL_LockJoysticks();
            try
            {
                Device d = Live(pad);
                if (d == null) return;
                SDL_JoystickSetVirtualAxis(d.Handle, 0, Axis(x));
                SDL_JoystickSetVirtualAxis(d.Handle, 1, Axis(-y)); // SDL's lefty is positive down
            }
            finally { SDL_UnlockJoysticks(); }
        }

        static short Axis(float v)
        {
            if (float.IsNaN(v)) v = 0;
            v = Math.Clamp(v, -1f, 1f);
            return (short)Math.Round(v < 0 ? v * 32768f : v * 32767f); // MonoGame divides by the same
        }

        static int SdlButton(Buttons b)
        {
            switch (b)
            {
                case Buttons.A: return 0;
                case Buttons.B: return 1;
                case Buttons.X: return 2;
                case Buttons.Y: return 3;
                case Buttons.Back: return 4;
                case Buttons.Start: return 6;
                case Buttons.LeftStick: return 7;
                case Buttons.RightStick: return 8;
                case Buttons.LeftShoulder: return 9;
                case Buttons.RightShoulder: return 10;
                case Buttons.DPadUp: return 11;
                case Buttons.DPadDown: return 12;
                case Buttons.DPadLeft: return 13;
                case Buttons.DPadRight: return 14;
                default: return -1;
            }
        }

        static void Check(int pad)
        {
            if (pad < 0 || pad >= MaxPads) throw new ArgumentOutOfRangeException(nameof(pad), pad, "0..3 (PlayerIndex.One..Four)");
        }

        // ---- all below: the caller holds SDL's joystick lock ----

        static Device Live(int pad)
        {
            Device d = Pads[pad];
            return d != null && SDL_JoystickFromInstanceID(d.Instance) == d.Handle ? d : null;
        }

        // Forget devices that died with SDL (a disposed Game quits SDL; a later Game starts it anew).
        static void Prune()
        {
            for (int i = 0; i < MaxPads; i++)
                if (Pads[i] != null && SDL_JoystickFromInstanceID(Pads[i].Instance) != Pads[i].Handle) Pads[i] = null;
        }

        // type 1 = SDL_JOYSTICK_TYPE_GAMECONTROLLER (6 axes, 15 buttons)
        static Device Plug()
        {
            var d = new Device();
            var desc = new VirtualJoystickDesc { version = 1, type = 1, naxes = 6, nbuttons = 15 };
            int index = SDL_JoystickAttachVirtualEx(ref desc);
            if (index < 0) throw new InvalidOperationException("SDL_JoystickAttachVirtualEx failed");
            d.Instance = SDL_JoystickGetDeviceInstanceID(index);
            if ((d.Handle = SDL_JoystickOpen(index)) == IntPtr.Zero)
                throw new InvalidOperationException("SDL_JoystickOpen failed");
            return d;
        }

        static void Unplug(Device d)
        {
            int index = IndexOf(d.Instance);
            if (index >= 0) SDL_JoystickDetachVirtual(index);
            if (d.Handle != IntPtr.Zero) SDL_JoystickClose(d.Handle);
            d.Handle = IntPtr.Zero;
        }

        static int IndexOf(int instance)
        {
            int n = SDL_NumJoysticks();
            for (int i = 0; i < n; i++)
                if (SDL_JoystickGetDeviceInstanceID(i) == instance) return i;
            return -1;
        }
    }
}

// .NET startup hook: DOTNET_STARTUP_HOOKS=/path/to/Stubs.dll runs this before the game's Main.
internal static class StartupHook
{
    public static void Initialize()
    {
        new System.Threading.Thread(Run) { IsBackground = true, Name = "VirtualController keyboard" }.Start();
    }

    // SDL scancodes
    const int Return = 40, Escape = 41, Backspace = 42, Space = 44, Right = 79, Left = 80, Down = 81, Up = 82;
    static int Letter(char c) => 4 + (c - 'a');

    // (key, SDL button): Space A, Escape B, X X, Y Y, Backspace Back, Return Start, E left stick,
    // R right stick, Q left shoulder, W right shoulder, arrows d-pad (and the left stick, below)
    static readonly (int key, int button)[] Map =
    {
        (Space, 0), (Escape, 1), (Letter('x'), 2), (Letter('y'), 3), (Backspace, 4), (Return, 6),
        (Letter('e'), 7), (Letter('r'), 8), (Letter('q'), 9), (Letter('w'), 10),
        (Up, 11), (Down, 12), (Left, 13), (Right, 14),
    };

    static unsafe void Run()
    {
        try
        {
            while ((Stubs.VirtualController.SDL_WasInit(0x200) & 0x200) == 0) System.Threading.Thread.Sleep(5);
            Stubs.VirtualController.Attach(0);
            bool uWasDown = false, force = true, sdlUp = true;
            var was = new bool[Map.Length];
            while (true)
            {
                System.Threading.Thread.Sleep(5);
                if ((Stubs.VirtualController.SDL_WasInit(0x200) & 0x200) == 0) { sdlUp = false; continue; }
                if (!sdlUp) { sdlUp = true; Stubs.VirtualController.Attach(0); force = true; } // SDL started anew
                byte* k = Stubs.VirtualController.SDL_GetKeyboardState(out int n);
                if (k == null || n <= Up) continue;

                bool u = k[Letter('u')] != 0; // U: unplug / plug back pad 0 (PlayerIndex.One)
                if (u && !uWasDown)
                {
                    if (Stubs.VirtualController.IsAttached(0)) Stubs.VirtualController.Detach(0);
                    else { Stubs.VirtualController.Attach(0); force = true; }
                }
                uWasDown = u;

                // only changes of keys are passed on, so test code may drive pad 0 as well
                bool arrows = force;
                for (int i = 0; i < Map.Length; i++)
                {
                    bool down = k[Map[i].key] != 0;
                    if (down == was[i] && !force) continue;
                    was[i] = down;
                    Stubs.VirtualController.Set(0, Map[i].button, down);
                    arrows |= Map[i].button >= 11;
                }
                if (arrows) Stubs.VirtualController.SetStick(0, k[Right] - k[Left], k[Up] - k[Down]);
                force = false;
            }
        }
        catch
        {
            // not a MonoGame/SDL program, or SDL went away: the hook must never break the program
        }
    }
}
