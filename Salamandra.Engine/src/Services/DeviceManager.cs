using Salamandra.Audio.Models.Devices;
using Salamandra.Audio.Services;
using Salamandra.Engine.Domain.Devices;
using Salamandra.Engine.Domain.Enums;
using Salamandra.Engine.Domain.Settings;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Salamandra.Engine.Services
{
    /// <summary>
    /// The output device of each player, from DeviceSettings: the main device for the main and
    /// aux players, the cart device for carts. A device is found again by its name (its index may
    /// change between runs); an unset or missing device gives the system default.
    /// </summary>
    public class DeviceManager
    {
        public DeviceSettings DeviceSettings { get; }

        public DeviceManager(DeviceSettings deviceSettings)
        {
            DeviceSettings = deviceSettings;
        }

        public List<SoundOutputDevice> GetOutputDevices()
        {
            return SoundEngine.EnumerateOutputDevices();
        }

        public AudioDevice GetPlayerDevice(AudioPlayerType playerType)
        {
            return playerType == AudioPlayerType.CustomCart ? DeviceSettings.CartOutputDevice : DeviceSettings.MainOutputDevice;
        }

        /// <summary>
        /// The engine's device number for a device of the settings.
        /// </summary>
        public int GetDeviceNumber(AudioDevice audioDevice)
        {
            var devices = GetOutputDevices();

            var device = devices.FirstOrDefault(x => !string.IsNullOrEmpty(audioDevice.DeviceName) && x.Name == audioDevice.DeviceName)
                ?? devices.FirstOrDefault(x => string.IsNullOrEmpty(audioDevice.DeviceName) && x.Id == audioDevice.DeviceIndex)
                ?? devices.FirstOrDefault(x => x.IsDefault);

            return device?.Id ?? audioDevice.DeviceIndex;
        }

        /// <summary>
        /// Points a player's engine at its device; it opens it on Initialize.
        /// </summary>
        public void ApplyOutputDevice(SoundEngine soundEngine, AudioPlayerType playerType)
        {
            soundEngine.DeviceNumber = GetDeviceNumber(GetPlayerDevice(playerType));
        }

        /// <summary>
        /// Points an engine at the cue device (pre-listen and high-priority events).
        /// </summary>
        public void ApplyCueDevice(SoundEngine soundEngine)
        {
            soundEngine.DeviceNumber = GetDeviceNumber(DeviceSettings.CueOutputDevice);
        }
    }
}
