// Stand-in for an Xbox 360 controller (the machines have no gamepad): an SDL2 virtual joystick of
// type game controller (6 axes, 15 buttons, no hat), which MonoGame's GamePad sees as a real pad.
// Also a .NET startup hook (DOTNET_STARTUP_HOOKS=/path/to/Stubs.dll) that plugs in pad 0 and lets the
// game window's keyboard drive it.
//
// How MonoGame 3.8.6 (DesktopGL) numbers pads: on each SDL JOYDEVICEADDED event (handled in the event
// pump at the start of a frame) it walks all SDL device indices (SDL lists virtual devices in the order
// they were plugged) and gives each game controller it has not seen yet the LOWEST FREE PlayerIndex;
// a removal frees only that pad's index. So pad N would become a lower PlayerIndex if plugged while a
// lower pad is out. To keep pad N == PlayerIndex N, Attach(N) plugs "fillers" into the free lower
// indices, then a "marker" (a virtual joystick that is no game controller). MonoGame opens the marker
// last, after it has taken in the fillers and the pad; SDL then runs the marker's Update callback, which
// unplugs the fillers and moves SDL's end-of-poll event behind their removal events, so MonoGame
// drops them in the same event pump and the game never sees them.
// All state is guarded by SDL's own (recursive) joystick lock, which SDL holds during those callbacks.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Stubs
{
    public static unsafe class VirtualController
    {
        const string Sdl = "SDL2-2.0.so.0";
        const uint InitJoystick = 0x200;
        const uint PollSentinel = 0x7F00; // SDL_POLLSENTINEL: SDL_PollEvent returns 0 when it reaches it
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
        [DllImport(Sdl)] static extern IntPtr SDL_GameControllerFromInstanceID(int instanceId);
        [DllImport(Sdl)] static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);
        [DllImport(Sdl)] static extern int SDL_JoystickSetVirtualAxis(IntPtr joystick, int axis, short value);
        [DllImport(Sdl)] static extern void SDL_JoystickUpdate();
        [DllImport(Sdl)] static extern void SDL_LockJoysticks();
        [DllImport(Sdl)] static extern void SDL_UnlockJoysticks();
        [DllImport(Sdl)] static extern void SDL_FlushEvent(uint type);
        [DllImport(Sdl)] static extern int SDL_PeepEvents(byte* events, int numevents, int action, uint minType, uint maxType);

        sealed class Device { public int Instance; public IntPtr Handle, Cookie; }

        static readonly Device[] Pads = new Device[MaxPads];    // what the game sees; opened by us
        static readonly Device[] Fillers = new Device[MaxPads]; // hold free lower indices for a moment
        static readonly List<Device> Markers = new List<Device>();
        static long lastCookie;
        static bool plugging;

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
                if (Pads[pad] != null) return;
                plugging = true; // our own SDL_JoystickOpen runs OnSdlUpdate: not yet
                Device f = Fillers[pad];
                if (f != null)
                {   // it holds (or will get) this index in MonoGame already: it becomes the pad
                    Fillers[pad] = null;
                    f.Handle = SDL_JoystickOpen(IndexOf(f.Instance));
                    Pads[pad] = f;
                    return;
                }
                bool fillers = false;
                for (int k = 0; k < pad; k++)
                    if (Pads[k] == null && Fillers[k] == null) { Fillers[k] = Plug(1, false); fillers = true; }
                Pads[pad] = Plug(1, true);
                if (fillers) Markers.Add(Plug(0, false));
            }
            finally { plugging = false; SDL_UnlockJoysticks(); }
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
                Tidy(null);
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
            {
                if (Pads[i] != null && SDL_JoystickFromInstanceID(Pads[i].Instance) != Pads[i].Handle) Pads[i] = null;
                if (Fillers[i] != null && IndexOf(Fillers[i].Instance) < 0) Fillers[i] = null;
            }
            Markers.RemoveAll(m => IndexOf(m.Instance) < 0);
        }

        // type 1 = SDL_JOYSTICK_TYPE_GAMECONTROLLER (6 axes, 15 buttons); type 0 = a plain joystick (marker)
        static Device Plug(ushort type, bool open)
        {
            var d = new Device { Cookie = (IntPtr)(++lastCookie) };
            var desc = new VirtualJoystickDesc
            {
                version = 1, type = type, naxes = (ushort)(type == 1 ? 6 : 0), nbuttons = (ushort)(type == 1 ? 15 : 1),
                userdata = d.Cookie, // tells OnSdlUpdate which device SDL is updating
                Update = (IntPtr)(delegate* unmanaged<IntPtr, void>)&OnSdlUpdate,
            };
            int index = SDL_JoystickAttachVirtualEx(ref desc);
            if (index < 0) throw new InvalidOperationException("SDL_JoystickAttachVirtualEx failed");
            d.Instance = SDL_JoystickGetDeviceInstanceID(index);
            if (open && (d.Handle = SDL_JoystickOpen(index)) == IntPtr.Zero)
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

        // MonoGame has opened an SDL game controller for it (we never do), i.e. given it a PlayerIndex.
        static bool TakenIn(Device d) => SDL_GameControllerFromInstanceID(d.Instance) != IntPtr.Zero;

        // Unplugs the fillers once MonoGame has taken in every pad, and markers MonoGame has opened (or
        // that no filler needs any more).
        // `updating` (whose SDL Update is running) must not be unplugged: SDL still uses it afterwards.
        // Returns whether fillers were unplugged.
        static bool Tidy(Device updating)
        {
            bool released = false, pending = false;
            for (int i = 0; i < MaxPads; i++) pending |= Pads[i] != null && !TakenIn(Pads[i]);
            for (int i = 0; i < MaxPads && !pending; i++)
            {
                Device f = Fillers[i];
                if (f == null || f == updating) continue;
                Fillers[i] = null;
                Unplug(f);
                released = true;
            }
            bool fillersLeft = Array.Exists(Fillers, f => f != null);
            Markers.RemoveAll(m => m != updating && (!fillersLeft || SDL_JoystickFromInstanceID(m.Instance) != IntPtr.Zero) && Unplugged(m));
            return released;
        }

        static bool Unplugged(Device d) { Unplug(d); return true; }

        // desc.Update of every device we plug: SDL calls it with its joystick lock held, from
        // SDL_JoystickUpdate (each event pump) for opened virtual joysticks, and once from SDL_JoystickOpen
        // when a device is first opened - for a marker that is MonoGame taking in new devices, in index
        // order, inside its event loop: everything plugged before the marker has its PlayerIndex now.
        [UnmanagedCallersOnly]
        static void OnSdlUpdate(IntPtr cookie)
        {
            try
            {
                if (plugging) return;
                Device updating = Markers.Find(m => m.Cookie == cookie);
                for (int i = 0; i < MaxPads && updating == null; i++)
                    if (Fillers[i] != null && Fillers[i].Cookie == cookie) updating = Fillers[i];
                bool inMarkerOpen = updating != null && Markers.Contains(updating);
                if (Tidy(updating) && inMarkerOpen)
                {   // let this same SDL_PollEvent loop see the removals: its end-of-poll event goes behind them
                    // (SDL_HasEvent/SDL_PeepEvents do not see that event; SDL_FlushEvent does remove it)
                    SDL_FlushEvent(PollSentinel);
                    byte* ev = stackalloc byte[64]; // sizeof(SDL_Event) is 56
                    new Span<byte>(ev, 64).Clear();
                    *(uint*)ev = PollSentinel;
                    SDL_PeepEvents(ev, 1, 0 /* SDL_ADDEVENT */, 0, 0);
                }
            }
            catch { }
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
