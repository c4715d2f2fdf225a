/*
 * Exception types the firmware updater raises for unavailable devices, bad component names,
 * firmware sets that still need download or extraction, unsupported source files, download-manager
 * failures and busy device items. Each type only passes its message and optional inner exception
 * to System.Exception and adds no state of its own, so callers tell them apart by type alone. The
 * last two types hide their parameterless constructor, so every instance of those must carry a
 * message.
 */
using System;

namespace GARTARO.FirmwareUpdater.Interfaces
{
    /// <summary>
    /// Exception corresponding to when an ICaptureDevice is either no longer connected, or
	/// is unavailable for some other reason.
    /// </summary>
    class UnsupportedDeviceException : System.Exception
    {
        public UnsupportedDeviceException()
            : base()
        {
        }

        public UnsupportedDeviceException(string message)
            : base(message)
        {
        }

        public UnsupportedDeviceException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

	class InvalidComponentNameExcepiton : System.Exception
	{
		public InvalidComponentNameExcepiton() 
		{
		}
		
		public InvalidComponentNameExcepiton(string Message) : base(Message) 
		{
		}

		public InvalidComponentNameExcepiton(string Message, Exception Inner) : base(Message, Inner) 
		{
		}
	}

	class IFirmwareSetDownloadRequiredExcepiton : System.Exception
	{
		public IFirmwareSetDownloadRequiredExcepiton() 
		{
		}

		public IFirmwareSetDownloadRequiredExcepiton(string Message) : base(Message) 
		{
		}

		public IFirmwareSetDownloadRequiredExcepiton(string Message, Exception Inner) : base(Message, Inner) 
		{
		}
	}

	class IFirmwareSetExtractionRequiredExcepiton : System.Exception
	{
		public IFirmwareSetExtractionRequiredExcepiton() 
		{
		}

		public IFirmwareSetExtractionRequiredExcepiton(string Message) : base(Message) 
		{
		}

		public IFirmwareSetExtractionRequiredExcepiton(string Message, Exception Inner) : base(Message, Inner) 
		{
		}
	}

	class IFirmwareSourceUnsupportedFileException : System.Exception
	{
		public IFirmwareSourceUnsupportedFileException() 
		{
		}

		public IFirmwareSourceUnsupportedFileException(string Message) : base(Message) 
		{
		}

		public IFirmwareSourceUnsupportedFileException(string Message, Exception Inner) : base(Message, Inner) 
		{
		}
	}

	class IDownloadManagerException : System.Exception
	{
		/// <summary>
		/// A private parameterless constructor forces every caller to give a message.
		/// </summary>
		private IDownloadManagerException() {}

		public IDownloadManagerException(string message) : base(message) { }

        public IDownloadManagerException(string message, System.Exception cause) : base(message, cause) { }
	}

	class IDeviceItemBusyException : System.Exception
	{
		/// <summary>
		/// As with IDownloadManagerException, a message is required, and a cause may be added
		/// through the two-argument form.
		/// </summary>
		private IDeviceItemBusyException() { }

		public IDeviceItemBusyException(string message) : base(message) { }

		public IDeviceItemBusyException(string message, System.Exception cause) : base(message, cause) { }
	}
}
