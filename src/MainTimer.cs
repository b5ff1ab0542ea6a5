using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Ixtefen;

/// <summary>
/// Controls all regular timer. That's more efficient then managing individual timers with Update
/// </summary>
public class MainTimer : MonoBehaviour
{
	private static MainTimer _instance;

	private List<Timer> timers = new List<Timer>();
	
	private bool _isTimerRunning;
	
	private float _timerInterval = 1f;

	public bool isTimerRunning
	{
		get { return _isTimerRunning; }
	}

	public float timerInterval
	{
		get { return _timerInterval; }
	}

	public static MainTimer Instance
	{
		get { return _instance; }
	}

	/// <summary>
	/// A second instance leaves the static reference unchanged and stays alive.
	/// </summary>
	private void Awake()
	{
		if (_instance == null)
		{
			_instance = this;
			Init();
		}
	}

	private void Init()
	{
	}

	/// <summary>
	/// Add the specified timer to main timer
	/// </summary>
	public void Add(Timer timer)
	{
		if (timers.Contains(timer))
		{
			return;
		}
		
		timer.StartTimer();	
		timers.Add(timer);

		if (timers.Count == 1)
		{
			StartTimer();
		}
	}

	/// <summary>
	/// Removes the given timer
	/// </summary>
	public void Remove(Timer timer)
	{
		if (!timers.Contains(timer))
		{
			return;
		}

		timer.StopTimer();
		timers.Remove(timer);
		
		if (timers.Count == 0)
		{
			StopTimer();
		}
	}
	
	public void RemoveAll()
	{
		if (timers.Count == 0)
		{
			return;
		}

		foreach (Timer timer in timers)
		{
			timer.StopTimer();
		}
		
		timers.Clear();
		StopTimer();
	}

	/// <summary>
	/// Starts the timer
	/// </summary>
	private void StartTimer()
	{								
		if (_isTimerRunning)
		{
			return;
		}

		_isTimerRunning = true;
		StartCoroutine("CheckTimer");
	}

	/// <summary>
	/// Stops the timer
	/// </summary>
	private void StopTimer()
	{		
		if (!_isTimerRunning)
		{
			return;
		}
		
		_isTimerRunning = false;
		StopCoroutine("CheckTimer");
	}
	
	public Timer GetTimer(string name)
	{
		foreach (Timer timer in timers)
		{
			if (timer.name == name)
			{
				return timer;
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Check the time now
	/// </summary>
	private IEnumerator CheckTimer()
	{
		while (true)
		{
			long time = Utils.GetGMTInSeconds();

			for (int i = 0; i < timers.Count; i++)
			{
				Timer timer = timers[i];
				
				if (!timer.isTimeUp)
				{
					timers[i].Update(time);
				}
				else
				{
					Remove(timer);
					i--;
				}
			}
			
			// Waits on real time, so timers keep ticking while the game is paused by timeScale.
			yield return StartCoroutine(Utils.WaitForSecondsIgnoreTimeScale(_timerInterval));
		}
	}
}
