/*
 * Prepares the target folder, copies image files into it and compares each copy's MD5 with the
 * parameter file. Every step goes through Run, which turns any exception into false and keeps its
 * message, so GetLastError gives the latest failure's text and is not cleared on success.
 */
namespace DWComp
{
	/// <summary>
	/// Each method returns false on failure and keeps the reason for GetLastError.
	/// </summary>
	public class CDWComp
	{
		private DownloaderParamReader.CParamReader m_ParamReader;
		private string m_TargetPath;
		private string m_LastError;

		public CDWComp(DownloaderParamReader.CParamReader pParam)
		{
			m_ParamReader = pParam;
			// The copies go to TargetDir/RelativePath, which setRelativeFilePath creates.
			m_TargetPath = Path.Combine(pParam.m_TargetDir, pParam.m_RelativePath);
		}

		#region public methods
		public bool initialize()
		{
			return Run(() => {
				if(Directory.Exists(m_ParamReader.m_TargetDir) != true){
					throw new DirectoryNotFoundException(m_ParamReader.m_TargetDir);
				}
			});
		}

		public bool setRelativeFilePath()
		{
			return Run(() => Directory.CreateDirectory(m_TargetPath));
		}

		public bool copyImageFile(string pFile)
		{
			return Run(() => File.Copy(Path.Combine(m_ParamReader.m_SourceDir, pFile), Path.Combine(m_TargetPath, pFile), true));
		}

		public bool verifyImageFile(string pFile)
		{
			return Run(() => {
				// The expected MD5 is found by the file's position in m_ImageFiles and compared
				// case-insensitively.
				if(IGComp.CIGComp.GetFileMD5(Path.Combine(m_TargetPath, pFile)).Equals(m_ParamReader.m_ImageMd5s[Array.IndexOf(m_ParamReader.m_ImageFiles, pFile)], StringComparison.OrdinalIgnoreCase) != true){
					throw new IOException(pFile);
				}
			});
		}

		public string GetLastError()
		{
			return m_LastError;
		}
		#endregion

		#region private methods
		private bool Run(Action pProc)
		{
			try{
				pProc();
				return true;
			}
			catch(Exception e){
				m_LastError = e.Message;
				return false;
			}
		}
		#endregion
	}
}
