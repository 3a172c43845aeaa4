/*
 * Gives static methods that wrap an action and its arguments in a closure and hand it to one
 * shared InvokePump through BeginInvoke. The first instance's Awake creates that pump, and this
 * component's Update calls the pump's Update each frame. Because of this, every call depends on a
 * live instance in a scene.
 */
using System;
using System.Net;
using UnityEngine;
using ObneTro.Utility;

namespace ObneTro.Lib.Unity.Threading
{
    public class UnityMainThreadHelper : MonoBehaviour
    {
        static InvokePump pump;
        static UnityMainThreadHelper singleton;

        void Awake()
        {
            DontDestroyOnLoad(this);
            // Only the first instance to wake keeps the pump. A later one logs a warning and
            // destroys its own GameObject, after DontDestroyOnLoad has already been applied to it.
            if (singleton != null)
            {
                Debug.LogWarning("Multiple MainThread InvokePumps were added to the scene.");
                Destroy(gameObject);
                return;
            }

            pump = new InvokePump();
            singleton = this;
        }

        public static int MainThreadId()
        {
            if (pump != null)
            {
                return pump.MainThreadId;
            }
            // A result of -1 means no instance has woken yet.
            return -1;
        }

        public static InvokePump Pump => pump;

        public static void Call(Action func)
        {
            // Before any Awake the pump is null and the action is dropped with no message. The
            // same holds for every Call overload.
            if (pump != null)
            {
                pump.BeginInvoke(() => func());
            }
        }

        public static void Call<A>(Action<A> func, A obj1)
        {
            if (pump != null)
            {
                pump.BeginInvoke(() => func(obj1));
            }
        }

        public static void Call<A, B>(Action<A, B> func, A obj1, B obj2)
        {
            if (pump != null)
            {
                pump.BeginInvoke(() => func(obj1, obj2));
            }
        }

        public static void Call<A, B, C>(Action<A, B, C> func, A obj1, B obj2, C obj3)
        {
            if (pump != null)
            {
                pump.BeginInvoke(() => func(obj1, obj2, obj3));
            }
        }

        public static void Call<A, B, C, D>(Action<A, B, C, D> func, A obj1, B obj2, C obj3, D obj4)
        {
            if (pump != null)
            {
                pump.BeginInvoke(() => func(obj1, obj2, obj3, obj4));
            }
        }

        public static void CallWebServiceCallback(Action<int, HttpStatusCode, string, WebHeaderCollection> func, int id, HttpStatusCode code, string response, WebHeaderCollection header)
        {
            if (pump != null)
            {
                pump.BeginInvoke(() => func(id, code, response, header));
            }
        }

        void Update()
        {
            if (pump != null)
            {
                pump.Update();
            }
        }

    }
}
