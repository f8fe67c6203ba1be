/// <summary>
/// Class that contains static member variables that are shared between the native and managed code.
/// </summary>
internal class ManagedObjects
{
	/// <summary>
	/// Starts null; it holds no controller until one is assigned.
	/// </summary>
	public static Ctrl.CCtrl_Main pMain =null;
}
