// Stand-in for Unity's player loop: Awake for every script, Start before a script's first
// Update, Update once a frame in the order the objects were created, until Application.Quit,
// then OnApplicationQuit. The script methods are private, so they are found by name.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly HashSet<MonoBehaviour> awoken = new HashSet<MonoBehaviour>();
        static readonly HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();
        static readonly Stopwatch stopwatch = new Stopwatch();

        /// <summary>
        /// Every object of the scene, in the order it was created.
        /// </summary>
        public static IReadOnlyList<GameObject> Objects => objects;

        /// <summary>
        /// Empties the scene before a new one is built.
        /// </summary>
        public static void Reset()
        {
            objects.Clear();
            awoken.Clear();
            started.Clear();
            Application.bQuitRequested = false;
            stopwatch.Restart();
        }

        /// <summary>
        /// Runs frames about 60 times a second until the game quits.
        /// </summary>
        public static void Run()
        {
            while (Frame())
                Thread.Sleep(16);
        }

        /// <summary>
        /// Runs one frame; after Application.Quit it sends OnApplicationQuit and returns false.
        /// </summary>
        public static bool Frame()
        {
            Time.time = (float)stopwatch.Elapsed.TotalSeconds;
            foreach (MonoBehaviour behaviour in Behaviours().Where(awoken.Add))
                Call(behaviour, "Awake");
            foreach (MonoBehaviour behaviour in Behaviours().Where(started.Add))
                Call(behaviour, "Start");
            foreach (MonoBehaviour behaviour in Behaviours().Where(started.Contains))
                Call(behaviour, "Update");
            if (!Application.bQuitRequested)
                return true;
            foreach (MonoBehaviour behaviour in Behaviours())
                Call(behaviour, "OnApplicationQuit");
            return false;
        }

        static List<MonoBehaviour> Behaviours() => objects.SelectMany(go => go.components.OfType<MonoBehaviour>()).ToList();

        /// <summary>
        /// As in Unity, an exception in one callback is logged and the loop goes on.
        /// </summary>
        static void Call(MonoBehaviour behaviour, string method)
        {
            try
            {
                behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(behaviour, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.Log(e.InnerException);
            }
        }
    }
}
