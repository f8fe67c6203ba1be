/*
 * Runs a whole download on a worker thread. Run builds an integrity-check component and a download
 * component from the parameter file, then calls the first one's CallNextFunc until it reports 2
 * and the second's until the loop ends. Between steps it polls the stop, pause and resume events
 * that CCtrl_Main sets, and after each step it copies the active component's status into
 * m_StatusMsg. GetStatus runs on the caller's thread rather than the worker, reading m_StatusMsg
 * and m_Stage and handing them to native code as a StatusMsg.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;
using IGMsg;

namespace Ctrl
{
	public class CProcThread
	{
		private enum Ctrl_StatusCode 
		{
			CTRL_STS_IDLE = 0x00,		//Stand-by for commands
			CTRL_STS_INITIALIZE = 0x01,	//Initializing subclass
			CTRL_STS_ON_IG  = 0x02,		//Performing Integarity Check
			CTRL_STS_ON_DW  = 0x03,		//Reformatting and writing image file.
			CTRL_STS_TERMINATE = 0x04,	//Terminating process threads
		};
		private string m_XMLFile;
		private uint m_uiEvents;

		private CCtrl_IGComp m_pIgComp;
		private CCtrl_DWComp m_pDwComp;
		private StatusMsgForNet m_StatusMsg;
		private StatusMsgForNet m_FileStatus;
		private uint m_ProcessFlag;
		private string m_CurrentFile;
		private string m_Message;
		private int m_iErrorCode;
		
		private bool m_bPause;
		private ManualResetEvent m_ThreadStop;
		private ManualResetEvent m_ThreadPause;
		private ManualResetEvent m_ThreadResume;
		private CCtrlErrorDetail m_ErrorDetail;
		/// <summary>
		/// Starts as IDLE, which GetStatus reports as no download; SetXMLFile moves it to
		/// INITIALIZE, and Run moves it through ON_IG and ON_DW to TERMINATE.
		/// </summary>
		private Ctrl_StatusCode m_Stage;

		public CProcThread(ManualResetEvent pStop, ManualResetEvent pPause, ManualResetEvent pResume)
		{
			m_ThreadStop = pStop;
			m_ThreadPause = pPause;
			m_ThreadResume = pResume;
			m_ErrorDetail = new CCtrlErrorDetail();
			m_StatusMsg = new StatusMsgForNet();
			m_FileStatus = new StatusMsgForNet();
		}

		#region public methods
		/// <summary>
		/// Called before the thread starts, so that GetStatus no longer answers as idle.
		/// </summary>
		public void SetXMLFile(string pXMLFile)
		{
			m_XMLFile = pXMLFile;
			SetStatus(0, (int)Ctrl_StatusCode.CTRL_STS_INITIALIZE, Ctrl_StatusCode.CTRL_STS_INITIALIZE.ToString(), m_XMLFile, 0);
			m_Stage = Ctrl_StatusCode.CTRL_STS_INITIALIZE;
		}

		/// <summary>
		/// The thread body. Between component steps it answers the stop, pause and resume events.
		/// </summary>
		public void Run()
		{
			int iRet = 0;

			if(InitComponents(new DownloaderParamReader.CParamReader(m_XMLFile)) != true){
				SetStatus(1, m_iErrorCode, m_ErrorDetail.GetLastErrorDescription(), m_XMLFile, -1);
				iRet = 1;
			}
			while(iRet == 0){
				// A zero timeout polls without blocking. The events are manual-reset, so each one
				// is reset here or it would trigger again on the next pass.
				if(m_ThreadPause.WaitOne(0)){
					m_ThreadPause.Reset();
					OnPause();
					CopyStatus();
					// Blocks until resume (index 0) or stop (index 1); on stop it falls through to
					// the stop check below, which ends the loop.
					if(WaitHandle.WaitAny(new WaitHandle[]{ m_ThreadResume, m_ThreadStop }) == 0){
						m_ThreadResume.Reset();
						OnResume();
						CopyStatus();
					}
				}
				// Stop is not reset here; it stays set until CCtrl_Main.Start resets it.
				if(m_ThreadStop.WaitOne(0)){
					OnCancel();
					iRet = 1;
				}
				else{
					iRet = (m_Stage == Ctrl_StatusCode.CTRL_STS_ON_IG) ? m_pIgComp.CallNextFunc() : m_pDwComp.CallNextFunc();
				}
				CopyStatus();
				// A 2 from the integrity check switches to the download component and keeps
				// looping; a 2 from the download component, or any 1, ends the loop.
				if((iRet == 2) && (m_Stage == Ctrl_StatusCode.CTRL_STS_ON_IG)){
					m_Stage = Ctrl_StatusCode.CTRL_STS_ON_DW;
					iRet = 0;
				}
			}
			// Because this is not IDLE, GetStatus keeps reporting the last copied status after the
			// thread ends.
			m_Stage = Ctrl_StatusCode.CTRL_STS_TERMINATE;
		}

		unsafe public void GetStatus(StatusMsg * pSts)
		{
			if(m_Stage != Ctrl_StatusCode.CTRL_STS_IDLE){
				pSts->iType			= m_StatusMsg.iType;
				pSts->iStatusNum	= m_StatusMsg.iStatusNum;
				pSts->fPerc			= m_StatusMsg.fPerc;

				// StringToHGlobalAnsi allocates new unmanaged memory on every call, to be released
				// with Marshal.FreeHGlobal; pMsgStr and pMsgDesc point to one shared block.
				pSts->pFileName = (int *)Marshal.StringToHGlobalAnsi(m_StatusMsg.pFileName);
				pSts->pMsgStr = pSts->pMsgDesc = (int *)Marshal.StringToHGlobalAnsi(m_StatusMsg.pMsgStr);
			}
			else{
				pSts->iType = 1;
				pSts->iStatusNum = (int)CCtrlErrorDetail.ControllerErrorCode.DWNLDR_SN_E_NO_DWNLDR;
				pSts->pFileName = null;
				pSts->pMsgStr = null;
				pSts->fPerc = 0.0f;
				pSts->pMsgDesc = null;
			}
		}

		#endregion

		#region private methods
		/// <summary>
		/// Either construction failing sets error 218, records its error detail and returns false.
		/// Flags 8 and 16 mark which component was built.
		/// </summary>
		private bool InitComponents(DownloaderParamReader.CParamReader pParam)
		{
			try{
				m_pIgComp = new CCtrl_IGComp(pParam);
				m_ProcessFlag |= 8u;
			}
			catch(Exception){
				m_iErrorCode = (int)CCtrlErrorDetail.ControllerErrorCode.DWNLDR_SN_E_INIT;
				m_ErrorDetail.SetError(CCtrlErrorDetail.ControllerErrorCode.DWNLDR_SN_E_INIT);
				return false;
			}

			// The download component is attempted only after the integrity component was built.
			try{
				m_pDwComp = new CCtrl_DWComp(pParam);
				m_ProcessFlag |= 16u;
			}
			catch(Exception){
				m_iErrorCode = (int)CCtrlErrorDetail.ControllerErrorCode.DWNLDR_SN_E_INIT;
				m_ErrorDetail.SetError(CCtrlErrorDetail.ControllerErrorCode.DWNLDR_SN_E_INIT);
				return false;
			}

			// A constructor either returns an object or throws, so reaching here leaves both set
			// and the run starts with the integrity check.
			if(m_pIgComp != null){
				m_Stage = Ctrl_StatusCode.CTRL_STS_ON_IG;
			}
			else if(m_pDwComp != null){
				m_Stage = Ctrl_StatusCode.CTRL_STS_ON_DW;
			}
			
			return true;
		}

		private void SetStatus(short iType, int iStatusNum, string pchMsgStr, string pchFileName, float fPerc)
		{
			m_StatusMsg.iType			= iType;
			m_StatusMsg.iStatusNum		= iStatusNum;
			m_StatusMsg.pMsgStr			= pchMsgStr;
			m_StatusMsg.pFileName		= pchFileName;
			m_StatusMsg.fPerc			= fPerc;
		}

		/// <summary>
		/// m_FileStatus is a scratch copy filled by the component of the current stage and then
		/// written into m_StatusMsg.
		/// </summary>
		private void CopyStatus()
		{
			if(m_Stage == Ctrl_StatusCode.CTRL_STS_ON_IG){
				m_pIgComp.GetStatus(m_FileStatus);
			}
			else{
				m_pDwComp.GetStatus(m_FileStatus);
			}
			SetStatus(m_FileStatus.iType, m_FileStatus.iStatusNum, m_FileStatus.pMsgStr, m_FileStatus.pFileName, m_FileStatus.fPerc);
		}

		private void _DbgTrace(string pStr)
		{
		}

		/// <summary>
		/// Routes to the component of the current stage; in any other stage nothing is called and
		/// false is returned. OnPause and OnResume follow the same rule.
		/// </summary>
		private bool OnCancel()
		{
			bool bSts = false;

			if (m_Stage == Ctrl_StatusCode.CTRL_STS_ON_IG){
				bSts = m_pIgComp.Cancel();
			}
			else if(m_Stage == Ctrl_StatusCode.CTRL_STS_ON_DW){
				bSts = m_pDwComp.Cancel();
			}
			
			return bSts;
		}

		private bool OnPause()
		{
			bool bSts = false;

			if (m_Stage == Ctrl_StatusCode.CTRL_STS_ON_IG){
				bSts = m_pIgComp.Pause();
			}
			else if(m_Stage == Ctrl_StatusCode.CTRL_STS_ON_DW){
				bSts = m_pDwComp.Pause();
			}
			
			return bSts;
		}

		private bool OnResume()
		{
			bool bSts = false;

			if (m_Stage == Ctrl_StatusCode.CTRL_STS_ON_IG){
				bSts = m_pIgComp.Resume();
			}
			else if(m_Stage == Ctrl_StatusCode.CTRL_STS_ON_DW){
				bSts = m_pDwComp.Resume();
			}            

			return bSts;
		}

		#endregion
	}
}
