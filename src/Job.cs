using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// Runs a coroutine on the JobManager and tells OnJobCompleted when it ends, with true when it was
/// killed. Kill takes effect at the coroutine's next yield.
/// </summary>
public class Job
{
	public event Action<bool> OnJobCompleted;

	private IEnumerator m_coroutine;
	private bool m_running = false;
	private bool m_killed = false;

	public Job(IEnumerator p_coroutine)
	{
		m_coroutine = p_coroutine;
	}

	public void Start()
	{
		m_running = true;
		SingletonComponent<JobManager>.Instance.StartCoroutine(DoWork());
	}

	public void Kill()
	{
		m_killed = true;
		m_running = false;
	}

	private IEnumerator DoWork()
	{
		while (m_running)
		{
			if (m_coroutine.MoveNext())
			{
				yield return m_coroutine.Current;
			}
			else
			{
				m_running = false;
			}
		}

		if (OnJobCompleted != null)
		{
			OnJobCompleted(m_killed);
		}
	}
}
