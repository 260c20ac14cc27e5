/*
 * Routes named events through one static table shared by the whole program: listeners register per
 * event name, and a broadcast under that name invokes those whose argument shape matches. The
 * table keeps each delegate until it is removed or Cleanup runs, so callers must pair their adds
 * and removes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public delegate void Callback();
public delegate void Callback<T> (T arg1);
public delegate void Callback<T, U> (T arg1, U arg2);
public delegate void Callback<T, U, V> (T arg1, U arg2, V arg3);


/// <summary>
/// These are keys for Messenger. A broadcaster and a listener meet only when both the constant and
/// the argument type agree.
/// </summary>
public static class GameEvent
{
    public const string MOVE = "move";
    public const string TARGETTED = "target";
    public const string KILLED_ENEMY = "killed_enemy";
    public const string RETURN_HIT = "return_hit";
    public const string KILLED_PLAYER = "killed_player";
    public const string SCORE_CHANGE = "score_change";
    public const string SCORE_MULTIPLY = "score_multiply";
    public const string KEY_GOT = "key_got";
}

/// <summary>
/// Listeners are kept per event name; a broadcast calls each one added under its name whose argument
/// types match its own, and does nothing when there is none.
/// </summary>
public static class Messenger
{
    /// <summary>
    /// A list may hold the same delegate more than once, and each entry is invoked per broadcast.
    /// Emptied lists stay in the table.
    /// </summary>
    private static Dictionary<string, List<Delegate>> eventTable = new Dictionary<string, List<Delegate>>();

    public static void AddListener(string eventType, Callback handler) { Add(eventType, handler); }
    public static void AddListener<T>(string eventType, Callback<T> handler) { Add(eventType, handler); }
    public static void RemoveListener(string eventType, Callback handler) { Remove(eventType, handler); }
    public static void RemoveListener<T>(string eventType, Callback<T> handler) { Remove(eventType, handler); }

    public static void Broadcast(string eventType)
    {
        // OfType keeps only delegates exactly of type Callback, so a Callback<int> added under the
        // same name is skipped here.
        foreach (Callback callback in Listeners(eventType).OfType<Callback>())
            callback();
    }

    public static void Broadcast<T>(string eventType, T arg1)
    {
        // T is fixed at the call site, so Broadcast(name, 1.5f) reaches only Callback<float>
        // listeners, not Callback<int> ones.
        foreach (Callback<T> callback in Listeners(eventType).OfType<Callback<T>>())
            callback(arg1);
    }

    public static void Cleanup()
    {
        eventTable.Clear();
    }

    private static void Add(string eventType, Delegate handler)
    {
        if (!eventTable.ContainsKey(eventType))
            eventTable[eventType] = new List<Delegate>();
        eventTable[eventType].Add(handler);
    }

    private static void Remove(string eventType, Delegate handler)
    {
        // List.Remove drops only the first matching entry, so a handler added twice needs two
        // removals. An unknown name is ignored.
        if (eventTable.ContainsKey(eventType))
            eventTable[eventType].Remove(handler);
    }

    // A copy, so that a listener may add or remove listeners while the broadcast runs.
    private static Delegate[] Listeners(string eventType)
    {
        return eventTable.ContainsKey(eventType) ? eventTable[eventType].ToArray() : new Delegate[0];
    }
}
