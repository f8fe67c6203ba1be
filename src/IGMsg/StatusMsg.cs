/*
 * StatusMsgForNet holds a status with managed strings; StatusMsg is its sequential-layout form for
 * native callers, with strings as pointers.
 */
using System.Runtime.InteropServices;

namespace IGMsg
{
	public class StatusMsgForNet
	{
		public short iType;
		public int iStatusNum;
		public string pMsgStr;
		public string pFileName;
		public float fPerc;
	}

	[StructLayout(LayoutKind.Sequential)]
	public unsafe struct StatusMsg
	{
		public short iType;
		public int iStatusNum;
		public float fPerc;
		public int* pMsgStr;
		public int* pMsgDesc;
		public int* pFileName;
	}
}
