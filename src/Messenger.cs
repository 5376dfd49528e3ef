using System;
using System.Collections.Generic;

/// <summary>
/// message manager,detail: http://wiki.unity3d.com/index.php?title=CSharpMessenger_Extended
/// </summary>
static public class Messenger
{
    //define our event table
    private static Dictionary<string, System.Delegate> eventTable = new Dictionary<string, System.Delegate>();
    

    //-------------For not parameter---------------------
    //Adds the listener       
    public static void AddListener(string eventType, Callback handler)
    {
        // Locks the table so the check, insert and combine happen as one step; the key is first
        // stored with a null delegate, and adding a handler to null yields just that handler.
        lock (eventTable)
        {
            //Add an event
            if (!eventTable.ContainsKey(eventType))
                eventTable.Add(eventType, null);

            //Add the event handler
            eventTable[eventType] = (Callback)eventTable[eventType] + handler;

        }
    }

    //Remove listener
    public static void RemoveListener(string eventType, Callback handler)
    {
        // Removing a handler that was never added leaves the delegate unchanged; the key is
        // removed only once its delegate becomes null.
        lock (eventTable)
        {
            //Remove an event
            if (eventTable.ContainsKey(eventType))
            {
                //Remove the event handler
                eventTable[eventType] = (Callback)eventTable[eventType] - handler;

                //If there is no remain handler, remove the event
                if (eventTable[eventType] == null)
                    eventTable.Remove(eventType);
            }
        }
    }

    //invoke
    public static void Invoke(string eventType)
    {
        // Invoke reads the table under the lock and calls the handlers after releasing it. A delegate stored under the same key with
        // another signature fails the cast and is skipped without an error.
        System.Delegate d;
        lock (eventTable)
        {
            eventTable.TryGetValue(eventType, out d);
        }

        //Get the event
        if (d != null)
        {
            Callback callback = d as Callback;
            //Invoke event
            if (callback != null)
                callback();
        }
    }

}

/// <summary>
/// Event table for one-argument callbacks. Each closed type Messenger&lt;T&gt; has its own static
/// table, so a listener added under one T is never called by an Invoke with another T.
/// </summary>
static public class Messenger<T>
{
    //define our event table
    private static Dictionary<string, Delegate> eventTable = new Dictionary<string, Delegate>();

    //Gets the listener for the given event
    public static Delegate GetListener(string eventType)
    {
        // Returns null both for an unknown key and when no handler is stored.
        lock (eventTable)
        {
            if (!eventTable.ContainsKey(eventType))
                return null;
            return eventTable[eventType];
        }
    }

    //Adds the listener        
    public static void AddListener(string eventType, Callback<T> handler)
    {
        lock (eventTable)
        {
            //Add an event
            if (!eventTable.ContainsKey(eventType))
                eventTable.Add(eventType, null);

            //Add the event handler
            eventTable[eventType] = (Callback<T>)eventTable[eventType] + handler;
        }
    }


    //Remove listener
    public static void RemoveListener(string eventType, Callback<T> handler)
    {
        lock (eventTable)
        {
            //Remove an event
            if (eventTable.ContainsKey(eventType))
            {
                //Remove the event handler
                eventTable[eventType] = (Callback<T>)eventTable[eventType] - handler;

                //If there is no remain handler, remove the event
                if (eventTable[eventType] == null)
                    eventTable.Remove(eventType);
            }
        }
    }


    //invoke
    public static void Invoke(string eventType, T arg1)
    {

        Delegate d;
        lock (eventTable)
        {
            eventTable.TryGetValue(eventType, out d);
        }

        //Get the event
        if (d != null)
        {
            Callback<T> callback = d as Callback<T>;

            //Invoke event
            if (callback != null)
                callback(arg1);
        }
    }

}

//The template: two parameter
static public class Messenger<T, U>
{
    //define our event table
    private static Dictionary<string, Delegate> eventTable = new Dictionary<string, Delegate>();

    //Adds the listener        
    public static void AddListener(string eventType, Callback<T, U> handler)
    {
        // Same add rule as the other tables: a new key starts null, then the handler is combined
        // into it.
        lock (eventTable)
        {
            //Add an event
            if (!eventTable.ContainsKey(eventType))
                eventTable.Add(eventType, null);

            //Add the event handler
            eventTable[eventType] = (Callback<T, U>)eventTable[eventType] + handler;
        }
    }

    //Remove listener
    public static void RemoveListener(string eventType, Callback<T, U> handler)
    {
        lock (eventTable)
        {
            //Remove an event
            if (eventTable.ContainsKey(eventType))
            {
                //Remove the event handler
                eventTable[eventType] = (Callback<T, U>)eventTable[eventType] - handler;

                //If there is no remain handler, remove the event
                if (eventTable[eventType] == null)
                    eventTable.Remove(eventType);
            }
        }
    }

    //invoke
    public static void Invoke(string eventType, T arg1, U arg2)
    {
        // Handlers run in the order they were added; an exception in one stops the handlers after
        // it.
        Delegate d;
        lock (eventTable)
        {
            eventTable.TryGetValue(eventType, out d);
        }

        //Get the event
        if (d != null)
        {
            Callback<T, U> callback = d as Callback<T, U>;

            //Invoke event
            if (callback != null)
                callback(arg1, arg2);
        }
    }
}
