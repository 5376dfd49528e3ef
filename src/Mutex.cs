/*
 * Grants a logical lock to one key at a time in request order, without any threads: requests wait
 * in a FIFO queue, and the key at the head holds the lock. GetLock queues a key and runs its
 * callback at once if the queue was empty. Unlock removes the head only when called with the
 * head's key, then runs the next request's callback inside the same call. Keys are compared with
 * object ==, which is reference equality, so separately boxed values never match.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Mutex
{
    public bool locked
    {
        get { return m_requestQueue.Count > 0; }
    }
    public object holdingKey
    {
        get 
        { 
            if (m_requestQueue.Count == 0)
                return null; 
            return m_requestQueue.Peek().key; 
        } 
    }
    /// <summary>
    /// A null key or null callback is ignored. A key already waiting behind others is not queued
    /// twice, and its new callback is dropped; the callback stored at the first request is the one
    /// Unlock calls later. A key already at the head has the new callback run again right away.
    /// </summary>
    public void GetLock(object p_key, Action<object> p_onReceiveLockCallback)
    {
        if (p_key == null)
            return;
        if (p_onReceiveLockCallback == null)
            return;
        bool performImmediate = false;
        
        if (IsWaiting(p_key) == false)
        {
            // We are not waiting for this lock yet, put in a wait request.
            LockRequest waitingRequest = new LockRequest();
            waitingRequest.key = p_key;
            waitingRequest.onReceiveLockCallback = p_onReceiveLockCallback;
            
            m_requestQueue.Enqueue(waitingRequest);

            // First request, do not have to wait next frame.
            if(m_requestQueue.Count == 1)                   
                performImmediate = true;
        }
        else if (p_key == m_requestQueue.Peek().key)
        {
            performImmediate = true;
        }

        if (performImmediate)
        {
            // First request, do not have to wait next frame.
            p_onReceiveLockCallback(p_key);
        }
    }

    /// <summary>
    /// Returns false and changes nothing when the queue is empty or p_key is not the head. The next
    /// callback runs inside this call, so a callback that calls Unlock again nests.
    /// </summary>
    public bool Unlock(object p_key)
    {
        if (m_requestQueue.Count == 0)
            return false;

        LockRequest currentRequest = m_requestQueue.Peek();
        if (currentRequest.key != p_key)
            return false;

        m_requestQueue.Dequeue();

        // If we still have more waiting requests, grant lock to next waiting key.
        if (m_requestQueue.Count > 0)
        {
            currentRequest = m_requestQueue.Peek();
            if(currentRequest.onReceiveLockCallback!=null)
                currentRequest.onReceiveLockCallback(currentRequest.key);
        }

        return true;
    }

    public bool IsWaiting(object p_key)
    {
        LockRequest[] requestList = m_requestQueue.ToArray();
        for (int i = 0; i < requestList.Length; i++)
        {
            if (requestList[i].key == p_key)
                return true;        
        }
        return false;
    }

    public int GetNumWaiting()
    {
        return m_requestQueue.Count;
    }
    private struct LockRequest
    {
        public object key;
        public Action<object> onReceiveLockCallback;
    }
    private Queue<LockRequest> m_requestQueue = new Queue<LockRequest>();
}
