using System.Threading;
using System.Runtime.CompilerServices;

using DownloaderParamReader;

namespace Ctrl
{
	/// <summary>
	/// High level class to control various event-driven processes, such as image integrity checking and update processes. 
	/// </summary>
	public class CCtrl_Main 
	{
		/// <summary>
		/// Manual-reset events stay signalled after Set until they are reset.
		/// </summary>
		public ManualResetEvent m_EventStop;
		public ManualResetEvent m_EventPause;
		public ManualResetEvent m_EventResume;
		private uint m_iEvents;
		// Controls the main process of downloading
		private CProcThread m_pProcClass;
		// Will contain the thread with the process of downloading
		private Thread m_pProcThread;
		private string m_XMLFileName;
		private bool m_bPause;
		private CCtrlErrorDetail m_ErrorDetail;
		// constructor
		#region "constructor and destructor"
		public CCtrl_Main()
		{
			/// <summary>
			/// Constructor
			/// </summary>
			m_EventStop = new ManualResetEvent(false);
			m_EventPause = new ManualResetEvent(false);
			m_EventResume = new ManualResetEvent(false);
			m_ErrorDetail = new CCtrlErrorDetail();
			m_pProcClass = new CProcThread(m_EventStop, m_EventPause, m_EventResume);
		}
		#endregion
		#region public methods
		/// <summary>
		/// Starts the download thread on the parameter file pXMLFileName; returns 0.
		/// </summary>
		public int Start(string pXMLFileName)
		{
			m_XMLFileName = pXMLFileName;
			m_EventStop.Reset();
			m_EventPause.Reset();
			m_EventResume.Reset();
			m_bPause = false;
			m_pProcClass.SetXMLFile(m_XMLFileName);
			m_pProcThread = new Thread(m_pProcClass.Run);
			m_pProcThread.Start();
			return 0;
		}

		unsafe public void GetStatus(IGMsg.StatusMsg * pSts)
		{
			m_pProcClass.GetStatus(pSts);
		}

		/// <summary>
		/// Cancel the download process
		/// </summary>
		/// <returns>
		/// returns 0 if the interruption requirement was successfully processed.
		/// returns DWNLDR_SN_E_NO_DWNLDR if there's no working thread
		/// </returns>
		public int Cancel() 
		{
			// Clearing the pause flag lets Pause be accepted again after a cancel while the thread
			// is still alive.
			if((m_pProcThread!=null) && (m_pProcThread.IsAlive)){
				m_EventStop.Set();
				m_bPause = false;
				return 0;
			}
			else{
				m_ErrorDetail.SetError(CCtrlErrorDetail.ControllerErrorCode.DWNLDR_SN_E_NO_DWNLDR);
				return (int)CCtrlErrorDetail.ControllerErrorCode.DWNLDR_SN_E_NO_DWNLDR;//no download thread or it has terminated
			}
		}

		/// <summary>
		/// Results are 0 on success, 207 with no live thread, 208 if already paused and 209 for
		/// Resume when not paused. m_bPause only tracks requests made through this class.
		/// </summary>
		public int Pause()
		{
			if((m_pProcThread!=null) && (m_pProcThread.IsAlive)){
				if(m_bPause == true){
					m_ErrorDetail.SetError(CCtrlErrorDetail.ControllerErrorCode.DWNLDR_SN_E_PAUSED);
					return (int)CCtrlErrorDetail.ControllerErrorCode.DWNLDR_SN_E_PAUSED;//already paused
				}
				else{
					m_EventPause.Set();
					m_bPause = true;
					return 0;
				}
			}
			else{
				m_ErrorDetail.SetError(CCtrlErrorDetail.ControllerErrorCode.DWNLDR_SN_E_NO_DWNLDR);
				return (int)CCtrlErrorDetail.ControllerErrorCode.DWNLDR_SN_E_NO_DWNLDR;//no download thread or it has terminated
			}
		}

		public int Resume()
		{
			if((m_pProcThread != null) && (m_pProcThread.IsAlive)){
				if(m_bPause == false){
					m_ErrorDetail.SetError(CCtrlErrorDetail.ControllerErrorCode.DWNLDR_SN_E_NOT_PAUSED);
					return (int)CCtrlErrorDetail.ControllerErrorCode.DWNLDR_SN_E_NOT_PAUSED;
				}
				else{
					m_EventResume.Set();
					m_bPause = false;
					return 0;
				}
			}
			else{
				m_ErrorDetail.SetError(CCtrlErrorDetail.ControllerErrorCode.DWNLDR_SN_E_NO_DWNLDR);
				return (int)CCtrlErrorDetail.ControllerErrorCode.DWNLDR_SN_E_NO_DWNLDR;
			}
		}
		#endregion
		private void _DbgTrace(string pStr)
		{
		}
	}
}
