/// <summary>
/// The calls a native host makes; the first one creates the controller in ManagedObjects.pMain.
/// </summary>
public static class CNativeEntry
{
	public static int Start(string pXMLFileName)
	{
		return GetMain().Start(pXMLFileName);
	}

	unsafe public static void GetStatus(IGMsg.StatusMsg * pSts)
	{
		GetMain().GetStatus(pSts);
	}

	public static int Pause()
	{
		return GetMain().Pause();
	}

	public static int Resume()
	{
		return GetMain().Resume();
	}

	public static int Cancel()
	{
		return GetMain().Cancel();
	}

	private static Ctrl.CCtrl_Main GetMain()
	{
		return ManagedObjects.pMain ??= new Ctrl.CCtrl_Main();
	}
}
