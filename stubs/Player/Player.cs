// Stand-in for the Unity player (not Unity): it plays the host's part for the start scene. It makes
// the scene's UIRoot canvas and the object with the Main script, runs about 30 frames a second
// until Application.Quit, and takes typed lines: the name of an active button clicks it, and
// "net wifi", "net carrier" or "net none" sets the device's network.
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public static class Program
    {
        public static void Main()
        {
            GameObject uiRoot = new GameObject("UIRoot", typeof(RectTransform));
            uiRoot.GetComponent<RectTransform>().sizeDelta = new Vector2(Screen.width, Screen.height);
            new GameObject("Main", typeof(global::Main));
            BlockingCollection<string> typed = new BlockingCollection<string>();
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    typed.Add(line.Trim());
                }
            }) { IsBackground = true }.Start();
            while (!Application.quitRequested)
            {
                string line;
                while (typed.TryTake(out line))
                {
                    Type(line);
                }
                Frame.Run();
                Thread.Sleep(33);
            }
        }

        static void Type(string line)
        {
            switch (line)
            {
                case "net wifi":
                    Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
                    break;
                case "net carrier":
                    Application.internetReachability = NetworkReachability.ReachableViaCarrierDataNetwork;
                    break;
                case "net none":
                    Application.internetReachability = NetworkReachability.NotReachable;
                    break;
                default:
                    GameObject obj = GameObject.Find(line);
                    Button button = obj == null ? null : obj.GetComponent<Button>();
                    if (button == null)
                    {
                        Console.WriteLine("[Player] no active button " + line);
                        return;
                    }
                    button.onClick.Invoke();
                    return;
            }
            Console.WriteLine("[Player] network: " + Application.internetReachability);
        }
    }
}
