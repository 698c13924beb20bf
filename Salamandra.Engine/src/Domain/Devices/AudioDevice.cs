using System;
using System.ComponentModel;

namespace Salamandra.Engine.Domain.Devices;

public class AudioDevice : INotifyPropertyChanged
{
    private int deviceIndex;
    private string deviceName;

    /// <summary>
    /// The index for the audio device.
    /// </summary>
    public int DeviceIndex
    {
        get
        {
            return this.deviceIndex;
        }
        set
        {
            if (this.deviceIndex == value)
            {
                return;
            }
            this.deviceIndex = value;
            RaisePropertyChanged(new PropertyChangedEventArgs(nameof(DeviceIndex)));
        }
    }

    /// <summary>
    /// The friendly name of the audio device.
    /// </summary>
    public string DeviceName
    {
        get
        {
            return this.deviceName;
        }
        set
        {
            // Ordinal: a change in letter case alone still notifies. Null and empty count as
            // different.
            if (string.Equals(this.deviceName, value, StringComparison.Ordinal))
            {
                return;
            }
            this.deviceName = value;
            RaisePropertyChanged(new PropertyChangedEventArgs(nameof(DeviceName)));
        }
    }

    /// <summary>
    /// Represents the void default constructor.
    /// </summary>
    public AudioDevice()
    {
        // -1 marks no device chosen; the name starts empty, not null.
        this.DeviceIndex = -1;
        this.DeviceName = string.Empty;
    }

    /// <summary>
    /// Resets the AudioDevice back to its default state.
    /// </summary>
    public void Reset()
    {
        // Must match the constructor's unset values.
        this.DeviceIndex = -1;
        this.DeviceName = string.Empty;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected void RaisePropertyChanged(PropertyChangedEventArgs eventArgs)
    {
        // Local copy, so a handler removed after the null check cannot make the call fail.
        PropertyChangedEventHandler handler = PropertyChanged;
        if (handler != null)
        {
            handler.Invoke(this, eventArgs);
        }
    }
}
