// Stand-in for the Unity engine's frame loop and coroutine scheduler: frames of 0.1 s of
// simulated time that call Start and Update on every enabled MonoBehaviour of every active object.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        const float frameTime = 0.1f;
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        class Coroutine
        {
            public IEnumerator routine;
            public Action done;
            public float resumeAt;
        }

        static readonly List<Coroutine> coroutines = new List<Coroutine>();

        public static void Run(float seconds)
        {
            for (int frame = 0; frame < Math.Round(seconds / frameTime); frame++)
            {
                // Each frame lasts exactly 0.1 s and fixedTime equals time, unlike Unity, where
                // deltaTime follows real frame time.
                Time.deltaTime = frameTime;
                Time.time += frameTime;
                Time.fixedTime = Time.time;
                Time.frameCount++;
                foreach (GameObject go in GameObject.all.ToArray())
                {
                    foreach (Component c in go.components.ToArray())
                    {
                        if (c is MonoBehaviour b && b.enabled && go.activeInHierarchy && GameObject.all.Contains(go))
                        {
                            if (!b.started)
                            {
                                b.started = true;
                                Call(b, "Start");
                            }
                            Call(b, "Update");
                        }
                    }
                }
                foreach (Coroutine c in coroutines.ToArray())
                {
                    if (c.resumeAt <= Time.time + frameTime / 2) Step(c);
                }
            }
        }

        /// <summary>
        /// Only Start and Update are ever called here; Unity also calls Awake, OnEnable,
        /// FixedUpdate and LateUpdate.
        /// </summary>
        static void Call(MonoBehaviour b, string method)
        {
            b.GetType().GetMethod(method, flags, Type.EmptyTypes)?.Invoke(b, null);
        }

        internal static void StartCoroutine(IEnumerator routine, Action done)
        {
            Coroutine c = new Coroutine { routine = routine, done = done };
            coroutines.Add(c);
            Step(c);
        }

        static void Step(Coroutine c)
        {
            if (c.routine.MoveNext())
            {
                c.resumeAt = Time.time + (c.routine.Current is WaitForSeconds w ? w.seconds : frameTime);
                return;
            }
            coroutines.Remove(c);
            c.done();
        }

        public static void Reset()
        {
            GameObject.all.Clear();
            coroutines.Clear();
            Time.time = Time.fixedTime = Time.deltaTime = 0;
            Time.frameCount = 0;
            Mirror.NetworkServer.Reset();
        }
    }
}
