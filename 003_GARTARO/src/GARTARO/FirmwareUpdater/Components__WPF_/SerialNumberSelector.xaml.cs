/*
 * Backs a WPF view where a serial number is entered for the current device. The view model holds
 * the device, the typed text, the error state and the device's model name. It raises
 * PropertyChanged only when a value really changes. Setting Device resets the typed text and the
 * error and refreshes the model name. The nested command asks the device whether the number is
 * valid, calls UpgradeSerialNumber, and turns exceptions into an error message.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using GARTARO.FirmwareUpdater.Interfaces;

namespace GARTARO.FirmwareUpdater.Components__WPF_
{
  public partial class SerialNumberSelector
  {
    public SerialNumberSelector()
    {
      this.InitializeComponent();
    }
  }

  public sealed class SerialNumberSelectorViewModel : INotifyPropertyChanged
  {
    #region Private Fields

    private readonly EnterSerialNumberCommandImpl m_enterSerialNumberCommand;
    private IDeviceItem m_device;
    private string m_errorMessage;
    private string m_genericMessage;
    private bool m_hasError;
    private string m_userEnteredSerialNumber;
    private string m_connectedModelName;

    #endregion

    #region Public Constructors

    public SerialNumberSelectorViewModel(IEnumerable<SerialNumberData> fixedSerialNumbers)
    {
      m_enterSerialNumberCommand = new EnterSerialNumberCommandImpl(this);
      // Starts as empty rather than null, matching the GenericMessage setter.
      m_genericMessage = string.Empty;
    }

    #endregion

    #region Public Events

    public event PropertyChangedEventHandler PropertyChanged;

    #endregion

    #region Public Properties

    /// <summary>
    /// The private setters mean the error state changes only through ClearError and
    /// EnterSerialNumber.
    /// </summary>
    public bool HasError
    {
      get { return m_hasError; }
      private set
      {
        if (value.Equals(m_hasError))
        {
          return;
        }
        m_hasError = value;
        this.OnPropertyChanged("HasError");
      }
    }

    public string ErrorMessage
    {
      get { return m_errorMessage; }
      private set
      {
        if (value == m_errorMessage)
        {
          return;
        }
        m_errorMessage = value;
        this.OnPropertyChanged("ErrorMessage");
      }
    }

    public string ConnectedModelName
    {
      get { return m_connectedModelName; }
      private set
      {
        if (value == m_connectedModelName)
        {
          return;
        }
        m_connectedModelName = value;
        this.OnPropertyChanged("ConnectedModelName");
      }
    }

    public ICommand EnterSerialNumberCommand
    {
      get { return m_enterSerialNumberCommand; }
    }

    public string GenericMessage
    {
      get { return m_genericMessage; }
      private set
      {
        // Null is stored as empty, so GenericMessage never returns null once set.
        var val = value ?? string.Empty;
        if (val == m_genericMessage)
        {
          return;
        }
        m_genericMessage = val;
        this.OnPropertyChanged("GenericMessage");
      }
    }

    public string UserEnteredSerialNumber
    {
      get { return m_userEnteredSerialNumber; }
      // Any change to the typed text clears an earlier error, so the message goes away as soon as
      // the user edits the value.
      set
      {
        if (value == m_userEnteredSerialNumber)
        {
          return;
        }
        m_userEnteredSerialNumber = value;
        this.ClearError();
        this.OnPropertyChanged("UserEnteredSerialNumber");
      }
    }

    internal IDeviceItem Device
    {
      get { return m_device; }
      set
      {
        if (ReferenceEquals(m_device, value))
        {
          return;
        }

        // True only when moving from no device to a device or the other way round, which is when
        // CanExecute can flip purely from presence.
        bool presenceChanged = (m_device == null || value == null);
        m_device = value;
        // The typed text is reset for every new device. Both this setter and UpdateState clear the
        // error.
        this.UserEnteredSerialNumber = string.Empty;
        this.UpdateState(value);
        if (presenceChanged)
        {
          m_enterSerialNumberCommand.NotifyExecutionPossibilityChanged();
        }
      }
    }

    public IEnumerable<SerialNumberData> QuickAccessSerialNumbers
    {
      get { return Program.Config.QuickAccessSerialNumbers; }
    }

    #endregion

    /// <summary>
    /// A marker object compared by reference. Passing it as the command parameter makes the command
    /// use UserEnteredSerialNumber instead of a literal string.
    /// </summary>
    public static readonly object UseUserEnteredSerialNumber = new object();

    #region Private Methods

    private void ClearError()
    {
      this.HasError = false;
      this.ErrorMessage = string.Empty;
    }

    /// <summary>
    /// Returns false when there is no device. Otherwise the device decides whether the string is
    /// valid.
    /// </summary>
    private bool CanEnterSerialNumber(string serialNumber)
    {
      var device = this.Device;
      return device != null && device.IsSerialNumberValid(serialNumber);
    }

    /// <summary>
    /// An ArgumentException gives a message that quotes the value, and any other exception gives a
    /// generic message. On success the error state is left as it is.
    /// </summary>
    private void EnterSerialNumber(string value)
    {
      try
      {
        m_device.UpgradeSerialNumber(value);
      }
      catch (ArgumentException)
      {
        this.HasError = true;
        this.ErrorMessage = string.Format("Entered value \"{0}\" is not a valid serial number", value);
      }
      catch (Exception)
      {
        this.HasError = true;
        this.ErrorMessage = "Unexpected error occured during the process.";
      }
    }

    private void OnPropertyChanged(string propertyName)
    {
      // The handler is copied first, so an unsubscribe between the check and the call cannot leave
      // a null delegate being invoked.
      var handler = this.PropertyChanged;
      if (handler != null)
      {
        handler(this, new PropertyChangedEventArgs(propertyName));
      }
    }

    private void UpdateState(IDeviceItem deviceItem)
    {
      // With no device the model name becomes empty rather than null.
      this.ConnectedModelName = deviceItem == null ? string.Empty : deviceItem.ModelName;
      this.ClearError();
    }

    #endregion

    /// <summary>
    /// An immutable pair of serial number and name; both must be non-null or the constructor
    /// throws.
    /// </summary>
    public class SerialNumberData
    {
      private readonly string m_name;
      private readonly string m_serialNumber;

      #region Public Constructors

      public SerialNumberData(string serialNumber, string name)
      {
        if (serialNumber == null)
        {
          throw new ArgumentNullException("serialNumber");
        }
        if (name == null)
        {
          throw new ArgumentNullException("name");
        }

        m_serialNumber = serialNumber;
        m_name = name;
      }

      #endregion

      #region Public Properties

      public string SerialNumber
      {
        get { return m_serialNumber; }
      }

      public string Name
      {
        get { return m_name; }
      }

      #endregion
    }

    /// <summary>
    /// Routes ICommand calls to the owner's private CanEnterSerialNumber and EnterSerialNumber.
    /// </summary>
    private class EnterSerialNumberCommandImpl : ICommand
    {
      private readonly SerialNumberSelectorViewModel m_owner;

      public EnterSerialNumberCommandImpl(SerialNumberSelectorViewModel owner)
      {
        if (owner == null)
        {
          throw new ArgumentNullException("owner");
        }

        m_owner = owner;
      }

      #region ICommand Members

      /// <summary>
      /// Handlers are attached to CommandManager.RequerySuggested, so WPF re-checks CanExecute on
      /// its own requeries and after NotifyExecutionPossibilityChanged.
      /// </summary>
      public event EventHandler CanExecuteChanged
      {
        add { CommandManager.RequerySuggested += value; }
        remove { CommandManager.RequerySuggested -= value; }
      }

      public void Execute(object parameter)
      {
        // UseUserEnteredSerialNumber stands for the text the user typed; any other parameter
        // that is not a string is passed on as null.
        m_owner.EnterSerialNumber(SerialNumberFrom(parameter));
      }

      public bool CanExecute(object parameter)
      {
        return m_owner.CanEnterSerialNumber(SerialNumberFrom(parameter));
      }

      /// <summary>
      /// For example, "ABC" is returned as it is and 42 gives null. That null is then passed to the
      /// device's validity check.
      /// </summary>
      private string SerialNumberFrom(object parameter)
      {
        return parameter == UseUserEnteredSerialNumber ? m_owner.UserEnteredSerialNumber : parameter as string;
      }

      #endregion

      /// <summary>
      /// Makes WPF raise RequerySuggested, so controls bound to this command call CanExecute again.
      /// </summary>
      public void NotifyExecutionPossibilityChanged()
      {
        CommandManager.InvalidateRequerySuggested();
      }
    }
  }
}
