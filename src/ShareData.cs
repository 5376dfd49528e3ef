using System;
using System.Collections.Generic;

/// <summary>
/// Share data between each processing stage.
/// </summary>
[Serializable]
public class ShareData
{
    /// <summary>
    /// Holds one callback per key; a second Lock with the same key keeps the first callback.
    /// </summary>
    private Dictionary<object, Action<ShareData>> m_requests = new Dictionary<object, Action<ShareData>>();


    /// <summary>
    /// The constructor of the share data, inject a new mutex
    /// </summary>
    public ShareData()
    {
        this.mutex = new Mutex();
    }


    /// <summary>
    /// Gets or sets the mutux
    /// The Mutux will ensure that one and only one collision will be processed
    /// at the same time.
    /// </summary>
    /// <value>The mutux.</value>
    protected Mutex mutex
    {
        get;
        private set;
    }

    /// <summary>
    /// Gets a value indicating whether this <see cref="ShareData"/> is locked.
    /// </summary>
    /// <value><c>true</c> if locked; otherwise, <c>false</c>.</value>
    public bool locked
    {
        get
        {
            return this.mutex.locked;
        }
    }

    /// <summary>
    /// lock the data with the key.
    /// </summary>
    /// <param name="p_key">lock key</param>
    public void Lock(object p_key, Action<ShareData> p_onReceiveLock)
    {
        if (!m_requests.ContainsKey(p_key))
        {
            m_requests.Add(p_key, p_onReceiveLock);
        }

        this.mutex.GetLock(p_key, this.OnRecieveLock);
    }


    public void Unlock(object p_key)
    {
        if (m_requests.ContainsKey(p_key))
        {
            m_requests.Remove(p_key);
        }

        this._Unlock(p_key);
    }

    /// <summary>
    /// Runs the requester's callback, and reports locked only when one request is pending; a key
    /// that unlocked while waiting gives the lock straight back.
    /// </summary>
    private void OnRecieveLock(object p_key)
    {
        if (m_requests.ContainsKey(p_key))
        {
            if (m_requests[p_key] != null)
            {
                m_requests[p_key](this);
            }

            if (m_requests.Count == 1)
            {
                if (this.onLockedCallback != null)
                {
                    this.onLockedCallback(true);
                }
            }
        }
        else
        {
            this._Unlock(p_key);
        }
    }

    /// <summary>
    /// The mutex is released only by the key holding it; onLockedCallback(false) fires once no
    /// requests remain.
    /// </summary>
    private void _Unlock(object p_key)
    {
        if (this.mutex.holdingKey == p_key)
        {
            this.mutex.Unlock(p_key);
        }

        if (m_requests.Count == 0)
        {
            if (this.onLockedCallback != null)
            {
                this.onLockedCallback(false);
            }
        }
    }
    
    /// <summary>
    /// Gets or sets the on the locked callback.
    /// </summary>
    /// <value>The on the locked callback.</value>
    public Action<bool> onLockedCallback
    {
    	get;
    	set;
    }
}
