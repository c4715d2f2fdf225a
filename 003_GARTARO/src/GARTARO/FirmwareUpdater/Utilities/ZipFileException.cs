/*
 * Exception type that can only be created with both a message and an underlying cause.
 */
using System;
using Ionic.Zip;
using GARTARO.FirmwareUpdater.Interfaces;

namespace GARTARO.FirmwareUpdater.Utilities
{
	class ZipFileException : System.Exception
	{
		private ZipFileException() {}

		public ZipFileException(string message, System.Exception cause) : base(message, cause) { }
	}
}
