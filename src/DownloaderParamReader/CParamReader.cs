/*
 * Loads the downloader's XML parameter file into public fields that the other components read
 * directly.
 */
using System.Xml.Linq;

namespace DownloaderParamReader
{
	/// <summary>
	/// CCtrl_IGComp calls Read, so a bad file fails inside CProcThread.InitComponents.
	/// </summary>
	public class CParamReader
	{
		public string m_SourceDir;
		public string m_TargetDir;
		public string m_RelativePath;
		public string[] m_ImageFiles;
		public string[] m_ImageMd5s;
		private string m_FileName;

		public CParamReader(string pFileName)
		{
			m_FileName = pFileName;
		}

		#region public methods
		public void Read()
		{
			XElement pRoot = XDocument.Load(m_FileName).Root;
			m_SourceDir = pRoot.Element("SourceDir").Value;
			m_TargetDir = pRoot.Element("TargetDir").Value;
			m_RelativePath = pRoot.Element("RelativePath").Value;
			m_ImageFiles = pRoot.Elements("ImageFile").Select(p => p.Value).ToArray();
			// Both arrays come from the same ImageFile elements in order, so index i matches in
			// each; an ImageFile without md5 throws here.
			m_ImageMd5s = pRoot.Elements("ImageFile").Select(p => p.Attribute("md5").Value).ToArray();
			if(m_ImageFiles.Length == 0){
				throw new FormatException(m_FileName);
			}
		}
		#endregion
	}
}
