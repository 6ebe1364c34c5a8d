// Stand-in for the device-facts plugin: a plain phone, not the slide-out gaming phone.
public static class DeviceInfo
{
	public static bool IsPlaystationPhone
	{
		get { return false; }
	}

	public static bool IsSlideOpen
	{
		get { return false; }
	}

	public static string PhoneModel
	{
		get { return "generic"; }
	}

	public static ANDROID_VERSION Version
	{
		get { return ANDROID_VERSION.GINGERBREAD; }
	}
}
