// Stand-in for the Facebook SDK: a post completes at once without error and is printed; nothing is sent.
using UnityEngine;

public class Facebook : MonoBehaviour
{
	public enum ErrorCode
	{
		None
	}

	public class FBRequest
	{
		public bool isDone;
		public ErrorCode errorCode;
	}

	public static Facebook Inst;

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

	public FBRequest PostMessageAndLink(bool useDialog, string message, string picture, string link, string name, string caption, string description)
	{
		Debug.Log("Facebook post: name \"" + name + "\", caption \"" + caption + "\", description \"" + description + "\", message \"" + message + "\", link " + link + ", picture " + picture);
		FBRequest request = new FBRequest();
		request.isDone = true;
		request.errorCode = ErrorCode.None;
		return request;
	}
}
