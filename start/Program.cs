// The start: does Android's part for CarSnap on the stand-in of stubs/ and no more. It creates
// MainActivity and calls OnCreate on the main loop, then takes one command a line from its input,
// runs the main loop a while and prints what the shown page says. The phone's state is the device
// file that CARSNAP_DEVICE_FILE names. Debug output (logcat) goes to standard error.
//   tap TEXT | type NAME TEXT | toggle NAME on|off | pick NAME ITEM | press NAME MS [ROW]
//   menu | back | bluetooth ADDRESS (that device's ACL disconnect) | wait MS
using System;
using System.Diagnostics;
using Android.OS;
using CarSnap.Droid;
using Xamarin.Forms.Platform.Android;

namespace CarSnap.Start
{
    public static class Phone
    {
        public static MainActivity Activity { get; private set; }

        public static void Start()
        {
            MainLoop.Post(() =>
            {
                Activity = new MainActivity();
                Activity.PerformCreate(new Bundle());
            });
            MainLoop.Run(1500);
        }

        public static void Run(string line)
        {
            var words = line.Split(' ', 2);
            var rest = words.Length > 1 ? words[1] : string.Empty;
            var args = rest.Split(' ');
            var wait = words[0] == "wait" ? int.Parse(rest) : words[0] == "press" ? int.Parse(args[1]) + 600 : 600;
            Exception error = null;
            MainLoop.Post(() =>
            {
                try
                {
                    Do(words[0], rest, args);
                }
                catch (Exception e)
                {
                    error = e;
                }
            });
            MainLoop.Run(wait);
            if (error != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
        }

        static void Do(string command, string rest, string[] args)
        {
            switch (command)
            {
                case "tap": Screen.Tap(rest); break;
                case "type": Screen.Type(args[0], rest.Substring(args[0].Length).Trim()); break;
                case "toggle": Screen.Toggle(args[0], args[1] == "on"); break;
                case "pick": Screen.Pick(args[0], rest.Substring(args[0].Length).Trim()); break;
                case "press": Screen.Press(args[0], int.Parse(args[1]), args.Length > 2 ? int.Parse(args[2]) : 0); break;
                case "menu": Screen.Menu(); break;
                case "back": Screen.Back(); break;
                case "bluetooth": Screen.Bluetooth(Android.Bluetooth.BluetoothDevice.ActionAclDisconnected, rest); break;
                case "wait": break;
                default: throw new ArgumentException("Unknown command: " + command);
            }
        }

        public static void Main()
        {
            Trace.Listeners.Add(new ConsoleTraceListener(true));
            Start();
            Console.WriteLine(Screen.Describe());
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length == 0)
                    continue;
                Console.WriteLine("> " + line);
                Run(line.Trim());
                Console.WriteLine(Screen.Describe());
            }
        }
    }
}
