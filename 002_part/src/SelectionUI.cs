using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keyboard and pad focus over a set of menu buttons; one selector per Index.
/// </summary>
public class SelectionUI : MonoBehaviour
{
	public enum Index
	{
		Menu,
		Tutorial,
		Tutorial2
	}

	public enum State
	{
		Inactive,
		KeyboardMode
	}

	public static Dictionary<Index, SelectionUI> Inst = new Dictionary<Index, SelectionUI>();

	public Index index;
	public State state;

	void Awake()
	{
		Inst[index] = this;
	}

	void OnDestroy()
	{
		SelectionUI current;
		if (Inst.TryGetValue(index, out current) && current == this)
		{
			Inst.Remove(index);
		}
	}

	public void ActivateMenuSelection(SelectableButtonInfo[] infos, SelectableButtonInfo initial = null)
	{
		throw new System.NotImplementedException();
	}

	public void DeactivateMenuSelection(SelectableButtonInfo target = null)
	{
		throw new System.NotImplementedException();
	}

	public Sprite GetCurrentTarget()
	{
		throw new System.NotImplementedException();
	}
}
