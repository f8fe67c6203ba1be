// Plays the native host: starts a download through CNativeEntry, prints each new status and
// passes the input lines p, r and c to Pause, Resume and Cancel.
using System.Runtime.InteropServices;
using IGMsg;

Console.WriteLine("Start: " + CNativeEntry.Start(args[0]));
new Thread(() => {
	string pLine;
	while((pLine = Console.ReadLine()) != null){
		int iRet = pLine switch{ "p" => CNativeEntry.Pause(), "r" => CNativeEntry.Resume(), "c" => CNativeEntry.Cancel(), _ => -1 };
		Console.WriteLine(pLine + ": " + iRet);
	}
}){ IsBackground = true }.Start();

string pLast = null;
unsafe{
	while(true){
		StatusMsg sts;
		CNativeEntry.GetStatus(&sts);
		string pStr = $"type {sts.iType}, code 0x{sts.iStatusNum:X2}, {sts.fPerc} %, {Marshal.PtrToStringAnsi((IntPtr)sts.pFileName)}, {Marshal.PtrToStringAnsi((IntPtr)sts.pMsgStr)}";
		// pMsgStr and pMsgDesc share one block: it is freed once.
		Marshal.FreeHGlobal((IntPtr)sts.pFileName);
		Marshal.FreeHGlobal((IntPtr)sts.pMsgStr);
		if(pStr != pLast){
			Console.WriteLine(pLast = pStr);
		}
		if((sts.iType == 1) || (sts.iStatusNum == 0x07) || (sts.iStatusNum == 0x0D)){
			break;
		}
		Thread.Sleep(10);
	}
}
