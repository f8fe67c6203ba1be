/*
 * Keeps the most recent controller error code and turns it into a short text for status reports,
 * so SetError has to run before GetLastErrorDescription for the text to match the failure.
 */
namespace Ctrl
{
	public class CCtrlErrorDetail
	{
		public enum ControllerErrorCode
		{
			DWNLDR_SN_E_NO_DWNLDR = 207,
			DWNLDR_SN_E_PAUSED = 208,
			DWNLDR_SN_E_NOT_PAUSED = 209,
			DWNLDR_SN_E_INIT = 218,
			DWNLDR_SN_E_CHECKSUM = 219,
			DWNLDR_SN_E_COPY = 220,
			DWNLDR_SN_E_VERIFY = 221,
		};
		/// <summary>
		/// Starts as 0, which no member names, so the description is empty until SetError is
		/// called.
		/// </summary>
		private ControllerErrorCode m_LastError;

		#region public methods
		public void SetError(ControllerErrorCode eCode)
		{
			m_LastError = eCode;
		}

		public string GetLastErrorDescription()
		{
			return m_LastError switch{
				ControllerErrorCode.DWNLDR_SN_E_NO_DWNLDR => "No download thread",
				ControllerErrorCode.DWNLDR_SN_E_PAUSED => "Already paused",
				ControllerErrorCode.DWNLDR_SN_E_NOT_PAUSED => "Not paused",
				ControllerErrorCode.DWNLDR_SN_E_INIT => "Bad parameter file or target",
				ControllerErrorCode.DWNLDR_SN_E_CHECKSUM => "Image missing or checksum differs",
				ControllerErrorCode.DWNLDR_SN_E_COPY => "Write to target failed",
				ControllerErrorCode.DWNLDR_SN_E_VERIFY => "Copy differs from source",
				_ => "",
			};
		}
		#endregion
	}
}
