// The start: builds the game's scene, runs the player loop and reads input lines from standard input.
using System;
using System.Globalization;
using System.IO;
using LocalServer;
using SignIn;

namespace Example
{
    public static class Program
    {
        /// <summary>
        /// Printed at start, for any unknown command, and after any command that throws.
        /// </summary>
        private const string Help = "commands: tap <Component>.<Method> [arg] | tap <Component>.<buttonField> [row] | tap-map <level> | restart [<prefs file>] | drag <x1> <y1> <x2> <y2> [<x3> <y3> ...] | key <KeyCode> | wait <seconds> | show | quit";

        public static int Main(string[] args)
        {
            // The first argument is the prefs file. Without it, playerprefs.json next to the
            // executable is used. A restart with no argument returns to this path.
            string prefsPath = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "playerprefs.json");
            // The game's server runs on this machine; the player has a local account for both
            // sign-in stand-ins, with a few friends.
            GameServer server = new GameServer("YOUR_REQUEST_SALT");
            // One server and its URL serve every scene, including those made by restart, until
            // quit or end of input.
            string serverUrl = server.Start();
            VkStandIn.LocalAccount = new Account { Id = "1001", Name = "Player", Token = "vk-token" };
            FacebookStandIn.LocalAccount = new Account { Id = "2001", Name = "Player", Token = "fb-token" };
            // Adds 45 friends outside the game, with ids 3000 to 3044 and names "Friend 0" to
            // "Friend 44".
            for (int i = 0; i < 45; i++)
            {
                VkStandIn.FriendsNotInGame.Add(new Account { Id = (3000 + i).ToString(), Name = "Friend " + i });
            }
            VkStandIn.FriendsInGame.Add(new Account { Id = "4000", Name = "Anna" });
            GameScene scene = Begin(prefsPath, serverUrl);
            Console.WriteLine(Help);
            Console.Write(scene.Show());
            string line;
            // ReadLine gives null at end of input. The loop then ends and the same shutdown as
            // quit follows.
            while ((line = Console.ReadLine()) != null)
            {
                // Repeated spaces give no empty words. A blank line gives zero words and is
                // skipped.
                string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }
                // A missing argument (words[1] out of range), a bad number, or a throw inside the
                // scene all end here. Help is printed and the loop goes on, keeping whatever the
                // command already changed.
                try
                {
                    switch (words[0])
                    {
                        case "tap":
                            // With no third word, the argument passed is null.
                            Console.WriteLine(scene.Tap(words[1], words.Length > 2 ? words[2] : null) ? "ok" : "no active button for " + words[1]);
                            break;
                        case "tap-map":
                            Console.WriteLine(scene.TapMap(int.Parse(words[1])) ? "ok" : "no map element " + words[1] + " on an open map");
                            break;
                        case "restart":
                            // The game ends as on a phone; a new one starts with that saved data
                            // against the same server; the sign-in sessions end with it.
                            scene.Quit();
                            VkStandIn.Logout();
                            FacebookStandIn.Logout();
                            // A file named here is used only for this scene. prefsPath is not
                            // changed, so a later bare restart goes back to it.
                            scene = Begin(words.Length > 1 ? words[1] : prefsPath, serverUrl);
                            Console.Write(scene.Show());
                            break;
                        case "drag":
                            // The command plus at least two points gives five words or more, and
                            // an odd total. For example, "drag 0 0 1 1 2 2" has 7 words, while 6
                            // words would leave one x without a y.
                            if (words.Length < 5 || words.Length % 2 == 0)
                            {
                                throw new FormatException();
                            }
                            // words[1..] drops the command word, leaving a flat array x1, y1, x2,
                            // y2, and so on.
                            scene.Drag(Array.ConvertAll(words[1..], Number));
                            Console.WriteLine("ok");
                            break;
                        case "key":
                            scene.Key(words[1]);
                            Console.WriteLine("ok");
                            break;
                        case "wait":
                            // The seconds are parsed like the coordinates, so "wait 0.5" works on
                            // any locale.
                            scene.Wait(Number(words[1]));
                            Console.WriteLine("ok");
                            break;
                        case "show":
                            Console.Write(scene.Show());
                            break;
                        case "quit":
                            scene.Quit();
                            server.Stop();
                            // Returning here skips the Quit and Stop after the loop, so each runs
                            // once.
                            return 0;
                        default:
                            Console.WriteLine(Help);
                            break;
                    }
                }
                catch (Exception)
                {
                    Console.WriteLine(Help);
                }
            }
            scene.Quit();
            server.Stop();
            return 0;
        }

        /// <summary>
        /// Starts the scene on a device with an advertising id and a network, so the ad-id post
        /// reaches the local server.
        /// </summary>
        private static GameScene Begin(string prefsPath, string serverUrl)
        {
            GameScene scene = GameScene.Start(prefsPath, serverUrl);
            // Each Begin, including one after restart, sets the same advertising id and
            // reachability again.
            UnityEngine.Application.AdvertisingId = "example-ad-id";
            UnityEngine.Application.internetReachability = UnityEngine.NetworkReachability.ReachableViaLocalAreaNetwork;
            return scene;
        }

        private static float Number(string text)
        {
            // The invariant culture makes the dot the decimal separator whatever the machine's
            // locale. Text that is not a number throws, and the loop answers it with Help.
            return float.Parse(text, CultureInfo.InvariantCulture);
        }
    }
}
