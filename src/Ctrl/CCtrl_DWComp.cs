/*
 * Drives one download as a table of three steps (set file path, copy images, verify images) that a
 * caller advances one call at a time through CallNextFunc. Copy and verify each handle one image
 * file per call through RunFileStep, ticking a per-file completion array. A step sets m_bGoNext
 * only when it is wholly finished, and only then does the table index move on. Each step leaves
 * its result in m_StatusMsg, which GetStatus copies out; failures go through SetStepError and then
 * SetErrorStatus. Cancel, Pause and Resume only change the reported stage.
 */
using System.Diagnostics;


using DWComp;
using IGMsg;
using IGComp;

namespace Ctrl
{
	public class CCtrl_DWComp
	{
		private enum DwStageCode
		{
			CTRL_STS_IDLE = 0x00,								//stand-by for commands
			CTRL_STS_DW_ON_INITIALIZE = 0x01,					//performing initialize()
			CTRL_STS_DW_ON_SET_FILE_PATH = 0x02,				//performing setRelativeFilePath()
			CTRL_STS_DW_COMPLETE_SET_FILE_PATH = 0x03,			//complete setRelativeFilePath()
			CTRL_STS_DW_ON_COPY_IMAGE = 0x04,					//performing copyImageFile()
			CTRL_STS_DW_COMPLETE_COPY_IMAGE = 0x05,				//complete copyImageFile()
			CTRL_STS_DW_ON_VERIFY_IMAGE = 0x06,					//performing verifyImageFile()
			CTRL_STS_DW_COMPLETE_VERIFY_IMAGE = 0x07,			//complete verifyImageFile()
			CTRL_STS_DW_ON_CANCEL = 0x08,						//performing interruption process
			CTRL_STS_DW_ON_PAUSE = 0x09,						//performing the pause process
			CTRL_STS_DW_COMPLETE_PAUSE = 0x0A,					//complete pause()
			CTRL_STS_DW_ON_RESUME = 0x0B,						//restart copy
			CTRL_STS_DW_COMPLETE_RESUME = 0x0C,					//complete copy resume processing
			CTRL_STS_DW_COMPLETE_TERMINATION = 0x0D,			//complete interrupt processing
		};

		public delegate bool DWProc();
		/// <summary>
		/// Run in index order by CallNextFunc; a step returns false on failure and sets m_bGoNext
		/// only when the whole step, not just one file, is done.
		/// </summary>
		public DWProc[] m_pFuncTbl;
		private CDWComp m_DwComp;
		private bool m_bNeedToTerminate;
		private DwStageCode m_CurrentStage;

		private int m_iTotalFuncNum;
		private int m_iCurrentIdx;
		private bool m_bGoNext;
		private bool m_bGoAnyway;
		private StatusMsgForNet m_StatusMsg; 

		private string m_CurrentFile;
		/// <summary>
		/// One flag per image file, set in index order as that file's copy succeeds; the verify
		/// array below works the same way.
		/// </summary>
		private bool[] m_bCFileCompletion;
		private bool[] m_bVFileCompletion;

		DownloaderParamReader.CParamReader m_ParamReader;

		private int m_iErrorCode;
		private CCtrlErrorDetail m_ErrorDetail;

		/// <summary>
		/// Throws when initialize() fails, such as for a missing TargetDir.
		/// </summary>
		public CCtrl_DWComp(DownloaderParamReader.CParamReader pParam)
		{
			m_ParamReader = pParam;
			m_DwComp = new CDWComp(pParam);
			m_StatusMsg = new StatusMsgForNet();
			m_ErrorDetail = new CCtrlErrorDetail();
			m_CurrentStage = DwStageCode.CTRL_STS_DW_ON_INITIALIZE;
			if(m_DwComp.initialize() != true){
				// The exception text is the download component's own last error, so callers see
				// why initialize() failed.
				throw new IOException(GetLastError());
			}
			m_pFuncTbl = new DWProc[]{ SetFilePath, CopyImage, VerifyImage };
			m_iTotalFuncNum = m_pFuncTbl.Length;
			m_bCFileCompletion = new bool[pParam.m_ImageFiles.Length];
			m_bVFileCompletion = new bool[pParam.m_ImageFiles.Length];
		}


		#region public methods
		/// <summary>
		/// Returns 0 when a step ran and more remain, 1 when the step failed and the status was
		/// switched to its error form, and 2 when the last table entry has just finished. With two
		/// image files the calls give 0 (path set), 0 (first copy), 0 (second copy, index moves to
		/// verify), 0 (first verify), then 2.
		/// </summary>
		public int CallNextFunc()
		{
			bool bSts = false;
			int iRet = 0;

			m_bGoNext = false;

			// Past the end of the table no step runs and bSts stays false, so the call reports 1.
			if(m_iCurrentIdx < m_iTotalFuncNum){
				bSts = m_pFuncTbl[m_iCurrentIdx]();
			}

			if(bSts != true){
				iRet = 1;
				SetErrorStatus();
			}
			// A failed step never sets m_bGoNext, so the index stays on the same step and file.
			if(m_bGoNext == true){
				m_iCurrentIdx++;
				
				if(m_iCurrentIdx == m_iTotalFuncNum){
					iRet = 2;
					Debug.WriteLine("DW Completed");
				}
			}
			return iRet;
		}

		public void GetStatus(StatusMsgForNet pMsg)
		{
			pMsg.iType = m_StatusMsg.iType;
			pMsg.iStatusNum = m_StatusMsg.iStatusNum;
			pMsg.pMsgStr = m_StatusMsg.pMsgStr;
			pMsg.pFileName = m_StatusMsg.pFileName;
			pMsg.fPerc = m_StatusMsg.fPerc;
		}

		public bool Cancel()
		{
			m_bNeedToTerminate = true;
			SetStage(DwStageCode.CTRL_STS_DW_COMPLETE_TERMINATION, m_StatusMsg.fPerc);
			return true;
		}

		/// <summary>
		/// Pause and Resume only change the reported stage; the waiting itself is done by
		/// CProcThread.Run between CallNextFunc calls.
		/// </summary>
		public bool Pause()
		{
			SetStage(DwStageCode.CTRL_STS_DW_COMPLETE_PAUSE, m_StatusMsg.fPerc);
			return true;
		}

		public bool Resume()
		{
			SetStage(DwStageCode.CTRL_STS_DW_COMPLETE_RESUME, m_StatusMsg.fPerc);
			return true;
		}

		#endregion

		#region private methods
		private bool SetFilePath()
		{
			if(m_DwComp.setRelativeFilePath() != true){
				return SetStepError(CCtrlErrorDetail.ControllerErrorCode.DWNLDR_SN_E_COPY);
			}
			m_bGoNext = true;
			SetStage(DwStageCode.CTRL_STS_DW_COMPLETE_SET_FILE_PATH, 0);
			return true;
		}

		private bool CopyImage()
		{
			return RunFileStep(m_bCFileCompletion, m_DwComp.copyImageFile, DwStageCode.CTRL_STS_DW_ON_COPY_IMAGE, CCtrlErrorDetail.ControllerErrorCode.DWNLDR_SN_E_COPY);
		}

		private bool VerifyImage()
		{
			return RunFileStep(m_bVFileCompletion, m_DwComp.verifyImageFile, DwStageCode.CTRL_STS_DW_ON_VERIFY_IMAGE, CCtrlErrorDetail.ControllerErrorCode.DWNLDR_SN_E_VERIFY);
		}

		/// <summary>
		/// Handles the first file not yet done. After the last file the status is the stage's
		/// COMPLETE code, which follows its ON code.
		/// </summary>
		private bool RunFileStep(bool[] pCompletion, Func<string, bool> pStep, DwStageCode eStage, CCtrlErrorDetail.ControllerErrorCode eError)
		{
			// The first unfinished file, because files are completed in order.
			int iIdx = Array.IndexOf(pCompletion, false);
			m_CurrentFile = m_ParamReader.m_ImageFiles[iIdx];
			if(pStep(m_CurrentFile) != true){
				return SetStepError(eError);
			}
			pCompletion[iIdx] = true;
			m_bGoNext = (iIdx == pCompletion.Length - 1);
			// With 3 files, iIdx 0 gives 33.3 percent and the ON stage; iIdx 2 gives 100 percent,
			// m_bGoNext true and eStage + 1, the matching COMPLETE code (0x04 becomes 0x05). The
			// float literal keeps the division from truncating.
			SetStage(m_bGoNext ? eStage + 1 : eStage, 100f * (iIdx + 1) / pCompletion.Length);
			return true;
		}

		private bool SetStepError(CCtrlErrorDetail.ControllerErrorCode eError)
		{
			// Kept for SetErrorStatus, which CallNextFunc calls once the step returns this false.
			m_iErrorCode = (int)eError;
			m_ErrorDetail.SetError(eError);
			_DbgTrace(GetLastError());
			return false;
		}

		/// <summary>
		/// The stage's name is the status message.
		/// </summary>
		private void SetStage(DwStageCode eStage, float fPerc)
		{
			m_CurrentStage = eStage;
			// Type 0 marks a normal status; the number is the stage's enum value and the file is
			// the last one handled.
			SetStatus(0, (int)eStage, eStage.ToString(), m_CurrentFile, fPerc);
		}

		private string GetLastError()
		{
			return m_DwComp.GetLastError();
		}

		private void SetStatus(short iType, int iStatusNum, string pMsgStr, string pchFileName, float fPerc)
		{
			m_StatusMsg.iType = iType;
			m_StatusMsg.iStatusNum = iStatusNum;
			m_StatusMsg.pMsgStr = pMsgStr;
			m_StatusMsg.pFileName = pchFileName;
			m_StatusMsg.fPerc = fPerc;
		}
		
		private void SetErrorStatus()
		{
			string pMsg = m_ErrorDetail.GetLastErrorDescription();
			// Type 1 with percentage -1 marks an error; the number is the code stored by
			// SetStepError.
			SetStatus(1, m_iErrorCode, pMsg, m_CurrentFile, -1);
		}

		private void _DbgTrace(string pStr)
		{
		}
		#endregion

	}
}
