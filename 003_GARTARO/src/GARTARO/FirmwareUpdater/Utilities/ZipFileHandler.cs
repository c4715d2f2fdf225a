using System;
using System.IO;
using Ionic.Zip;

namespace GARTARO.FirmwareUpdater.Utilities
{
	/// <summary>
	/// Reads entries of firmware packages (zip files). Every failure, a missing entry included, is
	/// reported as ZipFileException.
	/// </summary>
	static class ZipFileHandler
	{
		/// <summary>
		/// Returns the entry's content in a stream positioned at its start.
		/// </summary>
		public static MemoryStream ExtractComponentAsStream(string zipFileName, string entryName)
		{
			try
			{
				using (ZipFile zip = ZipFile.Read(zipFileName))
				{
					MemoryStream stream = new MemoryStream();
					GetEntry(zip, zipFileName, entryName).Extract(stream);
					stream.Position = 0;
					return stream;
				}
			}
			catch (ZipFileException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new ZipFileException("Failed to read " + entryName + " from " + zipFileName, ex);
			}
		}

		/// <summary>
		/// Writes the entry into the folder, replacing a file already there.
		/// </summary>
		public static void ExtractComponent(string zipFileName, string entryName, string targetFolder)
		{
			try
			{
				using (ZipFile zip = ZipFile.Read(zipFileName))
				{
					GetEntry(zip, zipFileName, entryName).Extract(targetFolder, ExtractExistingFileAction.OverwriteSilently);
				}
			}
			catch (ZipFileException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new ZipFileException("Failed to extract " + entryName + " from " + zipFileName, ex);
			}
		}

		/// <summary>
		/// Writes every entry into the folder, replacing files already there.
		/// </summary>
		public static void ExtractAll(string zipFileName, string targetFolder)
		{
			try
			{
				using (ZipFile zip = ZipFile.Read(zipFileName))
				{
					zip.ExtractAll(targetFolder, ExtractExistingFileAction.OverwriteSilently);
				}
			}
			catch (Exception ex)
			{
				throw new ZipFileException("Failed to extract " + zipFileName, ex);
			}
		}

		private static ZipEntry GetEntry(ZipFile zip, string zipFileName, string entryName)
		{
			ZipEntry entry = zip[entryName];
			if (entry == null)
			{
				throw new ZipFileException(entryName + " not found in " + zipFileName, null);
			}
			return entry;
		}
	}
}
