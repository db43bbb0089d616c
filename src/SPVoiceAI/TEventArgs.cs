/*
 * Carries one untyped payload and an optional text argument, defaulting to empty, from voice
 * components to their handlers.
 */
using System;
using UnityEngine;

namespace SPVoiceAI
{
    // 用于事件传参
    public class TEventArgs : EventArgs
    {
        public TEventArgs(object obj, string arg = "")
        {
            Obj = obj;
            Arg = arg;
        }

        public object Obj { get; private set; }
        public string Arg { get; private set; }
    }
}
