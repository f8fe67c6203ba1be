/*
 * Runs the downloader on temporary folders of random image files and checks the reported status
 * triples. WaitFor polls GetStatus up to 1000 times, 10 ms apart, and RunToEnd starts a fresh
 * controller and waits for an error or status 0x07. The tests cover a checksum failure, a full
 * copy, a failed copy step and the control-call order.
 */
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Ctrl;
using IGMsg;
using Xunit;
using Sts = (short iType, int iStatusNum, float fPerc);

public unsafe class DownloaderTests
{
	private static string MakeImages(int iSize, string pMd5 = null)
	{
		string pDir = Directory.CreateTempSubdirectory().FullName;
		// Source and target are the same temp folder, so copies land in its out subfolder.
		string pXml = $"<DownloaderParam><SourceDir>{pDir}</SourceDir><TargetDir>{pDir}</TargetDir><RelativePath>out</RelativePath>";
		for(int i = 0; i < 2; i++){
			byte[] pData = RandomNumberGenerator.GetBytes(iSize);
			File.WriteAllBytes(Path.Combine(pDir, i + ".img"), pData);
			// Passing pMd5 gives every entry that value, so the integrity check fails on the first
			// file.
			pXml += $"<ImageFile md5=\"{pMd5 ?? Convert.ToHexString(MD5.HashData(pData))}\">{i}.img</ImageFile>";
		}
		File.WriteAllText(Path.Combine(pDir, "param.xml"), pXml + "</DownloaderParam>");
		return pDir;
	}

	private static Sts GetStatus(Action<IntPtr> pGetStatus)
	{
		StatusMsg sts;
		pGetStatus((IntPtr)(&sts));
		Marshal.FreeHGlobal((IntPtr)sts.pFileName);
		Marshal.FreeHGlobal((IntPtr)sts.pMsgStr);
		return (sts.iType, sts.iStatusNum, sts.fPerc);
	}

	private static Sts WaitFor(Action<IntPtr> pGetStatus, Func<Sts, bool> pDone)
	{
		var sts = GetStatus(pGetStatus);
		// At most about 10 seconds; the last status is returned even if pDone never held.
		for(int i = 0; (i < 1000) && (pDone(sts) != true); i++){
			Thread.Sleep(10);
			sts = GetStatus(pGetStatus);
		}
		return sts;
	}

	private static Sts RunToEnd(string pXMLFile)
	{
		CCtrl_Main pMain = new CCtrl_Main();
		Assert.Equal(0, pMain.Start(pXMLFile));
		return WaitFor(p => pMain.GetStatus((StatusMsg*)p), s => s.iType == 1 || s.iStatusNum == 0x07);
	}

	[Fact]
	public void IntegrityCheckFailureEndsRunBeforeWriting()
	{
		string pDir = MakeImages(1000, "00");
		Assert.Equal(((short)1, 219, -1f), RunToEnd(Path.Combine(pDir, "param.xml")));
		Assert.False(Directory.Exists(Path.Combine(pDir, "out")));
		// A missing parameter file ends with 218, the init error, rather than Start throwing.
		Assert.Equal(((short)1, 218, -1f), RunToEnd(Path.Combine(pDir, "none.xml")));
	}

	[Fact]
	public void FullRunWritesVerifiedCopies()
	{
		string pDir = MakeImages(100000);
		Assert.Equal(0, CNativeEntry.Start(Path.Combine(pDir, "param.xml")));
		Assert.Equal(((short)0, 0x07, 100f), WaitFor(p => CNativeEntry.GetStatus((StatusMsg*)p), s => s.iType == 1 || s.iStatusNum == 0x07));
		for(int i = 0; i < 2; i++){
			Assert.Equal(File.ReadAllBytes(Path.Combine(pDir, i + ".img")), File.ReadAllBytes(Path.Combine(pDir, "out", i + ".img")));
		}
	}

	[Fact]
	public void FailedStepReportsItsError()
	{
		string pDir = MakeImages(1000);
		DownloaderParamReader.CParamReader pParam = new DownloaderParamReader.CParamReader(Path.Combine(pDir, "param.xml"));
		CCtrl_IGComp pIgComp = new CCtrl_IGComp(pParam);
		// With two files the first check returns 0 and the second 2.
		Assert.Equal((0, 2), (pIgComp.CallNextFunc(), pIgComp.CallNextFunc()));
		CCtrl_DWComp pDwComp = new CCtrl_DWComp(pParam);
		// Deleting the second source image after the check makes its copy fail with 220.
		File.Delete(Path.Combine(pDir, "1.img"));
		int iRet = 0;
		for(int i = 0; (i < 10) && (iRet == 0); i++){
			iRet = pDwComp.CallNextFunc();
		}
		StatusMsgForNet pMsg = new StatusMsgForNet();
		pDwComp.GetStatus(pMsg);
		Assert.Equal((1, (short)1, 220, "1.img", -1f), (iRet, pMsg.iType, pMsg.iStatusNum, pMsg.pFileName, pMsg.fPerc));
		pParam.m_TargetDir = Path.Combine(pDir, "none");
		Assert.Throws<IOException>(() => new CCtrl_DWComp(pParam));
	}

	[Fact]
	public void ControlCallsFollowTheThread()
	{
		CCtrl_Main pMain = new CCtrl_Main();
		Action<IntPtr> pGetStatus = p => pMain.GetStatus((StatusMsg*)p);
		// Before any Start there is no download thread, so status and every control call report
		// 207.
		Assert.Equal(((short)1, 207, 0f), GetStatus(pGetStatus));
		Assert.Equal((207, 207, 207), (pMain.Pause(), pMain.Resume(), pMain.Cancel()));

		// 4 MB images keep the run busy long enough to pause it.
		string pXMLFile = Path.Combine(MakeImages(4 << 20), "param.xml");
		pMain.Start(pXMLFile);
		Assert.Equal((0, 208), (pMain.Pause(), pMain.Pause()));
		var sts = WaitFor(pGetStatus, s => s.iStatusNum == 0x0A);
		Thread.Sleep(300);
		Assert.Equal(sts, GetStatus(pGetStatus));
		Assert.Equal((0, 209), (pMain.Resume(), pMain.Resume()));
		Assert.Equal(((short)0, 0x07, 100f), WaitFor(pGetStatus, s => s.iType == 1 || s.iStatusNum == 0x07));

		pMain.Start(pXMLFile);
		// A second Start on the same controller can be cancelled, ending at 0x0D.
		Assert.Equal(0, pMain.Cancel());
		Assert.Equal(0x0D, WaitFor(pGetStatus, s => s.iStatusNum == 0x0D).iStatusNum);
	}
}
