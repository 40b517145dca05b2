// Stand-in for the rest of the Unity engine that the scripts call: Application, Debug,
// PlayerPrefs (kept in a file), Mathf, Color, Sprite (a blank placeholder with a name),
// RuntimePlatform, the inspector attributes and the coroutine yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// Only four platforms, numbered from zero; Unity's enum has many more members with other
    /// numbers, so casting a member to int gives different results.
    /// </summary>
    public enum RuntimePlatform
    {
        WindowsEditor,
        WindowsPlayer,
        Android,
        LinuxPlayer
    }

    public static class Application
    {
        // Set by the host from its settings.
        public static string dataPath { get; set; } = "";
        public static string productName { get; set; } = "";
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.WindowsPlayer;

        public static string streamingAssetsPath
        {
            // Always dataPath plus /StreamingAssets, even when platform is Android, where Unity
            // gives a location inside the APK.
            get { return dataPath + "/StreamingAssets"; }
        }

        /// <summary>There is no desktop shell here: the URL is printed.</summary>
        public static void OpenURL(string url)
        {
            Console.WriteLine("OpenURL " + url);
        }

        public static void Quit()
        {
            PlayerLoop.Quit();
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("Error: " + message);
        }

        public static void LogFormat(string format, params object[] args)
        {
            Console.WriteLine(format, args);
        }

        public static void LogException(Exception exception)
        {
            Console.WriteLine("Exception: " + exception);
        }
    }

    /// <summary>Kept as key=value lines in PlayerPrefs.txt beside the data folder.</summary>
    public static class PlayerPrefs
    {
        private static string FilePath
        {
            get { return Path.Combine(Path.GetDirectoryName(Path.GetFullPath(Application.dataPath)), "PlayerPrefs.txt"); }
        }

        private static Dictionary<string, string> Load()
        {
            Dictionary<string, string> prefs = new Dictionary<string, string>();
            if (File.Exists(FilePath))
            {
                foreach (string line in File.ReadAllLines(FilePath))
                {
                    int eq = line.IndexOf('=');
                    if (eq > 0)
                    {
                        prefs[line.Substring(0, eq)] = line.Substring(eq + 1);
                    }
                }
            }
            return prefs;
        }

        public static string GetString(string key, string defaultValue)
        {
            return Load().TryGetValue(key, out string value) ? value : defaultValue;
        }

        /// <summary>
        /// Each call rereads and rewrites the whole file, so a value is kept on disk at once; Unity
        /// holds changes in memory until Save or quit.
        /// </summary>
        public static void SetString(string key, string value)
        {
            Dictionary<string, string> prefs = Load();
            prefs[key] = value;
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, string> pair in prefs)
            {
                lines.Add(pair.Key + "=" + pair.Value);
            }
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllLines(FilePath, lines);
        }
    }

    public static class Mathf
    {
        public static int RoundToInt(float f)
        {
            return (int)Math.Round(f, MidpointRounding.ToEven);
        }

        public static int Clamp(int value, int min, int max)
        {
            return value < min ? min : value > max ? max : value;
        }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white
        {
            get { return new Color(1, 1, 1, 1); }
        }

        public override string ToString()
        {
            return string.Format("RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
        }
    }

    /// <summary>Art is a blank placeholder: a sprite is only its name.</summary>
    public class Sprite : Object
    {
        public Sprite(string name)
        {
            this.name = name;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SpaceAttribute : Attribute
    {
        public SpaceAttribute()
        {
        }

        public SpaceAttribute(float height)
        {
        }
    }

    public class YieldInstruction
    {
        internal virtual bool keepWaiting
        {
            get { return false; }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        private readonly float seconds;
        internal float until = -1;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }

        internal override bool keepWaiting
        {
            get
            {
                if (until < 0)
                {
                    until = PlayerLoop.time + seconds;
                }
                return PlayerLoop.time < until;
            }
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        public virtual bool isDone
        {
            // Always true in this base class, so yielding a plain AsyncOperation never waits;
            // Unity reports the state of the underlying operation.
            get { return true; }
        }

        internal override bool keepWaiting
        {
            get { return !isDone; }
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal readonly string methodName;
        internal bool done;
        private object waitingOn;
        private int resumeFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
            // An iterator's type is named after its method, e.g. "<LoadVersionInfo>d__5".
            string typeName = routine.GetType().Name;
            methodName = typeName.StartsWith("<") ? typeName.Substring(1, typeName.IndexOf('>') - 1) : typeName;
        }

        internal override bool keepWaiting
        {
            get { return !done; }
        }

        internal void Wait(object on, int frame)
        {
            waitingOn = on;
            resumeFrame = frame;
            if (on is WaitForSeconds w)
            {
                w.until = -1;
                bool unused = w.keepWaiting;
            }
        }

        /// <summary>null or a number waits a frame; a yield instruction waits until it is over.</summary>
        internal bool Ready()
        {
            if (PlayerLoop.frameCount < resumeFrame)
            {
                return false;
            }
            return !(waitingOn is YieldInstruction y) || !y.keepWaiting;
        }
    }
}
