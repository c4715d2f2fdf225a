using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Threading;
using GARTARO.CamLoad;
using GARTARO.FirmwareUpdater.DBLoad;
using GARTARO.FirmwareUpdater.Interfaces;
using GARTARO.FirmwareUpdater.Utilities;

namespace GARTARO.FirmwareUpdater
{
    /// <summary>
    /// The connected devices: one CamLoadDeviceItem per model of each device that CamLoad
    /// reports, and the digital back that DBLoadDeviceListener reports. Devices is changed on
    /// the thread that created the list: the CamLoad events, raised on the library's thread,
    /// are posted to its dispatcher, as DBLoadDeviceListener posts its own.
    /// </summary>
    internal class DevicesList : IDisposable
    {
        private readonly ObservableCollection<IDeviceItem> m_devices = new ObservableCollection<IDeviceItem>();
        private readonly ICamLoad m_camLoad;
        private readonly DBLoadDeviceListener m_dbLoadListener;
        private DBLoadDeviceItem m_connectedBack;
        private readonly Dispatcher m_dispatcher = Dispatcher.CurrentDispatcher;

        public DevicesList(string camLoadLogFileName)
        {
            m_camLoad = new GARTARO.CamLoad.CamLoad();
            m_camLoad.LogFileName = camLoadLogFileName;
            // Hooked before the devices already connected are read, so none is missed; AddDevice
            // skips a model that is already listed.
            m_camLoad.DeviceAdded += CamLoadDeviceAdded;
            m_camLoad.DeviceRemoved += CamLoadDeviceRemoved;
            foreach (ICamLoadDevice device in m_camLoad.ConnectedDevices)
            {
                AddDevice(device);
            }

            m_dbLoadListener = new DBLoadDeviceListener();
            m_dbLoadListener.PropertyChanged += DBLoadListenerPropertyChanged;
        }

        public ObservableCollection<IDeviceItem> Devices
        {
            get { return m_devices; }
        }

        private void AddDevice(ICamLoadDevice device)
        {
            foreach (ICamLoadModel model in device.Models)
            {
                var item = new CamLoadDeviceItem(model);
                lock (m_devices)
                {
                    if (m_devices.Contains(item))
                    {
                        item.Dispose();
                        continue;
                    }
                    m_devices.Add(item);
                }
                Program.Log.LogLine(string.Format("Device connected: {0} {1} ({2})", item.ModelManufacturer, item.ModelName, item.SerialNumber));
            }
        }

        private void CamLoadDeviceAdded(object sender, CamLoadDeviceListChangedEventArgs args)
        {
            m_dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => AddDevice(args.DeviceID)));
        }

        private void AddDevice(uint deviceId)
        {
            try
            {
                AddDevice(m_camLoad.GetDevice(deviceId));
            }
            catch (CamLoadException ex)
            {
                Program.Log.LogLine("Failed to read connected device " + deviceId, LogMsgType.LogMsgError);
                Program.Log.LogLine(ex);
            }
        }

        private void CamLoadDeviceRemoved(object sender, CamLoadDeviceListChangedEventArgs args)
        {
            m_dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => RemoveDevice(args.DeviceID)));
        }

        private void RemoveDevice(uint deviceId)
        {
            lock (m_devices)
            {
                for (int index = m_devices.Count - 1; index >= 0; index--)
                {
                    // A CamLoad item equals the id of its device, so every model of it goes.
                    IDeviceItem item = m_devices[index];
                    if (item.Equals(deviceId))
                    {
                        Program.Log.LogLine("Device disconnected: " + item.ModelName);
                        item.Dispose();
                        m_devices.RemoveAt(index);
                    }
                }
            }
        }

        /// <summary>
        /// The listener hands out a new item when another back is connected, the same item while
        /// nothing changes, and null when no back is connected.
        /// </summary>
        private void DBLoadListenerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            DBLoadDeviceItem back = m_dbLoadListener.ConnectedDevice;
            lock (m_devices)
            {
                if (ReferenceEquals(back, m_connectedBack))
                {
                    return;
                }
                if (m_connectedBack != null)
                {
                    Program.Log.LogLine("Device disconnected: " + m_connectedBack.ModelName);
                    m_connectedBack.Dispose();
                    m_devices.Remove(m_connectedBack);
                }
                m_connectedBack = back;
                if (back != null)
                {
                    m_devices.Add(back);
                    Program.Log.LogLine(string.Format("Device connected: {0} {1} ({2})", back.ModelManufacturer, back.ModelName, back.SerialNumber));
                }
            }
        }

        public void Dispose()
        {
            m_dbLoadListener.PropertyChanged -= DBLoadListenerPropertyChanged;
            m_camLoad.DeviceAdded -= CamLoadDeviceAdded;
            m_camLoad.DeviceRemoved -= CamLoadDeviceRemoved;
            lock (m_devices)
            {
                foreach (IDeviceItem item in m_devices)
                {
                    item.Dispose();
                }
                m_devices.Clear();
            }
            m_camLoad.Dispose();
        }
    }
}
