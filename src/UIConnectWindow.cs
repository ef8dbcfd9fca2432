/*
 * Shows the ports and devices available for connection, sorts each name into a port type, and
 * sends the window's buttons to MotionGUI handlers. LoadPortList rebuilds the rows from a name
 * array. It then preselects the row whose second content line equals
 * PlatformPluginsManager.Instance.recentAddress, or else the first row. ReloadPortList later moves
 * that matching row to the top, and AddPort appends single devices. The filter button's label is
 * also the stored device filter: SetFilter normalizes it and saves it through Configuration, Awake
 * restores it on mobile, and IsValidFilter checks it.
 */
using UnityEngine;

using System;

public class UIConnectWindow : MotionWindowBase
{
    public UIList3 portList;
    public UICommonButton autoConnect;
    public UICommonButton connect;
    public UICommonButton refresh;
    public UICommonButton filter;
    public UICommonButton disconnect;
    public UILabel supportedBle;
    public UILabel supportedClassic;

    /// <summary>
    /// The filter has no separate field; it is whatever text the button label shows.
    /// </summary>
    public string FilterText
    {
        get
        {
            return filter.label.text;
        }
        private set
        {
            filter.label.text = value;
        }
    }

    protected override void Awake()
    {
        base.Awake();

        // Restored only on mobile while playing. With no saved value it falls back to "??", which
        // IsValidFilter rejects until the user sets a real filter.
        if (Application.isPlaying && PlatformPluginsManager.IsMobile)
        {
            string str = Configuration.GetValue("filterText");
            FilterText = string.IsNullOrEmpty(str) ? "??" : str;
        }

        if (PlatformPluginsManager.IsMobile || PlatformPluginsManager.IsOSX)
            SingletonBase<PlatformPluginsManager>.Instance.onFindDeviceAction = MotionGUI.OnFindedBluetooth;
        // Handlers are wired only in play mode. autoConnect and filter are null-checked because
        // they may be left unassigned, while the other buttons are required.
        if (Application.isPlaying)
        {
            if (autoConnect) autoConnect.onClick = MotionGUI.OnClickAutoConnect;
            connect.onClick = MotionGUI.OnClickConnect;
            refresh.onClick = MotionGUI.OnClickSearchPort;
            if (filter) filter.onClick = MotionGUI.OnClickChangeFilter;
            disconnect.onClick = MotionGUI.OnClickDisconnect;

            // Double-picking a row acts like pressing Connect.
            portList.onDoublePick += delegate(UIItemBase item) { MotionGUI.OnClickConnect(); };
        }

        disconnect.IsEnabled = false;
    }

    public void LoadPortList(string[] ports)
    {
        portList.Clear();
        if (ports == null) return;

        PortInfo[] portInfos = new PortInfo[ports.Length];
        // Names are classified by substring. Serial-looking names and unrecognized names both
        // become Serial, and the three BT model names become Classic. Index 0 is always marked
        // Recently_Device whatever its name, so ["COM3", "BT-210 x"] gives Recently_Device, then
        // Classic.
        for(int i = 0, count = ports.Length; i < count; i++)
        {
            PortInfo.PortType portType;

            if( ports[i].Contains("COM") || 
                ports[i].Contains("serial") ||
                ports[i].Contains("USB") ||
                ports[i].Contains("SPPDev")
            )
            {
                Debug.LogWarning("Serial : " + ports[i]);
                portType = 
                    i == 0 ? PortInfo.PortType.Recently_Device :
                    PortInfo.PortType.Serial;
            }
            else if(
                ports[i].Contains("BT-110") || 
                ports[i].Contains("BT-210") || 
                ports[i].Contains("BT-410")
            )
            {
                portType = 
                    i == 0 ? PortInfo.PortType.Recently_Device :
                    PortInfo.PortType.Classic;
            }
            else
            {
                Debug.LogWarning("UnknownType : " + ports[i]);
                portType = 
                    i == 0 ? PortInfo.PortType.Recently_Device :
                    PortInfo.PortType.Serial;
            }

            portInfos[i] = new PortInfo()
            {
                portType = portType,
                portName = ports[i],
            };
        }

        for(int i = 0, count = portInfos.Length; i < count; i++)
        {
            DataListItem item = new DataListItem(2);
            item.attributes[(int)ControlY3.ColumnLabel.Type] = _GetPortStateString(portInfos[i].portType);
            item.attributes[(int)ControlY3.ColumnLabel.Content] = portInfos[i].portName;

            portList.AddItem();
            portList.Bind(i, item);
        }
        portList.UpdateItems(0);

        // A row matching the recent address wins over index 0 for the first selection, and
        // AutoScroll brings the picked row into view.
        UIItemBase recentItem = _FindRecentPortItem();
        if (recentItem != null)
        {
            portList.Pick(recentItem, SelectedState.Selected1);
            portList.AutoScroll();
        }
        else if (portList.ItemCount > 0)
        {
            portList.Pick(0, SelectedState.Selected1);
            portList.AutoScroll();
        }

        if(PlatformPluginsManager.IsWindows)
        {
            if (ports == null || ports.Length == 0)
            {
                GUIMain.Log(GUIMain.LogType.Error, "Can not find a serial port.");
            }
        }
    }

    private string _GetPortStateString(PortInfo.PortType portType)
    {
        // The enum name itself is the localization key.
        return Localization.Instance.Get(portType.ToString());
    }

    private UIItemBase _FindRecentPortItem()
    {
        UIItemBase recentItem = null;
        foreach (UIItemBase item in portList.items)
        {
            // Content must hold at least two lines, with the address on the second. Returns the
            // first row whose address equals recentAddress, or null.
            string address = item.GetData<string>((int)ControlY3.ColumnLabel.Content).SplitNewline()[1];
            if(PlatformPluginsManager.Instance.recentAddress == address)
            {
                recentItem = item;
                break;
            }
        }
        return recentItem;
    }

    public void ReloadPortList()
    {
        // Reorders only when the recent row is found below the top. For example, rows A, B, C with
        // C matching become C, A, B, with C labelled Recently_Device.
        int recentIndex = portList.items.IndexOf(_FindRecentPortItem());
        Debug.LogWarning("ReloadPortList : " + recentIndex);

        if (recentIndex > -1 && recentIndex != 0)
        {
            // Both columns are copied out before Clear, because the rows are rebuilt from these
            // arrays.
            string[] types   = portList.GetColumns<string>((int)ControlY3.ColumnLabel.Type);
            string[] address = portList.GetColumns<string>((int)ControlY3.ColumnLabel.Content);

            int iItem = 0;

            portList.Clear();
            DataListItem item = new DataListItem(2);
            item.attributes[(int)ControlY3.ColumnLabel.Type] = _GetPortStateString(PortInfo.PortType.Recently_Device);
            item.attributes[(int)ControlY3.ColumnLabel.Content] = address[recentIndex];
            portList.AddItem();
            portList.Bind(iItem, item); iItem++;

            for(int i = 0; i < types.Length; i++)
            {
                if(i == recentIndex) continue;

                // The old top row carried the Recently_Device label and is moving down, so it is
                // relabelled: BLE if its name contains BT-410, otherwise Classic.
                if(i == 0)
                {
                    types[i] = _GetPortStateString(
                        address[i].Contains("BT-410") ? PortInfo.PortType.BLE : PortInfo.PortType.Classic
                    );
                }

                item = new DataListItem(2);
                item.attributes[(int)ControlY3.ColumnLabel.Type] = types[i];
                item.attributes[(int)ControlY3.ColumnLabel.Content] = address[i];
                portList.AddItem();
                portList.Bind(iItem, item); iItem++;
            }
            portList.UpdateItems(0);
            
            if (portList.ItemCount > 0)
            {
                portList.Pick(0, SelectedState.Selected1);
                portList.AutoScroll();
            }
        }
    }

    public bool Exist(string portName)
    {
        // portName must have a second line. Any row whose content merely contains that line counts
        // as a match.
        string[] checkedNames = portName.SplitNewline();
        string[] names = portList.GetColumns<string>((int)ControlY3.ColumnLabel.Content);
        for (int i = 0; i < names.Length; i++)
        {
            if (names[i].Contains(checkedNames[1])) return true;
        }
        return false;
    }

    public void AddPort(PortInfo port)
    {
        DataListItem item = new DataListItem(2);
        item.attributes[(int)ControlY3.ColumnLabel.Type] = _GetPortStateString(port.portType);
        item.attributes[(int)ControlY3.ColumnLabel.Content] = port.portName;
        portList.AddItem();
        // AddItem has already grown the list, so the new row is bound at the last index.
        portList.Bind(portList.ItemCount-1, item);

        portList.UpdateItems(0);
    }

    public void SetFilter(string filterText)
    {
        // The input is uppercased and padded with '?' to two characters, then saved. "a" becomes
        // "A?", which IsValidFilter still rejects, and "ab" becomes "AB". Longer input is kept
        // whole.
        string temp = filterText.ToUpper();
        while(temp.Length < 2)
        {
            temp += "?";
        }
        FilterText = temp;

        Configuration.SetValue("filterText", temp);
    }

    public bool IsValidFilter()
    {
        // Off mobile every filter passes. On mobile it must be exactly two characters with no '?',
        // so "AB" passes while "ABC" and "A?" fail.
        if( !PlatformPluginsManager.IsMobile)
            return true;

        if (FilterText.Contains("?")) return false;

        if(FilterText.Length != 2) return false;

        return true;
    }
}
