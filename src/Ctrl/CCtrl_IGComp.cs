/*
 * Checks the listed image files against their MD5 values one at a time and keeps a single status
 * record. The constructor reads the parameter file, so a bad file throws there. Each CallNextFunc
 * checks the file at the current index, and GetStatus copies the latest record into the caller's
 * object. Pause, Resume and Cancel only record a stage, keeping the last percentage.
 */
using IGMsg;

namespace Ctrl
{
	public class CCtrl_IGComp
	{
		private enum IgStageCode
		{
			CTRL_STS_IG_ON_CHECK_IMAGE = 0x02,					//performing checkImageFile()
			CTRL_STS_IG_COMPLETE_PAUSE = 0x0A,					//complete pause()
			CTRL_STS_IG_COMPLETE_RESUME = 0x0C,					//complete resume processing
			CTRL_STS_IG_COMPLETE_TERMINATION = 0x0D,			//complete interrupt processing
		};

		private IGComp.CIGComp m_IgComp;
		private string[] m_ImageFiles;
		/// <summary>
		/// Index of the next file to check, advanced only after a file passes.
		/// </summary>
		private int m_iCurrentIdx;
		private StatusMsgForNet m_StatusMsg;
		private string m_CurrentFile;
		private CCtrlErrorDetail m_ErrorDetail;

		public CCtrl_IGComp(DownloaderParamReader.CParamReader pParam)
		{
			pParam.Read();
			m_ImageFiles = pParam.m_ImageFiles;
			m_IgComp = new IGComp.CIGComp(pParam);
			m_StatusMsg = new StatusMsgForNet();
			m_ErrorDetail = new CCtrlErrorDetail();
		}

		#region public methods
		/// <summary>
		/// Checks one image file per call. Returns 0 while files remain, 1 when the check fails and
		/// 2 after the last file.
		/// </summary>
		public int CallNextFunc()
		{
			m_CurrentFile = m_ImageFiles[m_iCurrentIdx];
			if(m_IgComp.checkImageFile(m_iCurrentIdx) != true){
				m_ErrorDetail.SetError(CCtrlErrorDetail.ControllerErrorCode.DWNLDR_SN_E_CHECKSUM);
				// A failure reports type 1 with fPerc -1 and leaves the index on the failed file.
				SetStatus(1, (int)CCtrlErrorDetail.ControllerErrorCode.DWNLDR_SN_E_CHECKSUM, m_ErrorDetail.GetLastErrorDescription(), m_CurrentFile, -1);
				return 1;
			}
			m_iCurrentIdx++;
			// The percentage counts checked files: with 2 files, the first pass reports 50 and the
			// second 100.
			SetStage(IgStageCode.CTRL_STS_IG_ON_CHECK_IMAGE, 100f * m_iCurrentIdx / m_ImageFiles.Length);
			return (m_iCurrentIdx == m_ImageFiles.Length) ? 2 : 0;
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
			SetStage(IgStageCode.CTRL_STS_IG_COMPLETE_TERMINATION, m_StatusMsg.fPerc);
			return true;
		}

		public bool Pause()
		{
			SetStage(IgStageCode.CTRL_STS_IG_COMPLETE_PAUSE, m_StatusMsg.fPerc);
			return true;
		}

		public bool Resume()
		{
			SetStage(IgStageCode.CTRL_STS_IG_COMPLETE_RESUME, m_StatusMsg.fPerc);
			return true;
		}
		#endregion

		#region private methods
		/// <summary>
		/// Reports type 0 with the enum member's name as the message, for the current file.
		/// </summary>
		private void SetStage(IgStageCode eStage, float fPerc)
		{
			SetStatus(0, (int)eStage, eStage.ToString(), m_CurrentFile, fPerc);
		}

		private void SetStatus(short iType, int iStatusNum, string pMsgStr, string pchFileName, float fPerc)
		{
			m_StatusMsg.iType = iType;
			m_StatusMsg.iStatusNum = iStatusNum;
			m_StatusMsg.pMsgStr = pMsgStr;
			m_StatusMsg.pFileName = pchFileName;
			m_StatusMsg.fPerc = fPerc;
		}
		#endregion
	}
}
