/*
 * Shows one device in a WinForms panel: a header with its names and icons, a firmware picker,
 * either a version viewer or a hosted WPF serial-number selector, and an update/download button
 * with status, warning, progress and elapsed time. Assigning DisplayedDevice subscribes to the
 * device's PropertyChanged and rebuilds every section through SetUpDisplayedDevice. After that,
 * each device or firmware property change refreshes only the controls it affects. The firmware
 * chosen for each device is kept in DisplayCache, so switching back to a device restores its
 * choice. Reloading the picker calls FirmwareLibrary.GetCompatibleFirmware, so FirmwareLibrary has
 * to be assigned before a device that needs no serial upgrade is displayed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GARTARO.FirmwareUpdater.Components__WPF_;
using GARTARO.FirmwareUpdater.Interfaces;
using GARTARO.FirmwareUpdater.Properties;
using GARTARO.FirmwareUpdater.Utilities;

namespace GARTARO.FirmwareUpdater.Components
{
	public partial class DeviceDetailsViewPanel : UserControl
	{
		internal IDownloadManager DownloadManager
		{
			get { return m_downloadManager; }
			set { m_downloadManager = value; }
		}

		/// <summary>
		/// The setter moves the ItemAdded/ItemRemoved subscriptions from the previous library to
		/// the new one, so only the current library can reload the firmware list; null detaches
		/// without attaching.
		/// </summary>
		internal IFirmwareLibrary FirmwareLibrary
		{
			get { return m_firmwareLibrary; }
			set
			{
				if( m_firmwareLibrary != null )
				{
					m_firmwareLibrary.ItemAdded -= FirmwareLibrary_ItemAdded;
					m_firmwareLibrary.ItemRemoved -= FirmwareLibrary_ItemRemoved;
				}

				m_firmwareLibrary = value;

				if( m_firmwareLibrary != null )
				{
					m_firmwareLibrary.ItemAdded += FirmwareLibrary_ItemAdded;
					m_firmwareLibrary.ItemRemoved += FirmwareLibrary_ItemRemoved;
				}
			}
		}

		private List<DeviceCacheItem> DisplayCache
		{
			get { return m_cache; }
			set { m_cache = value; }
		}

		/// <summary>
		/// Nothing happens unless the reference actually changes. A change refreshes the release
		/// date, the notes button, the details viewer and the update section, then records the
		/// choice (null included) in the cache for the displayed device.
		/// </summary>
		private IFirmwareSet SelectedFirmware
		{
			get { return m_selectedFirmware; }
			set
			{
				if( !SetMySelectedFirmware( value ) )
					return;

				SetUpReleaseDate( m_labelReleaseDate );
				SetUpReleaseNotesButton( m_buttonReleaseNotes );
				SetUpSectionFirmwareDetailsViewer();
				SetUpSectionUpdateButton();

				if( DisplayedDevice != null )
					CacheSetSelectedSet( DisplayedDevice, m_selectedFirmware );
			}
		}

		/// <summary>
		/// Layout is suspended for the whole rebuild and resumed in finally, including the early
		/// return when the same device is assigned again. A pending alert on the new device is
		/// shown right away, because its IsAlertSet change may have fired before this panel
		/// subscribed.
		/// </summary>
		internal IDeviceItem DisplayedDevice
		{
			get { return m_displayedItem; }
			set
			{
				try
				{
					SuspendLayout();

					if( !SetMyDisplayedItem( value ) )
						return;

					SetUpDisplayedDevice();

					if( m_displayedItem != null
						&& m_displayedItem.IsAlertSet )
						DisplayUpdateAlert();
				}
				catch( Exception )
				{
					throw;
				}
				finally
				{
					ResumeLayout();
				}
			}
		}

		public DeviceDetailsViewPanel()
		{
			InitializeComponent();

			// Configure combo box behavior and set handlers.
			m_comBoxSelectedFirmware.DrawItem += m_comBoxSelectedFirmware_DrawItem;
			// Owner-draw mode is what makes the combo box raise DrawItem. Without it the download
			// icon and the two-column layout drawn by the handler below would never appear.
			m_comBoxSelectedFirmware.DrawMode = DrawMode.OwnerDrawFixed;
			m_comBoxSelectedFirmware.SelectedValueChanged += m_comBoxSelectedFirmware_SelectedValueChanged;

			// Set up UI as it should be displayed with no device.
			SetUpDisplayedDevice();
		}

		/// <summary>
		/// The finalizer detaches from the library's events if a library is still assigned.
		/// </summary>
		~DeviceDetailsViewPanel()
		{
			if( this.FirmwareLibrary != null )
			{
				this.FirmwareLibrary.ItemAdded -= FirmwareLibrary_ItemAdded;
				this.FirmwareLibrary.ItemRemoved -= FirmwareLibrary_ItemRemoved;
			}
		}

		/// <summary>
		/// Returns false for the same reference, including null replacing null, so the caller skips
		/// its refresh. Otherwise it moves the PropertyChanged subscription to the new set.
		/// </summary>
		private bool SetMySelectedFirmware( IFirmwareSet value )
		{
			if( ReferenceEquals( m_selectedFirmware, value ) )
				return false;

			if( m_selectedFirmware != null )
				m_selectedFirmware.PropertyChanged -= m_selectedFirmware_PropertyChanged;

			m_selectedFirmware = value;

			if( m_selectedFirmware != null )
				m_selectedFirmware.PropertyChanged += m_selectedFirmware_PropertyChanged;
			
			return true;
		}

		/// <summary>
		/// Same pattern as SetMySelectedFirmware, applied to the device's PropertyChanged event.
		/// </summary>
		private bool SetMyDisplayedItem( IDeviceItem value )
		{
			if( ReferenceEquals( m_displayedItem, value ) )
				return false;

			if( m_displayedItem != null )
				m_displayedItem.PropertyChanged -= OnDisplayedItemPropertyChanged;

			m_displayedItem = value;

			if( m_displayedItem != null )
				m_displayedItem.PropertyChanged += OnDisplayedItemPropertyChanged;

			return true;
		}

		/// <summary>
		/// The firmware selection is set up before the details viewer and the update button because
		/// it fills the combo box and assigns SelectedFirmware. Those later sections read both
		/// values.
		/// </summary>
		private void SetUpDisplayedDevice()
		{
			SetUpSectionHeader();
			SetUpSectionFirmwareSelection();
			SetUpSectionFirmwareDetailsViewer();
			SetUpSectionUpdateButton();
			SetUpSectionProgress();
		}

		/// <summary>
		/// Each picture box disposes the image it currently shows before it receives a new one.
		/// With no device, only the "Select device" caption and the unknown-device icon remain
		/// visible.
		/// </summary>
		private void SetUpSectionHeader()
		{
			if( m_displayedItem == null )
			{
				m_labelModelManufacturer.Visible = false;
				m_labelModelName.Visible = true;
				m_labelSerialNumber.Visible = false;

				m_labelModelName.Text = "Select device";
				if( m_pbModelIcon.Image != null )
				{
					m_pbModelIcon.Image.Dispose();
					m_pbModelIcon.Image = null;
				}
				m_pbModelIcon.Image = Resources.DEVICEICON_UNKNOWN;
				m_labelConnectedVia.Visible = false;

				m_pbDeviceIcon.Visible = false;
				if( m_pbDeviceIcon.Image != null )
				{
					m_pbDeviceIcon.Image.Dispose();
					m_pbDeviceIcon.Image = null;
				}
			}
			else
			{
				m_labelModelManufacturer.Visible = true;
				m_labelModelName.Visible = true;
				m_labelSerialNumber.Visible = m_displayedItem.HasSerialNumber;

				m_labelModelManufacturer.Text = m_displayedItem.ModelManufacturer;	
				m_labelModelName.Text = m_displayedItem.ModelName;
				// The "S/N: " prefix is added only to a non-empty serial number. An empty one
				// stays empty instead of becoming a bare prefix.
				m_labelSerialNumber.Text = m_displayedItem.SerialNumber.Length > 0 ? "S/N: " + m_displayedItem.SerialNumber : m_displayedItem.SerialNumber;

				if( m_pbModelIcon.Image != null )
				{
					m_pbModelIcon.Image.Dispose();
					m_pbModelIcon.Image = null;
				}
				m_pbModelIcon.Image = Helpers.CamLoadDeviceTypeToBitmap( m_displayedItem.ModelType );

				// When the model type differs from the device type, the panel adds the "Connected
				// via" line and a second icon for the device type. When they match, both are
				// hidden.
				if( m_displayedItem.ModelType != m_displayedItem.DeviceType )
				{
					m_labelConnectedVia.Visible = true;
					m_pbDeviceIcon.Visible = true;

					m_labelConnectedVia.Text = "Connected via " + m_displayedItem.DeviceManufacturer + " " + m_displayedItem.DeviceName;
					if( m_pbDeviceIcon.Image != null )
					{
						m_pbDeviceIcon.Image.Dispose();
						m_pbDeviceIcon.Image = null;
					}
					m_pbDeviceIcon.Image = Helpers.CamLoadDeviceTypeToBitmap( m_displayedItem.DeviceType );
				}
				else
				{
					m_pbDeviceIcon.Visible = false;
					m_labelConnectedVia.Visible = false;
				}
			}
		}

		private void SetUpSectionFirmwareSelection()
		{
			IDeviceItem displayedItem = DisplayedDevice;
			// The whole group is hidden while a serial-number upgrade is required, because the
			// serial-number selector takes its place.
			m_groupFWSelection.Visible = displayedItem == null || !displayedItem.IsSerialNumberUpgradeRequired;

			SetUpFirmwareSelectionComboBox( m_comBoxSelectedFirmware, true );

			SetUpReleaseDate( m_labelReleaseDate );
			SetUpReleaseNotesButton( m_buttonReleaseNotes );
		}

		/// <summary>
		/// The version viewer and the WPF selector are mutually exclusive. The selector is created
		/// on first need and reused afterwards, always bound to the one shared view model.
		/// Whichever control is hidden gets a null device, so it stops showing the previous device.
		/// </summary>
		private void SetUpSectionFirmwareDetailsViewer()
		{
			IDeviceItem displayedItem = m_displayedItem;
			if( displayedItem == null || !displayedItem.IsSerialNumberUpgradeRequired )
			{
				m_elementHost_SerialNumberInput.Visible = false;
				m_versionViewer.Visible = true;

				m_serialNumberSelectorViewModel.Device = null;
				m_versionViewer.SetUpViewer( m_displayedItem, m_comBoxSelectedFirmware.SelectedItem as IFirmwareSet );
			}
			else
			{
				m_elementHost_SerialNumberInput.Visible = true;
				m_versionViewer.Visible = false;
				if( m_elementHost_SerialNumberInput.Child == null )
					m_elementHost_SerialNumberInput.Child = new SerialNumberSelector() { DataContext = m_serialNumberSelectorViewModel };
				
				m_serialNumberSelectorViewModel.Device = displayedItem;
				m_versionViewer.SetUpViewer( null, null );
			}
		}

		private void SetUpSectionUpdateButton()
		{
			SetUpUpdateButton( m_buttonUpdate );
			SetUpUpdateStatusMessage( m_labelStatusUpdate );
			SetUpWarningLabel( m_labelWarning );
		}

		private void SetUpSectionProgress()
		{
			SetUpUpdateProgressBar( m_progressBarUpdate );
			SetUpUpdateTimer( m_labelUpdateTime, m_timerUpdate );
		}

		/// <summary>
		/// Button states: with no device it is visible and disabled; while a serial upgrade is
		/// required it is hidden; without programming support or without selected firmware it is
		/// disabled. Otherwise it is enabled only if the set is not downloading, is compatible, and
		/// the device is neither updating nor busy.
		/// </summary>
		private void SetUpUpdateButton( Button button )
		{
			if( button == null )
				return;

			IDeviceItem device = DisplayedDevice;
			if( device == null 
				|| device.IsSerialNumberUpgradeRequired 
				|| !device.IsDeviceProgrammingSupported )
			{
				button.Visible = device == null || !device.IsSerialNumberUpgradeRequired;
				button.Enabled = false;
				button.Text = "Update";
				return;
			}

			button.Visible = true;
			if( SelectedFirmware == null )
			{
				button.Enabled = false;
				button.Text = "Update";
				return;
			}

			button.Enabled = !SelectedFirmware.IsDownloading
				&& SelectedFirmware.IsCompatible( device )
				&& !device.IsUpdateInProgress
				&& !device.IsBusy;

			// The caption reads "Download" until the selected set no longer needs downloading; the
			// click handler makes the same choice.
			button.Text = SelectedFirmware != null && !SelectedFirmware.NeedsDownload ? "Update" : "Download";
		}

		/// <summary>
		/// reloadContent false keeps the current items. The IsUpdateInProgress handler uses this so
		/// the list is not rebuilt during an update, and only the enabled state and selection are
		/// re-applied.
		/// </summary>
		private void SetUpFirmwareSelectionComboBox( ComboBox box, bool reloadContent )
		{
			if( box == null )
				return;

			IDeviceItem device = DisplayedDevice;
			if( device == null || device.IsSerialNumberUpgradeRequired )
			{
				box.Enabled = false;
				// The empty, disabled box stays visible with no device, so the picker still shows
				// its placeholder; during a serial upgrade it is hidden.
				box.Visible = device == null;
				box.Items.Clear();
				box.SelectedItem = null;

				return;
			}

			box.Visible = true;
			if( reloadContent )
			{
				try
				{
					box.SuspendLayout();

					box.Items.Clear();
					box.Items.AddRange( FirmwareLibrary
						.GetCompatibleFirmware( device )
						.ToArray() );
				}
				catch(Exception)
				{
					throw;
				}
				finally
				{
					box.ResumeLayout();
				}
			}

			// The box is disabled during an update and when no compatible firmware exists, so the
			// selection cannot change then.
			box.Enabled = !device.IsUpdateInProgress
				&& box.Items.Count > 0;

			// The choice cached for this device is restored first, so moving between devices keeps
			// each device's selection.
			IFirmwareSet lastSelectedFirmware = CacheGetSelectedSet( device );
			if( lastSelectedFirmware == null && box.Items.Count > 0 )
			{
				for( int i = 0; i < box.Items.Count; i++ )
				{
					if( box.Items[i] as IFirmwareSet != null )
					{
						lastSelectedFirmware = (IFirmwareSet)box.Items[0];
						break;
					}
				}
			}

			// Setting SelectedItem can raise SelectedValueChanged, which may already assign
			// SelectedFirmware. The value is then read back from the box, so SelectedFirmware
			// matches what the box really holds, for example null after the list comes back empty.
			box.SelectedItem = lastSelectedFirmware;
			SelectedFirmware = box.SelectedItem as IFirmwareSet;
		}

		private void SetUpReleaseDate( Label displayLablel )
		{
			if( displayLablel == null )
				return;

			IDeviceItem device = DisplayedDevice;
			if( device == null || device.IsSerialNumberUpgradeRequired )
			{
				displayLablel.Visible = false;
				return;
			}

			if( SelectedFirmware != null )
			{
				displayLablel.Visible = true;
				// ToShortDateString formats the date in the current culture's short date pattern.
				displayLablel.Text = string.Format( "Released: {0}", SelectedFirmware.ReleaseDate.ToShortDateString() );
			}
			else
				displayLablel.Visible = false;
		}

		private void SetUpReleaseNotesButton( Button button )
		{
			if( button == null )
				return;

			IDeviceItem device = DisplayedDevice;
			if( device == null || device.IsSerialNumberUpgradeRequired )
			{
				button.Visible = device == null;
				button.Text = "Release Notes";
				button.Enabled = false;
				return;
			}

			button.Visible = true;
			button.Text = "Release Notes";
			// The button is enabled only when a set is selected and that set reports release
			// notes.
			button.Enabled = SelectedFirmware != null && SelectedFirmware.HasReleaseNotes;
		}

		private void SetUpWarningLabel( Label displayLabel )
		{
			if( displayLabel == null )
				return;

			IDeviceItem device = DisplayedDevice;
			if( device == null || device.IsSerialNumberUpgradeRequired )
			{
				displayLabel.Visible = false;
				return;
			}

			// The device's warning is shown only once the selected firmware is available locally,
			// that is, when the button offers Update rather than Download.
			if( SelectedFirmware != null && !SelectedFirmware.NeedsDownload )
			{
				displayLabel.Visible = true;
				displayLabel.Text = DisplayedDevice.WarningMessage;
			}
			else
				displayLabel.Visible = false;
		}

		private void SetUpUpdateProgressBar( ProgressBar progressBar )
		{
			if( progressBar == null )
				return;

			IDeviceItem device = DisplayedDevice;
			if( device == null || device.IsSerialNumberUpgradeRequired )
			{
				progressBar.Visible = false;
				return;
			}

			progressBar.Visible = device.IsUpdateInProgress;
			// ProgressBar rejects a Value outside its Minimum–Maximum range, 0–100 by default, so
			// TotalUpdatesProgress has to stay in that range. A value of 0 or less switches to
			// marquee style instead of showing an empty bar.
			progressBar.Value = device.TotalUpdatesProgress;
			progressBar.Style = device.TotalUpdatesProgress > 0 ? ProgressBarStyle.Continuous : ProgressBarStyle.Marquee;
		}

		private void SetUpUpdateStatusMessage( Label displayLabel )
		{
			if( displayLabel == null )
				return;

			IDeviceItem device = DisplayedDevice;
			if( device == null || device.IsSerialNumberUpgradeRequired )
			{
				displayLabel.Visible = false;
				displayLabel.Text = "";
				return;
			}

			// The status line is shown when the firmware is ready to install or an update is
			// running, so a running update keeps its message even if the selection still needs
			// downloading.
			displayLabel.Visible = ( SelectedFirmware != null && !SelectedFirmware.NeedsDownload )
				|| device.IsUpdateInProgress;
			displayLabel.Text = device.UpdateStatusMessage;
		}

		/// <summary>
		/// The timer runs only while an update is in progress, and each 500 ms tick calls this
		/// method again to refresh the label. TimeSpan.Minutes drops whole hours: a start at
		/// 10:00:00 shows "02:35" at 10:02:35, and 1h05m07s shows "05:07".
		/// </summary>
		private void SetUpUpdateTimer( Label displayLabel, Timer timer )
		{
			if( displayLabel == null || timer == null )
				return;

			if( DisplayedDevice == null )
			{
				timer.Stop();
				displayLabel.Visible = false;
			}
			else if( DisplayedDevice.IsUpdateInProgress )
			{
				timer.Start();
				TimeSpan delta = DateTime.Now - DisplayedDevice.UpdateStartTime;
				displayLabel.Visible = true;
				displayLabel.Text = string.Format( "{0:00}:{1:00}", delta.Minutes, delta.Seconds );
			}
			else
			{
				timer.Stop();
				displayLabel.Visible = false;
			}
		}

		#region [Implementation | Cache handling]

		/// <summary>
		/// Entries for disposed devices are purged first. The lookup then probes with a new
		/// DeviceCacheItem that has no firmware; this works because List.IndexOf falls back to the
		/// overridden Equals, which compares only the devices.
		/// </summary>
		private IFirmwareSet CacheGetSelectedSet( IDeviceItem device )
		{
			if( device == null )
				return null;

			CacheClearDisposedDevices();

			int index = DisplayCache.IndexOf( new DeviceCacheItem( device ) );
			if( index != -1 )
				return DisplayCache[index].SelectedFirmware;

			return null;
		}

		private void CacheClearDisposedDevices()
		{
			int index = 0;
			// The index advances only when nothing was removed, so several disposed entries in a
			// row are all dropped.
			while( index < DisplayCache.Count )
			{
				if( DisplayCache[index].IsDeviceDisposed )
					DisplayCache.RemoveAt( index );
				else
					++index;
			}
		}

		/// <summary>
		/// Store firmware set that has been selected for a specific displayed device.
		/// </summary>
		/// <param name="device">Device to which the selected firmware is attached.</param>
		/// <param name="set">Firmware set to store.</param>
		/// <remarks>
		/// Firmware is stored as a member of device-firmware pair in the list
		/// DisplayCache. The method checks for existence
		/// of device in the above mentioned list and sets firmware if it exists. If
		/// the device does not exist, a new device-firmware pair is made.
		/// </remarks>
		private void CacheSetSelectedSet( IDeviceItem device, IFirmwareSet set )
		{
			if( device == null )
				return;

			int index = DisplayCache.IndexOf( new DeviceCacheItem( device ) );
			if( index == -1 )
			{
				DeviceCacheItem newTuple = new DeviceCacheItem( device );
				newTuple.SelectedFirmware = set;

				DisplayCache.Add( newTuple );
			}
			else
			{
				DeviceCacheItem item = DisplayCache[index];
				item.SelectedFirmware = set;

				// DeviceCacheItem is a struct, so the indexer returned a copy. Writing the copy
				// back is what actually stores the new firmware.
				DisplayCache[index] = item;
			}
		}

		#endregion

		#region [Implementation | Event handling]

		/// <summary>
		/// The modal box keeps the message loop running, so DisplayedDevice is checked again before
		/// it is sent the answer: OK gives true, Cancel or closing gives false.
		/// </summary>
		private void DisplayUpdateAlert()
		{
			if( DisplayedDevice != null && DisplayedDevice.IsAlertSet )
			{
				bool isLaunchConfirmed = MessageBox.Show( this, DisplayedDevice.AlertText,
					"Update Alert", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning )
					== DialogResult.OK;
				if( DisplayedDevice != null )
					DisplayedDevice.SetAlertResponse( isLaunchConfirmed );
			}
		}

		#region [Event handling | Device propertyChanged]

		/// <summary>
		/// Changes that alter what kind of device is shown rebuild every section. An
		/// IsUpdateInProgress change refreshes all sections except the header and keeps the combo
		/// box items. Every other listed property updates a single control, and unlisted names are
		/// ignored.
		/// </summary>
		private void OnDisplayedItemPropertyChanged( object sender, PropertyChangedEventArgs e )
		{
			switch( e.PropertyName )
			{
				case "SerialNumber":
				case "ModelType":
				case "IsSerialNumberUpgradeRequired":
				case "IsFirmwarePackageUploadSupported":
					SetUpDisplayedDevice();
					break;

				case "IsUpdateInProgress":
					SetUpSectionFirmwareDetailsViewer();
					SetUpFirmwareSelectionComboBox( m_comBoxSelectedFirmware, false );
					SetUpSectionUpdateButton();
					SetUpSectionProgress();
					break;

				case "TotalUpdatesProgress":
					SetUpUpdateProgressBar( m_progressBarUpdate );
					break;

				case "UpdateStatusMessage":
					SetUpUpdateStatusMessage( m_labelStatusUpdate );
					break;

				case "WarningMessage":
					SetUpWarningLabel( m_labelWarning );
					break;

				case "IsBusy":
					SetUpUpdateButton( m_buttonUpdate );
					break;

				case "IsAlertSet":
					DisplayUpdateAlert();
					break;

				case "FirmwareComponents":
				case "UpdatingComponentData":
					SetUpSectionFirmwareDetailsViewer();
					break;
			}
		}

		#endregion

		#region [Event handling | Firmware propertyChanged]

		private void m_selectedFirmware_PropertyChanged( object sender, PropertyChangedEventArgs e )
		{
			switch( e.PropertyName )
			{
				case "ReleaseDate":
					SetUpReleaseDate( m_labelReleaseDate );
					break;

				case "NeedsDownload":
					SetUpUpdateButton( m_buttonUpdate );
					SetUpReleaseNotesButton( m_buttonReleaseNotes );
					SetUpReleaseDate( m_labelReleaseDate );
					SetUpSectionFirmwareDetailsViewer();
					// Invalidate forces the owner-drawn items to repaint, so the download-required
					// icon appears or disappears with NeedsDownload.
					m_comBoxSelectedFirmware.Invalidate();
					break;

				case "HasReleaseNotes":
					SetUpReleaseNotesButton( m_buttonReleaseNotes );
					break;

				case "IsDownloading":
					SetUpUpdateButton( m_buttonUpdate );
					break;
			}
		}

		#endregion

		/// <summary>
		/// The set is taken from the combo box rather than SelectedFirmware. Only an
		/// ArgumentException from Update is caught and shown; other exceptions from Update or
		/// Download propagate to the caller.
		/// </summary>
		private void m_buttonUpdate_Click( object sender, EventArgs e )
		{
			IFirmwareSet selectedFirmware = m_comBoxSelectedFirmware.SelectedItem as IFirmwareSet;

			if( selectedFirmware != null
				&& m_displayedItem != null )
			{
				if( selectedFirmware.NeedsDownload )
				{
					selectedFirmware.Download( DownloadManager );
				}
				else
				{
					try
					{
						m_displayedItem.Update( selectedFirmware );
					}
					catch( ArgumentException exception )
					{
						MessageBox.Show( exception.Message, "Update start failed", MessageBoxButtons.OK, MessageBoxIcon.Hand );
					}
				}
			}
		}

		private void m_timerUpdate_Tick( object sender, EventArgs e )
		{
			SetUpUpdateTimer( m_labelUpdateTime, m_timerUpdate );
		}

		private void m_comBoxSelectedFirmware_SelectedValueChanged( object sender, EventArgs e )
		{
			ComboBox comboBox = sender as ComboBox;
			if( comboBox == null )
				return;

			// Skipping an unchanged reference avoids a second refresh when
			// SetUpFirmwareSelectionComboBox has already assigned the same set.
			if( ReferenceEquals( comboBox.SelectedItem, SelectedFirmware ) )
				return;

			SelectedFirmware = comboBox.SelectedItem as IFirmwareSet;
		}

		/// <summary>
		/// Nothing is drawn at all while no device is displayed, not even the background.
		/// Placeholder texts are indented by two row heights.
		/// </summary>
		private void m_comBoxSelectedFirmware_DrawItem( object sender, DrawItemEventArgs e )
		{
			if( DisplayedDevice == null )
				return;

			e.DrawBackground();
			using( SolidBrush brush = new SolidBrush( e.ForeColor ) )
			{
				if( e.Index < 0 )
				{
					e.Graphics.DrawString( "No firmware available",
						m_comBoxSelectedFirmware.Font,
						brush, new RectangleF( e.Bounds.X + 2.0f * e.Bounds.Height, 
						e.Bounds.Y, e.Bounds.Width, e.Bounds.Height ) );
				}
				else
				{
					IFirmwareSet set = m_comBoxSelectedFirmware.Items[e.Index] as IFirmwareSet;
					if( set == null )
					{
						e.Graphics.DrawString( "Unsupported content",
							m_comBoxSelectedFirmware.Font,
							brush, new RectangleF( e.Bounds.X + 2.0f * e.Bounds.Height,
							e.Bounds.Y, e.Bounds.Width, e.Bounds.Height ) );
					}
					else
					{
						// Configure layout constants.
						float leftEdgeSpace = 5.0f;
						const float warningIconRightEdgeSpace = 5.0f;
						float maxTextWidthPercent = 5.0f / 12.0f;
						float numberReleaseSpace = 3.0f;

						// Calculate warning icon area, may be empty if no warning icon is needed..
						RectangleF warningIconRect = new RectangleF( e.Bounds.X + leftEdgeSpace,
							e.Bounds.Y + e.Bounds.Height / 4,
							e.Bounds.Height / 2, e.Bounds.Height / 2 );
						if( set.NeedsDownload )
						{
							e.Graphics.DrawImage( Resources.FIRMWARE_DOWNLOAD_REQUIRED, warningIconRect );
						}
						else
						{
							leftEdgeSpace = 0;
							warningIconRect.Width = 0;
						}

						// Calculate firmware part number area.
						RectangleF numberRect = new RectangleF( warningIconRect.Right + warningIconRightEdgeSpace,
							e.Bounds.Y, maxTextWidthPercent * ( e.Bounds.Width - warningIconRect.Width - leftEdgeSpace )
							- warningIconRightEdgeSpace, e.Bounds.Height );

						// Calculate firmware source area.
						RectangleF releaseRect = new RectangleF( numberRect.Right + numberReleaseSpace,
							e.Bounds.Y, e.Bounds.Width - warningIconRect.Width
							- numberRect.Width - leftEdgeSpace - warningIconRightEdgeSpace - numberReleaseSpace,
							e.Bounds.Height );

						// Write out firmware part number text.
						using( Font boldFont = new Font( e.Font, FontStyle.Bold ) )
						{
							int charactersFitted;
							int linesFilled;

							SizeF numberSize = e.Graphics.MeasureString( set.DisplayName( DisplayedDevice ),
								boldFont, numberRect.Size, StringFormat.GenericDefault, out charactersFitted, out linesFilled );

							string numberText = set.DisplayName( DisplayedDevice );
							// MeasureString reports how many characters fit in the rectangle; the
							// last three fitted characters are replaced by "...". For example, a
							// 20-character name with 12 fitting keeps 9 characters plus "...".
							if( charactersFitted < numberText.Length )
								numberText = numberText.Substring( 0, Math.Max( 0, charactersFitted - 3 ) ) + "...";

							numberRect.Height = numberSize.Height;
							// The rectangle is shrunk to the measured text height and centred
							// vertically within the item bounds.
							numberRect.Y = e.Bounds.Y + ( e.Bounds.Height - numberSize.Height ) / 2.0f;
							e.Graphics.DrawString( numberText, boldFont, brush, numberRect );
						}

						// Write out firmware source text.
						using( Font regularFont = new Font( e.Font, FontStyle.Regular ) )
						{
							int charactersFitted;
							int linesFilled;

							string releaseText = "(" + set.Source.DisplayName + ")";
							SizeF releaseSize = e.Graphics.MeasureString( releaseText, regularFont,
								releaseRect.Size, StringFormat.GenericDefault, out charactersFitted, out linesFilled );

							if( charactersFitted < releaseText.Length )
								releaseText = releaseText.Substring( 0, Math.Max( 0, charactersFitted - 3 ) ) + "...)";

							releaseRect.Height = releaseSize.Height;
							releaseRect.Y = e.Bounds.Y + ( e.Bounds.Height - releaseSize.Height ) / 2.0f;
							e.Graphics.DrawString( releaseText, regularFont, brush, releaseRect );
						}
					}
				}
			}
			e.DrawFocusRectangle();
		}

		/// <summary>
		/// Sets that do not fit the displayed device are ignored, because they were never listed.
		/// Clearing the selection first also stores null in the cache, so the reload falls back to
		/// a default entry instead of the removed set.
		/// </summary>
		private void FirmwareLibrary_ItemRemoved( IFirmwareSet set )
		{
			if( set == null
				|| !set.IsCompatible( DisplayedDevice ) )
				return;

			if( ReferenceEquals( set, SelectedFirmware ) )
				SelectedFirmware = null;

			SetUpFirmwareSelectionComboBox( m_comBoxSelectedFirmware, true );
		}

		/// <summary>
		/// After the reload, the new set is selected only when the box is enabled, meaning no
		/// update is running. This triggers SelectedValueChanged and therefore the SelectedFirmware
		/// refresh.
		/// </summary>
		private void FirmwareLibrary_ItemAdded( IFirmwareSet set )
		{
			if( DisplayedDevice != null
				&& set != null 
				&& set.IsCompatible( DisplayedDevice ) )
			{
				SetUpFirmwareSelectionComboBox( m_comBoxSelectedFirmware, true );
				if( m_comBoxSelectedFirmware.Enabled )
					m_comBoxSelectedFirmware.SelectedItem = set;
			}
		}

		private void m_buttonReleaseNotes_Click( object sender, EventArgs e )
		{
			if( SelectedFirmware == null )
			{
				MessageBox.Show( this, "You need to select firmware first",
					"Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning );
				return;
			}

			if( !SelectedFirmware.HasReleaseNotes )
			{
				MessageBox.Show( this, "This firmware file doesn't have release notes",
					"Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning );
				return;
			}

			try
			{
				// Whatever ReleaseNotes holds is passed to Process.Start. Any failure to open it
				// is reported in an error box and not propagated.
				Process.Start( SelectedFirmware.ReleaseNotes );
			}
			catch( Exception )
			{
				MessageBox.Show( this, "Failed to open release notes file",
					"Error", MessageBoxButtons.OK, MessageBoxIcon.Error );
			}
		}

		#endregion

		#region [Internal structures]

		/// <summary>
		/// Pairs a device with the firmware chosen for it. Equality depends on the device alone,
		/// and Equals also accepts a bare IDeviceItem, so a probe built from the device finds the
		/// entry.
		/// </summary>
		private struct DeviceCacheItem
		{
			public DeviceCacheItem( IDeviceItem device )
				: this()
			{
				// A null device is rejected here, so Equals and IsDeviceDisposed can dereference
				// Device without a check.
				if( device == null )
					throw new NullReferenceException( "device parameter cannot be null" );

				m_device = device;
			}

			public IDeviceItem Device
			{
				get { return m_device; }
			}

			public IFirmwareSet SelectedFirmware
			{
				get { return m_selectedFirmware; }
				set { m_selectedFirmware = value; }
			}

			public override bool Equals( object obj )
			{
				if( obj == null )
					return false;

				if( obj is DeviceCacheItem )
					return ( (DeviceCacheItem)obj ).Device.Equals( Device );

				return obj is IDeviceItem && ( (IDeviceItem)obj ).Equals( Device );
			}

			public override int GetHashCode()
			{
				return base.GetHashCode() ^ Device.GetHashCode();
			}

			/// <summary>
			/// CacheClearDisposedDevices uses this to drop entries whose device has been disposed.
			/// </summary>
			public bool IsDeviceDisposed
			{
				get { return Device.IsDisposed; }
			}

			private IFirmwareSet m_selectedFirmware;
			private IDeviceItem m_device;
		}

		#endregion

		#region [Member variables]

		private IDownloadManager m_downloadManager;
		private IDeviceItem m_displayedItem;
		private IFirmwareLibrary m_firmwareLibrary;
		private IFirmwareSet m_selectedFirmware;
		/// <summary>
		/// Holds one entry per device that has had a selection stored. The list is only read or
		/// changed through the cache helpers.
		/// </summary>
		private List<DeviceCacheItem> m_cache = new List<DeviceCacheItem>();
		/// <summary>
		/// One view model serves the lazily created serial-number selector. It starts with no
		/// device and is retargeted by SetUpSectionFirmwareDetailsViewer.
		/// </summary>
		private readonly SerialNumberSelectorViewModel m_serialNumberSelectorViewModel = new SerialNumberSelectorViewModel( null );

		#endregion
	}
}
