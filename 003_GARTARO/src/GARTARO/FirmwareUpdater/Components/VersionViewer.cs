/*
 * Builds a four-column table that sets the versions installed on a device beside the versions in a
 * selected firmware set, with a status icon for each row. SetUpViewer fills a list of row items in
 * four passes: seed the rows, merge device versions, merge target versions, then drop rows with no
 * versions and choose icons. It then renders the list as labels and picture boxes in the table
 * layout panel. Rows are matched across passes by TableRowItem.Equals, so a component reported by
 * both sides ends up in one row. Cell backgrounds are painted through CellPaint with three brushes
 * created in the constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GARTARO.FirmwareUpdater.Interfaces;
using GARTARO.FirmwareUpdater.Properties;

namespace GARTARO.FirmwareUpdater.Components
{
  public class VersionViewer : UserControl
  {
    /// <summary>
    /// Every row, including the header, gets this 20-pixel absolute height. SetUpTableLayoutPanel
    /// also uses it for the panel height and for the icon size.
    /// </summary>
    private readonly RowStyle m_defaultRowStyle = new RowStyle(SizeType.Absolute, 20f);

    /// <summary>
    /// The table always has at least this many data rows plus one header row. With 3 items it still
    /// has 8 rows, which is 160 pixels high.
    /// </summary>
    private const int MINIMUM_TABLE_ROW_COUNT = 7;

    /// <summary>
    /// Row 0 (the header) uses white. Data rows alternate between the two greys by the parity of
    /// the row index; see RowColumnToColor.
    /// </summary>
    private readonly Color m_HeaderColor = Color.FromArgb(255, 255, 255);
    private readonly Color m_OddRowColor = Color.FromArgb(225, 225, 225);
    private readonly Color m_EvenRowColor = Color.FromArgb(245, 245, 245);

    /// <summary>
    /// These brushes match the three colors. CellPaint uses them, so the painted cell backgrounds
    /// match the labels' BackColor.
    /// </summary>
    private readonly Brush m_HeaderRowBrush;
    private readonly Brush m_OddRowBrush;
    private readonly Brush m_EvenRowBrush;

    private IContainer components;
    private Panel panel1;
    private TableLayoutPanel m_tableLayoutPanel;

    /// <summary>
    /// The brushes are created before InitializeComponent. SetUpViewer(null, null) then leaves only
    /// the header labels and empty padding rows.
    /// </summary>
    public VersionViewer()
    {
      // (Must come before 'InitializeComponent()' call!)
      m_HeaderRowBrush = new SolidBrush(m_HeaderColor);
      m_OddRowBrush = new SolidBrush(m_OddRowColor);
      m_EvenRowBrush = new SolidBrush(m_EvenRowColor);

      InitializeComponent();

      // Subscribe to panel events.
      m_tableLayoutPanel.CellPaint += new TableLayoutCellPaintEventHandler(TableLayout_CellPaint);

      SetUpViewer(null, null);
    }

    /// <summary>
    /// Releases the brushes and detaches the CellPaint handler when the control is finalized
    /// without first being disposed.
    /// </summary>
    ~VersionViewer()
    {
      // Dispose of any brushes used.
      m_HeaderRowBrush.Dispose();
      m_OddRowBrush.Dispose();
      m_EvenRowBrush.Dispose();

      // Unsubscribe to panel events.
      m_tableLayoutPanel.CellPaint -= new TableLayoutCellPaintEventHandler(TableLayout_CellPaint);
    }

     /// <summary>
     /// The column is ignored, so each whole row is filled in one color.
     /// </summary>
     private void TableLayout_CellPaint(object sender, TableLayoutCellPaintEventArgs e)
    {
      e.Graphics.FillRectangle(RowColumnToBrush(e.Row, e.Column), e.CellBounds);
    }

    /// <summary>
    /// Example: row 0 gives the header color, row 3 gives 3 &amp; 1 = 1 and so the odd color, and
    /// row 4 gives the even color. The column argument is not used.
    /// </summary>
    private Color RowColumnToColor(int RowNumber, int ColumnNumber)
    {
      return RowNumber == 0 ? m_HeaderColor : (((RowNumber & 1) == 1) ? m_OddRowColor : m_EvenRowColor);
    }

    /// <summary>
    /// This mirrors RowColumnToColor exactly. If the two drift apart, the painted cells no longer
    /// match the label backgrounds.
    /// </summary>
    private Brush RowColumnToBrush(int RowNumber, int ColumnNumber)
    {
      return RowNumber == 0 ? m_HeaderRowBrush : (((RowNumber & 1) == 1) ? m_OddRowBrush : m_EvenRowBrush);
    }

    #region Initialize Components

    ///<summary>
    ///Sets up the Version Viewer to display the information of the specified objects.
    ///</summary>
    ///<param name="device">The object representing the device.</param>
    ///<param name="firmware">The object representing the selected firmware.</param>
    internal void SetUpViewer(IDeviceItem device, IFirmwareSet firmware)
    {
      // The suspend/resume pair wraps the whole rebuild, so layout runs once after all rows are
      // added.
      SuspendLayout();

      // Prepare collections
      List<TableRowItem> TableRowList = new List<TableRowItem>();

      // Set up TableRowList

      InitializeList(TableRowList, device);
      // The order of these passes matters. The device pass fills the device-side fields and the
      // target pass fills the target side of the same rows. FinalizeList needs both sides to
      // decide which rows to remove and which icons to show.
      AddDeviceComponents(device, TableRowList);
      AddFirmwareFileComponents(firmware, device, TableRowList);
      FinalizeList(device, TableRowList);

      // Bind the list to the table layout panel
      SetUpTableLayoutPanel(TableRowList, m_tableLayoutPanel);

      ResumeLayout();
    }

    /// <summary>
    /// True when a device exists and either it cannot take a firmware package or the configuration
    /// asks for full details. Example: a package-capable device with the flag off shows only the
    /// package row.
    /// </summary>
    private static bool EnableComponentsDisplay(IDeviceItem device)
    {
      return (device != null) && ((!(device.IsFirmwarePackageUploadSupported)) || (Program.Config.EnableFullDeviceDetailsDisplay));
    }

    /// <summary>
    /// Seeding fixes the display order: the package row comes first when it is supported, then one
    /// row per name in COMPONENT_DISPLAY_SORT_ORDER. SynchronizeToList only appends unmatched
    /// items, so names outside the fixed order go at the end. Seeded rows that no pass fills are
    /// removed in FinalizeList.
    /// </summary>
    private void InitializeList(List<TableRowItem> list, IDeviceItem device)
    {
      if ((device != null) && (device.IsFirmwarePackageUploadSupported))
      {
        list.Add(new TableRowItem("Firmware", true));
      }

      if (!EnableComponentsDisplay(device)) 
      {
        return;
      }

      foreach (string ComponentName in VersionViewer.COMPONENT_DISPLAY_SORT_ORDER)
      {
        list.Add(new TableRowItem(ComponentName, false));
      }
    }

    /// <summary>
    /// Collects the device's installed versions into a temporary list, then merges them under
    /// InDevice. Only the device-side fields of existing rows are changed.
    /// </summary>
    private void AddDeviceComponents(IDeviceItem device, List<TableRowItem> list)
    {
      if (device == null)
      {
        return;
      }

      List<TableRowItem> table = new List<TableRowItem>(20);
      
      if (device.IsFirmwarePackageUploadSupported)
      {
        InDeviceComponent firmwarePackage = device.FirmwarePackageComponent;
        // The display text gets a suffix, while the raw version is kept unchanged for the version
        // comparison and the empty-row check.
        TableRowItem packageRow = new TableRowItem("Firmware",
                                                   true)
                                    {
                                      ComponentDeviceVersion = firmwarePackage.ComponentDisplayVersion + " (Sys. ?)",
                                      RawDeviceVersion = firmwarePackage.ComponentVersion
                                    };
        table.Add(packageRow);
      }

      if (EnableComponentsDisplay(device))
      {
        table.AddRange(from component in device.FirmwareComponents
                       select new TableRowItem(component.ComponentName, false)
                                {
                                  ComponentDeviceVersion = component.ComponentDisplayVersion,
                                  RawDeviceVersion = component.ComponentVersion
                                });
      }

      SynchronizeToList(table, list, Components.InDevice);
    }

    /// <summary>
    /// Same pattern as AddDeviceComponents, but for the target side. It needs both a device and a
    /// firmware set, because the set resolves its versions per device.
    /// </summary>
    private void AddFirmwareFileComponents(IFirmwareSet firmware, IDeviceItem device, List<TableRowItem> list)
    {
      if ((device == null) || (firmware == null))
      {
        return;
      }

      List<TableRowItem> table = new List<TableRowItem>(20);

      if (device.IsFirmwarePackageUploadSupported)
      {
        table.Add(new TableRowItem("Firmware", true)
                    {
                      ComponentTargetVersion = firmware.DisplayName(device),
                      RawTargetVersion = firmware.Version(device)
                    });
      }
      
      if (EnableComponentsDisplay(device))
      {
        // Either caught exception ends the component loop without an error. Rows already added to
        // the table, including the package row, are still merged.
        try
        {
          foreach (IFirmwareComponent component in firmware.CompatibleComponents(device))
          {
            string version = component.GetVersion(device);
            table.Add(new TableRowItem(component.Name, false)
            {
              ComponentTargetVersion = device.ConvertVersionToUserFriendly(component.Name, version),
              RawTargetVersion = version
            });
          }
        }
        catch (UnsupportedDeviceException)
        {
          // ignore device component exception here
        }
        catch (InvalidOperationException)
        {
          // ignore device component exception here; There are no components for type Production
        }
      }

      SynchronizeToList(table, list, Components.Target);
    }

    /// <summary>
    /// Takes items from the front of source until it is empty. Each item is searched for in target
    /// with Equals. On a match, only the fields of the given side are copied and the other side is
    /// left alone; otherwise the item itself is appended. If source holds a duplicate, it matches
    /// the earlier row and overwrites that row's fields.
    /// </summary>
    private static void SynchronizeToList(List<TableRowItem> source, List<TableRowItem> target, Components component)
    {
      while (source.Count > 0)
      {
        TableRowItem sourceItem = source[0];
        source.RemoveAt(0);

        // The loop runs up to target.Count inclusive. The extra pass at i == target.Count is the
        // "not found" case.
        for (int i = 0; i <= target.Count; ++i)
        {
          if (i == target.Count)
          {
            // No item was found corresponding to source item; Add a new item to the target for this component
            target.Add(sourceItem);
            break;
          }
          else if (target[i].Equals(sourceItem))
          {
            switch (component)
            {
            case Components.InDevice:
              {
                target[i].ComponentDeviceVersion = sourceItem.ComponentDeviceVersion;
                target[i].RawDeviceVersion = sourceItem.RawDeviceVersion;
                break;
              }
            case Components.Target:
              {
                target[i].ComponentTargetVersion = sourceItem.ComponentTargetVersion;
                target[i].RawTargetVersion = sourceItem.RawTargetVersion;
                break;
              }
            default:
              // Reached only for a value outside the two defined members.
              throw new ArgumentOutOfRangeException("component");
            }
            break;
          }
        }
      }
    }

    /// <summary>
    /// For each row, this removes rows with neither raw version and shows "--" where one side is
    /// missing. It then marks the row being installed, or otherwise picks a comparison icon when a
    /// target version exists.
    /// </summary>
    private void FinalizeList(IDeviceItem device, List<TableRowItem> list)
    {
      UpdatingComponent updatingComponent = (device == null) ? VersionViewer.s_idleComponent : device.UpdatingComponentData;

      // After RemoveAt the next item moves down into index i, so i is not advanced in that case.
      for (int i = 0; i < list.Count; ) // (loop incremented conditionally below based on action taken in list)
      {
        TableRowItem item = list[i];
        // The test is for null, not empty. A row that a pass filled with an empty raw version
        // stays and shows "--".
        if (item.RawTargetVersion == null && item.RawDeviceVersion == null)
        {
          list.RemoveAt(i);
          continue;
        }

        if (string.IsNullOrEmpty(item.RawTargetVersion))
        {
          item.ComponentTargetVersion = "--";
        }

        if (string.IsNullOrEmpty(item.RawDeviceVersion))
        {
          item.ComponentDeviceVersion = "--";
        }

        bool isInstalling = false;
        // None, used through s_idleComponent when there is no device, marks nothing. Any other
        // unlisted type throws.
        switch (updatingComponent.Type)
        {
        case UpdatingComponentType.FirmwareComponent:
          // The name match ignores case and never applies to the package row.
          if ((!(item.IsFirmwarePackageRow)) && (string.Compare(updatingComponent.Name, item.ComponentName, StringComparison.OrdinalIgnoreCase) == 0))
          {
            isInstalling = true;
            item.Icon = Resources.COMPONENT_STATE_INSTALLING;
          }
          break;

        case UpdatingComponentType.FirmwarePackage:
          if (item.IsFirmwarePackageRow)
          {
            item.Icon = Resources.COMPONENT_STATE_INSTALLING;
            isInstalling = true;
          }
          break;

        default:
          throw new ArgumentOutOfRangeException();
        case UpdatingComponentType.None:
          break;
        }

        // A row being installed keeps the installing icon. The device is non-null here, because
        // with a null device every earlier step leaves the list empty.
        if (!isInstalling && item.RawTargetVersion != null)
        {
          item.Icon = VersionComparisonToIcon(item.IsFirmwarePackageRow ?
                                                                          device.CompareFirmwarePackageVersion(item.RawTargetVersion) :
                                                                          device.CompareComponent(item.ComponentName, item.RawTargetVersion));
        }
        list[i] = item;
        ++i;
      }
    }

    /// <summary>
    /// Only the sign counts. For example, -2 gives the downgrade icon, 0 gives the equal icon and 3
    /// gives the upgrade icon.
    /// </summary>
    private static Image VersionComparisonToIcon(int result)
    {
      return (result == 0) ? Resources.COMPONENT_STATE_EQUALTO : ((result < 0) ? Resources.COMPONENT_STATE_DOWNGRADE : Resources.COMPONENT_STATE_UPGRADE);
    }

    /// <summary>
    /// Sizes the panel to its row count, then rebuilds every control. Header labels go in row 0,
    /// columns 1 and 2. Each item goes in row index + 1 as name, device version, target version and
    /// icon.
    /// </summary>
    private void SetUpTableLayoutPanel(List<TableRowItem> list, TableLayoutPanel panel)
    {
      panel.SuspendLayout();
     
      // Example: 3 items give 8 rows and a height of 160 px, while 12 items give 13 rows and 260
      // px.
      int newRowCount = (list.Count <= MINIMUM_TABLE_ROW_COUNT) ? (MINIMUM_TABLE_ROW_COUNT + 1) : (list.Count + 1);
      panel.Height = (int)(m_defaultRowStyle.Height * (newRowCount));
      panel.RowCount = (newRowCount);

      // These two loops leave exactly one row style per row. Each added style is a new copy of the
      // default rather than the shared instance.
      while (panel.RowStyles.Count < panel.RowCount)
      {
        panel.RowStyles.Add(new RowStyle(m_defaultRowStyle.SizeType, m_defaultRowStyle.Height));
      }

      while (panel.RowStyles.Count > panel.RowCount)
      {
        panel.RowStyles.RemoveAt(panel.RowStyles.Count - 1);
      }

      // The old controls are cleared before the new ones are added at the same cell positions.
      ClearTableLayoutPanelControls(panel);

      Label colUpdateFrom = new Label();
      colUpdateFrom.Text = "Update From";
      colUpdateFrom.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 238);
      colUpdateFrom.Anchor = AnchorStyles.Top | AnchorStyles.Bottom;
      colUpdateFrom.TextAlign = ContentAlignment.MiddleCenter;
      // The header row has no label in column 0, so that cell shows only the painted header color.
      colUpdateFrom.BackColor = RowColumnToColor(0, 0);
      panel.Controls.Add(colUpdateFrom, 1, 0); // second column (first is component name)

      Label colUpdateTo = new Label();
      colUpdateTo.Text = "Update To";
      colUpdateTo.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 238);
      colUpdateTo.Anchor = AnchorStyles.Top | AnchorStyles.Bottom;
      colUpdateTo.TextAlign = ContentAlignment.MiddleCenter;
      colUpdateTo.BackColor = RowColumnToColor(0, 0);
      panel.Controls.Add(colUpdateTo, 2, 0); // third column

      // Index 0 of the list goes to table row 1 because row 0 holds the header.
      for (int rowIndex = 0; rowIndex < list.Count; rowIndex += 1)
      {
        // Add 1 to skip table header row
        int newRowIndex = rowIndex + 1;

        // Set up Components column

        Label colComponentName = new Label();
        colComponentName.Text = list[rowIndex].ComponentName;
        colComponentName.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
        colComponentName.TextAlign = ContentAlignment.MiddleRight;
        colComponentName.BackColor = RowColumnToColor(newRowIndex, 0);
        colComponentName.Font = new Font("Microsoft Sans Serif", 6.75f, FontStyle.Regular, GraphicsUnit.Point, 238);
        panel.Controls.Add(colComponentName, 0, newRowIndex);

        // Set up Update From column

        Label colDeviceVersion = new Label();
        colDeviceVersion.Text = list[rowIndex].ComponentDeviceVersion;
        colDeviceVersion.Anchor = AnchorStyles.Top | AnchorStyles.Bottom;
        colDeviceVersion.TextAlign = ContentAlignment.MiddleCenter;
        colDeviceVersion.BackColor = RowColumnToColor(newRowIndex, 1);
        colDeviceVersion.Font = new Font("Microsoft Sans Serif", 6.75f, FontStyle.Regular, GraphicsUnit.Point, 238);
        panel.Controls.Add(colDeviceVersion, 1, newRowIndex);

        // Set up Update To column

        Label colTargetVersion = new Label();
        colTargetVersion.Text = list[rowIndex].ComponentTargetVersion;
        colTargetVersion.Anchor = AnchorStyles.Top | AnchorStyles.Bottom;
        colTargetVersion.TextAlign = ContentAlignment.MiddleCenter;
        colTargetVersion.BackColor = RowColumnToColor(newRowIndex, 2);
        colTargetVersion.Font = new Font("Microsoft Sans Serif", 6.75f, FontStyle.Regular, GraphicsUnit.Point, 238);
        panel.Controls.Add(colTargetVersion, 2, newRowIndex);

        // Set up Icons column

        PictureBox colIcon = new PictureBox();
        colIcon.Image = list[rowIndex].Icon;
        // The picture box is a square the height of a row, which matches the 20-pixel absolute
        // icon column.
        colIcon.Size = new Size((int)m_defaultRowStyle.Height, (int)m_defaultRowStyle.Height);
        colIcon.SizeMode = PictureBoxSizeMode.CenterImage;
        colIcon.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
        colIcon.BackColor = RowColumnToColor(newRowIndex, 3);
        panel.Controls.Add(colIcon, 3, newRowIndex);
      }

      panel.ResumeLayout();
    }

    /// <summary>
    /// Disposing a control removes it from its parent's Controls, so index 0 always points at the
    /// next remaining control and the loop ends. The labels' own fonts and the icons' resource
    /// bitmaps are not disposed with their controls, so they go here as well.
    /// </summary>
    private void ClearTableLayoutPanelControls(TableLayoutPanel panel)
    {
      while (panel.Controls.Count > 0)
      {
        Control control = panel.Controls[0];
        Font font = (control is Label) ? control.Font : null;
        Image image = (control is PictureBox) ? ((PictureBox)control).Image : null;
        control.Dispose();
        if (font != null)
        {
          font.Dispose();
        }
        if (image != null)
        {
          image.Dispose();
        }
      }
    }

    #endregion

    #region Designer

    /// <summary>
    /// When disposing, this releases the designer components and the three brushes, then hands off
    /// to the base control.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      if (disposing)
      {
        // Dispose suppresses the finalizer, which would otherwise free the brushes.
        m_HeaderRowBrush.Dispose();
        m_OddRowBrush.Dispose();
        m_EvenRowBrush.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.panel1 = new Panel();
      this.m_tableLayoutPanel = new TableLayoutPanel();
      this.panel1.SuspendLayout();
      this.SuspendLayout();
      // 
      // panel1
      // 
      this.panel1.AutoScroll = true;
      this.panel1.Controls.Add(this.m_tableLayoutPanel);
      this.panel1.Location = new Point(0, 0);
      this.panel1.Name = "panel1";
      this.panel1.Size = new Size(500, 179);
      this.panel1.TabIndex = 0;
      // 
      // m_tableLayoutPanel
      // 
      this.m_tableLayoutPanel.BackColor = SystemColors.Control;
      this.m_tableLayoutPanel.ColumnCount = 4;
      this.m_tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 25F));
      this.m_tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 37.5F));
      this.m_tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 37.5F));
      this.m_tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 20F));
      this.m_tableLayoutPanel.Location = new Point(0, 0);
      this.m_tableLayoutPanel.Margin = new Padding(0);
      this.m_tableLayoutPanel.Name = "m_tableLayoutPanel";
      this.m_tableLayoutPanel.RowCount = 2;
      this.m_tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 19F));
      this.m_tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 21F));
      this.m_tableLayoutPanel.Size = new Size(483, 41);
      this.m_tableLayoutPanel.TabIndex = 1;
      // 
      // VersionViewer
      // 
      this.AutoScaleDimensions = new SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.Controls.Add(this.panel1);
      this.Name = "VersionViewer";
      this.Size = new Size(500, 180);
      this.panel1.ResumeLayout(false);
      this.ResumeLayout(false);
    }

    #endregion

    /// <summary>
    /// This is the order of the seeded component rows in InitializeList.
    /// </summary>
    private static String[] COMPONENT_DISPLAY_SORT_ORDER = { "MAIN", "FPGA", "CPLD", "DPLD", "PAVR", "UAVR", "UIFC", "TGEN", "BOOT" };
    /// <summary>
    /// Used by FinalizeList when no device is given. Its None type marks no row as installing.
    /// </summary>
    private static readonly UpdatingComponent s_idleComponent = new UpdatingComponent(String.Empty, UpdatingComponentType.None);

    /// <summary>
    /// One table row. It holds the name, the display and raw versions for both sides, and an icon.
    /// Equals defines which rows count as the same when merging.
    /// </summary>
    private class TableRowItem : IDisposable
    {
      private readonly bool m_isFirmwarePackageRow;

      public TableRowItem(string componentName, bool isFirmwarePackageRow)
      {
        ComponentName = componentName;
        m_isFirmwarePackageRow = isFirmwarePackageRow;
      }

      #region IDisposable Members

      /// <summary>
      /// Disposes the icon when one is set.
      /// </summary>
      public void Dispose()
      {
        if (Icon != null)
        {
          Icon.Dispose();
        }
      }

      #endregion

      public bool IsFirmwarePackageRow
      {
        get { return m_isFirmwarePackageRow; }
      }

      public string ComponentName { get; set; }
      public string ComponentDeviceVersion { get; set; }
      public string ComponentTargetVersion { get; set; }
      public Image Icon { get; set; }
      public string RawDeviceVersion { get; set; }
      public string RawTargetVersion { get; set; }

      /// <summary>
      /// Any two package rows are equal whatever their names. Two component rows are equal when
      /// their names match ignoring case. A package row never equals a component row.
      /// </summary>
      public override bool Equals(object obj)
      {
        if (obj == null || !(obj is TableRowItem))
        {
          return false;
        }

        TableRowItem comparisonObject = (TableRowItem)obj;
        return ((m_isFirmwarePackageRow == comparisonObject.m_isFirmwarePackageRow) &&
          (m_isFirmwarePackageRow || (String.Compare(comparisonObject.ComponentName, ComponentName, StringComparison.OrdinalIgnoreCase) == 0)));
      }

      /// <summary>
      /// The hash uses the upper-cased name, in line with the case-insensitive name comparison in
      /// Equals.
      /// </summary>
      public override int GetHashCode()
      {
        return ComponentName.ToUpper().GetHashCode();
      }
    }

    /// <summary>
    /// Selects which side's fields SynchronizeToList copies into a matched row.
    /// </summary>
    private enum Components
    {
      InDevice,
      Target
    }
  }
}
