using UnityEngine;

/// <summary>
/// Turns screen touches into TouchRefs and offers each new one to onTouchBegin.
/// </summary>
public class TouchMgr : MonoBehaviour
{
	public static TouchMgr Inst;

	public ChainOfCommand onTouchBegin = new ChainOfCommand();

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
}
