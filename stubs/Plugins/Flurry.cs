// Stand-in for the Flurry analytics SDK: each call prints one line; nothing is sent.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Unlike the Flurry SDK, which records how long a timed event lasts, this stub keeps no timing;
/// endTimedEvent only prints the event's name.
/// </summary>
public class Flurry : MonoBehaviour
{
	public static Flurry Inst;

	void Awake()
	{
		Inst = this;
	}

	void OnDestroy()
	{
		if (Inst == this)
		{
			Inst = null;
		}
	}

	public void logEvent(string eventName, Dictionary<string, string> parameters, bool timed = false)
	{
		List<string> pairs = new List<string>();
		if (parameters != null)
		{
			foreach (KeyValuePair<string, string> pair in parameters)
			{
				pairs.Add(pair.Key + "=" + pair.Value);
			}
		}
		Debug.Log("Flurry event " + eventName + (timed ? " (timed)" : "") + " {" + string.Join(", ", pairs.ToArray()) + "}");
	}

	public void endTimedEvent(string eventName)
	{
		Debug.Log("Flurry end timed event " + eventName);
	}
}
