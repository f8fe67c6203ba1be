using System.Security.Cryptography;

namespace IGComp
{
	public class CIGComp
	{
		private DownloaderParamReader.CParamReader m_ParamReader;

		public CIGComp(DownloaderParamReader.CParamReader pParam)
		{
			m_ParamReader = pParam;
		}

		#region public methods
		/// <summary>
		/// False when the image file is missing or unreadable, or its MD5 differs from the parameter file's.
		/// </summary>
		public bool checkImageFile(int iIdx)
		{
			try{
				string pMd5 = GetFileMD5(Path.Combine(m_ParamReader.m_SourceDir, m_ParamReader.m_ImageFiles[iIdx]));
				return pMd5.Equals(m_ParamReader.m_ImageMd5s[iIdx], StringComparison.OrdinalIgnoreCase);
			}
			catch(Exception){
				return false;
			}
		}

		public static string GetFileMD5(string pPath)
		{
			using(FileStream pStream = File.OpenRead(pPath)){
				return Convert.ToHexString(MD5.HashData(pStream));
			}
		}
		#endregion
	}
}
