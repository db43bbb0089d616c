// Stand-in for the PlayMaker visual-scripting plugin: a state machine component that takes events by
// name. It runs no graph; it remembers the events it got, in order.
using System.Collections.Generic;
using UnityEngine;

public class PlayMakerFSM : MonoBehaviour
{
    public readonly List<string> ReceivedEvents = new List<string>();

    public void SendEvent(string eventName)
    {
        ReceivedEvents.Add(eventName);
    }
}
