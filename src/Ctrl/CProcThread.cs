using System;
using System.Threading;
using System.Runtime.InteropServices;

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
		private Ctrl_StatusCode m_Stage;

		#region public methods
		/// <summary>
		/// In a non-idle stage both strings are copied into unmanaged ANSI memory that this method
		/// does not free. pMsgStr and pMsgDesc point to the same block, so it may be released only
		/// once.
		/// </summary>
		unsafe public void GetStatus(StatusMsg * pSts)
		{
			if(m_Stage != Ctrl_StatusCode.CTRL_STS_IDLE){
				pSts->iType			= m_StatusMsg.iType;
				pSts->iStatusNum	= m_StatusMsg.iStatusNum;
				pSts->fPerc			= m_StatusMsg.fPerc;

				IntPtr pmem = Marshal.StringToHGlobalAnsi(m_StatusMsg.pFileName);
				pSts->pFileName=(int *)pmem.ToPointer();
				IntPtr pSrc = Marshal.StringToHGlobalAnsi(m_StatusMsg.pMsgStr);
				pSts->pMsgStr = pSts->pMsgDesc = (int *)pSrc.ToPointer();
			}
			else{
				pSts->iType = 1;
				pSts->iStatusNum = 207;
				pSts->pFileName = (int*)0;
				pSts->pMsgStr = (int*)0;
				pSts->fPerc = 0.0f;
				pSts->pMsgDesc = (int*)0;
			}
		}

		#endregion

		#region private methods
		/// <summary>
		/// Either construction failing sets error 218 and returns false. Only the first failure
		/// also records an error detail. Flags 8 and 16 mark which component was built.
		/// </summary>
		private bool InitComponents(DownloaderParamReader.CParamReader pParam)
		{
			try{
				m_pIgComp = new CCtrl_IGComp(pParam);
				m_ProcessFlag |= 8u;
			}
			catch(Exception){
				m_iErrorCode = 218;
				m_ErrorDetail.SetError(CCtrlErrorDetail.ControllerErrorCode.DWNLDR_SN_E_INIT);
				return false;
			}

			try{
				m_pDwComp = new CCtrl_DWComp(pParam);
				m_ProcessFlag |= 16u;
			}
			catch(Exception){
				m_iErrorCode = 218;
				return false;
			}

			// The integrity check is chosen before download, so the stage starts at ON_IG whenever
			// that component exists.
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

		private void _DbgTrace(string pStr)
		{
		}

		/// <summary>
		/// Forwards to the component of the current stage. In any other stage nothing is called and
		/// false is returned; OnPause and OnResume follow the same rule.
		/// </summary>
		private bool OnCancel()
		{
			bool iSts = false;

			if (m_Stage == Ctrl_StatusCode.CTRL_STS_ON_IG){
				iSts = m_pIgComp.Cancel();
			}
			else if(m_Stage == Ctrl_StatusCode.CTRL_STS_ON_DW){
				iSts = m_pDwComp.Cancel();
			}
			
			return iSts;
		}

		private bool OnPause()
		{
			bool iSts = false;

			if (m_Stage == Ctrl_StatusCode.CTRL_STS_ON_IG){
				iSts = m_pIgComp.Pause();
			}
			else if(m_Stage == Ctrl_StatusCode.CTRL_STS_ON_DW){
				iSts = m_pDwComp.Pause();
			}
			
			return iSts;
		}

		private bool OnResume()
		{
			bool iSts = false;

			if (m_Stage == Ctrl_StatusCode.CTRL_STS_ON_IG){
				iSts = m_pIgComp.Resume();
			}
			else if(m_Stage == Ctrl_StatusCode.CTRL_STS_ON_DW){
				iSts = m_pDwComp.Resume();
			}            

			return iSts;
		}

		#endregion
	}
}
