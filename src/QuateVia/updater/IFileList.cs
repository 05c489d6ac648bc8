/*
 * Contract for types that load their contents from a given FileInfo.
 */
using System.IO;

namespace QuateVia.updater
{
	public interface IFileList
	{
		void Load(FileInfo fileListFile);
	}
}
