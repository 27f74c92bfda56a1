// Stand-in for real gamepads, written for this game: virtual SDL game controllers that MonoGame's
// DesktopGL GamePad.GetState(PlayerIndex) reads like ordinary pads, set from text lines.
// Loaded as a .NET startup hook (DOTNET_STARTUP_HOOKS=/path/VirtualGamePad.dll), so the game's code is unchanged;
// it calls the libSDL2-2.0.so.0 that MonoGame has loaded, through P/Invoke.
//
// Lines (standard input under the hook, or VirtualGamePads.Apply in the same process), names in any case:
//   "1 A down", "1 A up", "1 RT 1.0", "1 RX -0.5", "1 LY 0.7", "2 Start down", "wait 300" (milliseconds).
//   Pad 1..4 = PlayerIndex One..Four. Buttons: A B X Y Back Guide Start LS RS LB RB Up Down Left Right (d-pad).
//   Axes: LX LY RX RY (-1..1, Y positive up as in XNA), LT RT (0..1). "down" = 1, "up" = 0.
// Rule: a pad is attached when first named, and pads with lower numbers are attached before it, because
// MonoGame gives PlayerIndex values in the order pads arrive. When the game ends, SDL quits and the pads go
// with it; the next line naming a pad attaches them anew to the next game in the same process.
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

/// <summary>
/// .NET startup hook: gives SDL the virtual pads' mapping and starts a background thread that feeds
/// the pads from standard input.
/// </summary>
public static class StartupHook
{
    [DllImport("libc.so.6")]
    private static extern int setenv(string name, string value, int overwrite);

    public static void Initialize()
    {
        // SDL reads this when the game initialises it, before MonoGame loads its own controller database,
        // so nothing has to add a mapping from another thread while the game starts.
        string existing = Environment.GetEnvironmentVariable("SDL_GAMECONTROLLERCONFIG");
        setenv("SDL_GAMECONTROLLERCONFIG", VirtualGamePads.Mapping + (existing == null ? "" : "\n" + existing), 1);
        VirtualGamePads.MappingInEnvironment = true;
        var thread = new Thread(ReadStandardInput) { IsBackground = true, Name = "VirtualGamePad" };
        thread.Start();
    }

    private static void ReadStandardInput()
    {
        string line;
        while ((line = Console.In.ReadLine()) != null)
        {
            try
            {
                VirtualGamePads.Apply(line);
            }
            catch (Exception exception)
            {
                Console.Error.WriteLine("VirtualGamePad: " + line + ": " + exception.Message);
            }
        }
    }
}

/// <summary>
/// Virtual SDL game controllers with the standard layout. Apply may be called from any thread once the game
/// object has been constructed (MonoGame initialises SDL in the game's constructor); before that it waits.
/// MonoGame sees a newly attached pad when its SDL event loop runs (in Game.Run; Game.RunOneFrame polls SDL
/// events only in the first frame, so there attach the pads between the game's constructor and that frame).
/// </summary>
public static class VirtualGamePads
{
    private const string Library = "libSDL2-2.0.so.0";
    private const uint InitJoystick = 0x200;
    private const uint InitGameController = 0x2000;
    private const int JoystickTypeGameController = 1;

    private static readonly string[] ButtonNames = { "A", "B", "X", "Y", "Back", "Guide", "Start", "LS", "RS", "LB", "RB", "Up", "Down", "Left", "Right" };
    private static readonly string[] AxisNames = { "LX", "LY", "RX", "RY", "LT", "RT" };

    /// <summary>
    /// SDL's mapping for the virtual joysticks: SDL gives them a GUID of zeros ending in 'v' and the joystick type;
    /// buttons and axes in the order of ButtonNames and AxisNames, triggers on the positive half of their axis.
    /// </summary>
    internal const string Mapping = "00000000000000000000000000007601,Virtual Gamepad,a:b0,b:b1,x:b2,y:b3,back:b4,guide:b5,start:b6,"
        + "leftstick:b7,rightstick:b8,leftshoulder:b9,rightshoulder:b10,dpup:b11,dpdown:b12,dpleft:b13,dpright:b14,"
        + "leftx:a0,lefty:a1,rightx:a2,righty:a3,lefttrigger:+a4,righttrigger:+a5,";

    internal static bool MappingInEnvironment;

    private static readonly object Gate = new object();
    private static readonly int[] InstanceIds = { -1, -1, -1, -1 };
    private static bool resolverSet;

    [DllImport(Library)] private static extern uint SDL_WasInit(uint flags);
    [DllImport(Library)] private static extern int SDL_GameControllerAddMapping([MarshalAs(UnmanagedType.LPUTF8Str)] string mapping);
    [DllImport(Library)] private static extern int SDL_JoystickAttachVirtual(int type, int axes, int buttons, int hats);
    [DllImport(Library)] private static extern IntPtr SDL_JoystickOpen(int deviceIndex);
    [DllImport(Library)] private static extern IntPtr SDL_JoystickFromInstanceID(int instanceId);
    [DllImport(Library)] private static extern int SDL_JoystickInstanceID(IntPtr joystick);
    [DllImport(Library)] private static extern int SDL_IsGameController(int deviceIndex);
    [DllImport(Library)] private static extern int SDL_JoystickSetVirtualAxis(IntPtr joystick, int axis, short value);
    [DllImport(Library)] private static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);
    [DllImport(Library)] private static extern void SDL_JoystickUpdate();

    /// <summary>Applies one line such as "1 A down", "1 RX -0.5" or "wait 300"; blank lines and "#" comments do nothing.</summary>
    public static void Apply(string line)
    {
        string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0 || words[0].StartsWith('#'))
        {
            return;
        }
        if (words.Length == 2 && words[0].Equals("wait", StringComparison.OrdinalIgnoreCase))
        {
            Thread.Sleep(int.Parse(words[1], CultureInfo.InvariantCulture));
            return;
        }
        int pad = words.Length == 3 ? int.Parse(words[0], CultureInfo.InvariantCulture) : 0;
        if (pad < 1 || pad > 4)
        {
            throw new FormatException("expected \"PAD CONTROL VALUE\" with PAD 1..4, or \"wait MILLISECONDS\"");
        }
        float value = words[2].Equals("down", StringComparison.OrdinalIgnoreCase) ? 1
            : words[2].Equals("up", StringComparison.OrdinalIgnoreCase) ? 0
            : float.Parse(words[2], CultureInfo.InvariantCulture);
        int button = Array.FindIndex(ButtonNames, name => name.Equals(words[1], StringComparison.OrdinalIgnoreCase));
        int axis = Array.FindIndex(AxisNames, name => name.Equals(words[1], StringComparison.OrdinalIgnoreCase));
        if (button < 0 && axis < 0)
        {
            throw new FormatException("unknown control " + words[1]);
        }
        lock (Gate)
        {
            IntPtr joystick = Attach(pad);
            if (button >= 0)
            {
                SDL_JoystickSetVirtualButton(joystick, button, (byte)(value >= 0.5f ? 1 : 0));
            }
            else
            {
                // SDL's Y axes point down, XNA's up.
                float scaled = axis == 1 || axis == 3 ? -value : value;
                SDL_JoystickSetVirtualAxis(joystick, axis, (short)Math.Round(Math.Clamp(scaled, -1f, 1f) * 32767));
            }
            // Moves the new state into SDL now (SDL locks its joystick list for this), so GetState sees it at once.
            SDL_JoystickUpdate();
        }
    }

    /// <summary>Attaches pads 1..pad that SDL does not have (yet, or since the last game) and returns pad's joystick.</summary>
    private static IntPtr Attach(int pad)
    {
        WaitForGame();
        IntPtr joystick = IntPtr.Zero;
        for (int number = 1; number <= pad; number++)
        {
            joystick = InstanceIds[number - 1] < 0 ? IntPtr.Zero : SDL_JoystickFromInstanceID(InstanceIds[number - 1]);
            if (joystick != IntPtr.Zero)
            {
                continue;
            }
            if (number == 1 && !MappingInEnvironment)
            {
                SDL_GameControllerAddMapping(Mapping);
            }
            int deviceIndex = SDL_JoystickAttachVirtual(JoystickTypeGameController, AxisNames.Length, ButtonNames.Length, 0);
            if (SDL_IsGameController(deviceIndex) == 0)
            {
                Console.Error.WriteLine("VirtualGamePad: SDL does not take the virtual joystick for a game controller");
            }
            joystick = SDL_JoystickOpen(deviceIndex);
            InstanceIds[number - 1] = SDL_JoystickInstanceID(joystick);
        }
        return joystick;
    }

    /// <summary>
    /// Waits until the game has loaded SDL (and then calls that very file, not another libSDL2 on the machine)
    /// and has initialised SDL's joystick and game-controller subsystems.
    /// </summary>
    private static void WaitForGame()
    {
        if (!resolverSet)
        {
            string path;
            while ((path = FindLoadedSdl()) == null)
            {
                Thread.Sleep(20);
            }
            IntPtr handle = NativeLibrary.Load(path);
            NativeLibrary.SetDllImportResolver(typeof(VirtualGamePads).Assembly, (name, assembly, searchPath) => name == Library ? handle : IntPtr.Zero);
            resolverSet = true;
        }
        while (SDL_WasInit(InitJoystick | InitGameController) != (InitJoystick | InitGameController))
        {
            Thread.Sleep(20);
        }
    }

    private static string FindLoadedSdl()
    {
        foreach (string line in File.ReadLines("/proc/self/maps"))
        {
            int start = line.IndexOf('/');
            if (start >= 0 && line.Contains("/" + Library))
            {
                return line.Substring(start);
            }
        }
        return null;
    }
}
