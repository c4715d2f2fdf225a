using System;
using System.Drawing;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using GARTARO.CamLoad.Enums;
using GARTARO.FirmwareUpdater.Properties;

namespace GARTARO.FirmwareUpdater.Utilities
{
	static class Helpers
	{
		/// <summary>
		/// Creates the directory so that every user of the machine may change it and what is put
		/// in it, since the application folders are shared by all users.
		/// </summary>
		public static void CreateSharedDirectory(string path)
		{
			DirectoryInfo info = Directory.CreateDirectory(path);
			try
			{
				DirectorySecurity security = info.GetAccessControl();
				security.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
					FileSystemRights.FullControl, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
					PropagationFlags.None, AccessControlType.Allow));
				info.SetAccessControl(security);
			}
			catch (PlatformNotSupportedException)
			{
				// No access control lists on this system; the directory keeps its default rights.
			}
		}

		/// <summary>
		/// Creates an empty file that every user of the machine may change.
		/// </summary>
		public static void CreateSharedFile(string path)
		{
			File.Create(path).Dispose();
			try
			{
				FileSecurity security = File.GetAccessControl(path);
				security.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
					FileSystemRights.FullControl, AccessControlType.Allow));
				File.SetAccessControl(path, security);
			}
			catch (PlatformNotSupportedException)
			{
				// No access control lists on this system; the file keeps its default rights.
			}
		}

		/// <summary>
		/// The icon shown for a device or model type. Each call returns a new bitmap, which the
		/// caller may dispose.
		/// </summary>
		public static Bitmap CamLoadDeviceTypeToBitmap(EnumCamLoadDeviceType type)
		{
			switch (type)
			{
				case EnumCamLoadDeviceType.CAMLOAD_DEVICE_TYPE_VERTGRIP_EXTERNALS:
					return Resources.DEVICEICON_VGRIP_AIR_EXTERNAL;
				case EnumCamLoadDeviceType.CAMLOAD_DEVICE_TYPE_VERTGRIP_DIRECT:
					return Resources.DEVICEICON_VGRIP_AIR;
				case EnumCamLoadDeviceType.CAMLOAD_DEVICE_TYPE_INDUSTRIAL_CAMERA:
				case EnumCamLoadDeviceType.CAMLOAD_MODEL_TYPE_CAMBODY_GENERIC:
					return Resources.DEVICEICON_CAMERA_HOUSE_GENERIC;
				case EnumCamLoadDeviceType.CAMLOAD_MODEL_TYPE_CAMBODY_645DFGENERIC:
				case EnumCamLoadDeviceType.CAMLOAD_MODEL_TYPE_CAMBODY_645DF:
				case EnumCamLoadDeviceType.CAMLOAD_MODEL_TYPE_CAMBODY_645DFPLUS:
					return Resources.DEVICEICON_645DF;
				case EnumCamLoadDeviceType.CAMLOAD_MODEL_TYPE_CAMBODY_iX:
					return Resources.DEVICEICON_iX;
				case EnumCamLoadDeviceType.CAMLOAD_MODEL_TYPE_LENS_GENERIC:
					return Resources.DEVICEICON_LENS_GENERIC;
				case EnumCamLoadDeviceType.CAMLOAD_DEVICE_TYPE_DIGITAL_BACK:
				case EnumCamLoadDeviceType.CAMLOAD_MODEL_TYPE_DB_GENERIC:
					return Resources.DEVICEICON_DB_GENERIC;
				case EnumCamLoadDeviceType.CAMLOAD_MODEL_TYPE_DB_PBACK:
					return Resources.DEVICEICON_PBACK;
				case EnumCamLoadDeviceType.CAMLOAD_MODEL_TYPE_DB_LEGACY:
					return Resources.DEVICEICON_LEGACY_BACK;
				case EnumCamLoadDeviceType.CAMLOAD_MODEL_TYPE_DB_IQBACK:
					return Resources.DEVICEICON_IQBACK;
				case EnumCamLoadDeviceType.CAMLOAD_MODEL_TYPE_DB_CREDO:
					return Resources.DEVICEICON_CREDOBACK;
				default:
					return Resources.DEVICEICON_UNKNOWN;
			}
		}
	}
}
