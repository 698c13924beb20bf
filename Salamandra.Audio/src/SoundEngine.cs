/*
 * Runs a BASS-based playback engine in which every file, web and line-in stream is fed into one
 * shared mixer channel on a chosen output device. PrepareEngine loads plugins and global settings,
 * Initialize opens the device and starts the mixer, and the Play methods open a stream, attach
 * BASS syncs, register it in SoundStreams under the lowest free id and fade it in. End, overlap,
 * fade and device-failure syncs lead back into FreeStream and the SoundStopped and SoundError
 * events, marshalled to the SynchronizationContext captured at construction. Timed and web streams
 * instead queue actions that only run when the host calls UpdateTick, which also drives silence
 * detection.
 */
using ManagedBass;
using ManagedBass.Fx;
using ManagedBass.Mix;
using Salamandra.Audio.Exceptions;
using Salamandra.Audio.Models.Devices;
using Salamandra.Audio.Models.Settings;
using Salamandra.Audio.Models.Streams.Actionables;
using Salamandra.Common.Extensions;
using Salamandra.Common.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Salamandra.Audio.Events;
using Salamandra.Audio.Models.Streams;
using Salamandra.Audio.Models.Enums;

namespace Salamandra.Audio.Services
{
    /// <summary>
    /// Classe responsável de gerir as streams de audio.
    /// </summary>
    public class SoundEngine
    {
        #region Statics

        /// <summary>
        /// Stream ids are handed out from 1 up to this value, so at most 999 streams can be
        /// registered at once; GetNextId throws once all of them are taken.
        /// </summary>
        public const int MaxStreamCount = 999;
        /// <summary>
        /// Shared by every engine instance because it is static; LoadPlugins appends each extension
        /// reported by a loaded BASS plugin, keeping the leading dot and skipping ones already
        /// listed.
        /// </summary>
        public static List<string> SupportedAudioFormats = new List<string>
        {
            ".mp3",
            ".mp2",
            ".mp1",
            ".ogg",
            ".wav",
            ".aif"
        };

        #endregion
        //////////////////////////////////////////////

        #region Private Vars
        private static bool _enginePrepared = false;
        /// <summary>
        /// Guards AddStream so that picking the lowest free id and inserting the stream under it
        /// happen as one step.
        /// </summary>
        private readonly object _incrementLock = new object();
        /// <summary>
        /// Captured from the thread that constructs the engine; when it is null, BASS callbacks and
        /// events run on whatever thread raised them, otherwise they are posted to this context.
        /// </summary>
        private readonly SynchronizationContext? syncContext = SynchronizationContext.Current;
        #endregion

        #region Public Props

        /// <summary>
        /// Guarda informação estática sobre o mixer geral suportado pela engine.
        /// </summary>
        public MixerStream MixerStream { get; set; }

        /// <summary>
        /// Lista com todas as streams actualmente abertas.
        /// </summary>
        public ConcurrentDictionary<int, PlayableStream> SoundStreams { get; private set; }

        /// <summary>
        /// Coluna com o ultimo identificador de stream aberto.
        /// </summary>
        private int LastStreamId { get; set; }
        /// <summary>
        /// Número do dispositivo de playback de audio pré selecionado.
        /// </summary>
        public int DeviceNumber { get; set; }
        /// <summary>
        /// Informação do dispositivo de playback de audio selecionado.
        /// </summary>
        public SoundOutputDevice OutputDevice { get; private set; }

        /// <summary>
        /// Set to true only at the end of Initialize and back to false by Closing;
        /// CheckSilenceDetection and Closing do nothing while it is false.
        /// </summary>
        public bool IsInitialized { get; private set; }

        /// <summary>
        /// When false, Closing still frees the streams and the mixer but leaves the BASS device
        /// initialized.
        /// </summary>
        public bool FreeDeviceOnClose { get; set; }

        public float VolumeMin { get; set; } = 0.0f;
        public float VolumeMax { get; set; } = 1.0f;
        public float VolumeStep { get; set; } = 0.1f;
        public float VolumeLargeStep { get; set; } = 0.2f;
        public float VolumeSmallStep { get; set; } = 0.05f;
        /// <summary>
        /// Current Bass Mixing settings.
        /// </summary>
        public SoundMixingInfo SoundMixingInfo { get; set; }

        /// <summary>
        /// Ignore overlap on the next Track. This is usefull for handling if a Sound manually plays a video after a track. 
        /// IgnoreOverlap should be set to TRUE if between each playback occurs overlap.
        /// After playback event this will be set back to false.
        /// </summary>
        public bool IgnoreOverlap { get; set; }

        /// <summary>
        /// Setting the same value again does nothing; a real change clears any silence period being
        /// timed, so the count starts over.
        /// </summary>
        public bool EnableSilenceDetector
        {
            get => _enableSilenceDetector;
            set
            {
                if (value != _enableSilenceDetector)
                {
                    _enableSilenceDetector = value;
                    OnEnableSilenceDetectorChanged();
                }
            }
        }

        /// <summary>
        /// The threshold of dB to be verified between a track play to classify it as an silent track.
        /// Default: -70 dBs.
        /// </summary>
        public double SilenceDetectionThreshold { get; set; }
        /// <summary>
        /// The amount of time in seconds that the audio must be silenced for a silence detection to be triggered.
        /// Default 15 seconds.
        /// </summary>
        public double SilenceDetectionSeconds { get; set; }

        #endregion

        #region Events

        /// <summary>
        /// Raised at most once per stream, guarded by HasStopped, and it can fire before the audio
        /// actually ends when an overlap position is reached or a fade-out stop is scheduled.
        /// </summary>
        public event OnSoundStopped SoundStopped;

        /// <summary>
        /// Raised for per-stream errors, for timed actions that throw and for a mixer device
        /// failure; the device-failure case carries no StreamId.
        /// </summary>
        public event OnSoundError SoundError;

        /// <summary>
        /// Raised from UpdateTick once the mixer has stayed below the silence threshold for longer
        /// than SilenceDetectionSeconds.
        /// </summary>
        public event OnSoundSilenceDetected SoundSilenceDetected;
        public event EventHandler VolumeSlided;

        public event EventHandler<StreamSlidedEventArgs> StreamSlided;


        #endregion

        #region Constructors / Init - HIGH

        /// <summary>
        /// Only sets defaults; no BASS call happens here, so PrepareEngine and Initialize must run
        /// before any Play method is used.
        /// </summary>
        public SoundEngine()
        {
            DeviceNumber = 1;
            OutputDevice = null;
            IsInitialized = false;
            FreeDeviceOnClose = true;
            MixerStream = new MixerStream();
            SoundStreams = new ConcurrentDictionary<int, PlayableStream>();
            SoundMixingInfo = new();

            EnableSilenceDetector = false;
            SilenceDetectionThreshold = -70;
            SilenceDetectionSeconds = TimeSpan.FromSeconds(15).TotalSeconds;
        }

        /// <summary>
        /// Wraps a two-argument handler in a BASS SyncProcedure, passing the channel and the sync
        /// data along. Without a captured context the handler runs on the BASS thread that fired
        /// the sync. With one, the handler is posted, so the sync callback returns at once and the
        /// handler runs later on the context's thread.
        /// </summary>
        private SyncProcedure GetSyncProcedure(Action<int, int> Handler)
        {
            return new SyncProcedure((int SyncHandle, int Channel, int Data, IntPtr User) =>
            {
                if (Handler == null)
                    return;
                if (syncContext is null)
                {
                    Handler(Channel, Data);
                }
                else
                {
                    syncContext.Post(delegate (object state)
                    {
                        Handler(Channel, Data);
                    }, null);
                }
            });
        }

        #endregion

        #region Action Handling - HIGH

        /// <summary>
        /// Picks the lowest id in 1..MaxStreamCount that is not already a key of SoundStreams; with
        /// keys {1, 2, 4} it returns 3, so ids of freed streams are reused. Callers hold
        /// _incrementLock so the chosen id is still free when it is inserted.
        /// </summary>
        private int GetNextId()
        {
            var nextIdsPool = Enumerable.Range(1, MaxStreamCount).Except(SoundStreams.Keys);
            // Every id from 1 to 999 is in use.
            if (!nextIdsPool.Any())
            {
                // limite de streams atingido.
                throw new SoundEngineException("There was an error when picking an ID for the stream.");
            }

            return nextIdsPool.Min();
        }

        /// <summary>
        /// Linear search over the registered streams by BASS handle; returns null when no stream
        /// matches.
        /// </summary>
        private PlayableStream? GetStreamBySource(int source)
        {
            return SoundStreams.Values.Where(x => x.Source == source).FirstOrDefault();
        }

        #endregion

        #region Device / Engine - HIGH

        /// <summary>
        /// Walks BASS output device indexes from 0 until GetDeviceInfo fails, keeping only enabled
        /// devices with their BASS index as the id, so the ids in the result can have gaps.
        /// </summary>
        public static List<SoundOutputDevice> EnumerateOutputDevices()
        {
            var result = new List<SoundOutputDevice>();
            for (int i = 0; Bass.GetDeviceInfo(i, out var item); i++)
            {
                if (item.IsEnabled)
                {
                    result.Add(new SoundOutputDevice(i, item.Name, item.IsDefault));
                }
            }
            return result;
        }

        /// <summary>
        /// Same walk over BASS recording devices, whose indexes are what PlayLineInStream takes as
        /// its device argument.
        /// </summary>
        public static List<SoundInputDevice> EnumerateInputDevices()
        {
            var result = new List<SoundInputDevice>();
            for (int i = 0; Bass.RecordGetDeviceInfo(i, out var item); i++)
            {
                if (item.IsEnabled)
                {
                    result.Add(new SoundInputDevice(i, item.Name, item.IsDefault));
                }
            }
            return result;
        }

        /// <summary>
        /// Copies every DLL from Libraries/x64 or Libraries/x86, chosen by process bitness, into
        /// the application folder when the copy there is missing or has an older write time,
        /// overwriting the older file.
        /// </summary>
        private void PrepareLibraries()
        {
            var appCurrentDirectory = FileSystemUtils.GetApplicationCurrentDirectory();

            var libFolder = Environment.Is64BitProcess ? "x64" : "x86";
            var directoryFiles = Directory.GetFiles(Path.Combine(appCurrentDirectory, "Libraries", libFolder), "*.dll");

            foreach (var libraryPath in directoryFiles)
            {
                var destinationPath = Path.Combine(appCurrentDirectory, Path.GetFileName(libraryPath));

                var libInfo = new FileInfo(libraryPath);

                var destinationInfo = new FileInfo(destinationPath);

                if (!destinationInfo.Exists || destinationInfo.LastWriteTime < libInfo.LastWriteTime)
                {
                    libInfo.CopyTo(destinationInfo.FullName, true);
                }
            }
        }

        /// <summary>
        /// Global BASS settings that apply from here on: a 60 ms playback buffer refreshed every 20
        /// ms, playlist handling for URL streams, no pre-buffer wait and a 100 ms network buffer.
        /// IncludeDefaultDevice set to false keeps the system "Default" entry out of device
        /// enumeration.
        /// </summary>
        private void UpdateSettings()
        {
            Bass.Configure(Configuration.PlaybackBufferLength, 60);
            Bass.Configure(Configuration.UpdatePeriod, 20);
            Bass.Configure(Configuration.NetPlaylist, 1);
            Bass.Configure(Configuration.NetPreBuffer, 0);
            Bass.Configure(Configuration.NetBufferLength, 100);
            Bass.Configure(Configuration.NetVerificationBytes, 0);
            Bass.Configure(Configuration.IncludeDefaultDevice, false);
            Bass.Configure(Configuration.CDFreeOld, false);
        }

        /// <summary>
        /// Carrega os plugins da BASS presentes na pasta da aplicação.
        /// </summary>
        private void LoadPlugins()
        {
            // Scans the application folder for files named bass*.dll; each file BASS accepts as a
            // plugin adds its extensions, while files PluginLoad rejects (a return of 0) are
            // skipped.
            var files = Directory.EnumerateFiles(FileSystemUtils.GetApplicationCurrentDirectory(), "bass*.dll");

            foreach (var file in files)
            {
                var fileName = Path.GetFileNameWithoutExtension(file);
                var plugin = Bass.PluginLoad(file);
                if (plugin != 0)
                {
                    var pluginInfo = Bass.PluginGetInfo(plugin);
                    foreach (var format in pluginInfo.Formats)
                    {
                        // Extensions arrive as a semicolon-separated list such as "*.flac;*.fla";
                        // trimming the '*' leaves ".flac", matching the format of the built-in
                        // list.
                        var extensions = format.FileExtensions.Split(';');
                        foreach (var extension in extensions)
                        {
                            if (!SupportedAudioFormats.Contains(extension.TrimStart('*')))
                            {
                                SupportedAudioFormats.Add(extension.TrimStart('*'));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs LoadPlugins and UpdateSettings once per process, because the flag is static and a
        /// second engine instance skips them. Calling it before Initialize puts the plugins and
        /// buffer settings in place before the device and mixer are set up.
        /// </summary>
        public void PrepareEngine()
        {
            if (_enginePrepared)
                return;

            LoadPlugins();
            UpdateSettings();

            _enginePrepared = true;
        }

        /// <summary>
        /// Chooses the enumerated device whose id equals DeviceNumber and falls back to the system
        /// default when that index is missing or disabled. It then initializes the device and
        /// starts the mixer. If no device is found, InitializeDevice throws and IsInitialized stays
        /// false.
        /// </summary>
        public void Initialize()
        {
            OutputDevice = EnumerateOutputDevices().FirstOrDefault(x => x.Id == DeviceNumber);
            if (OutputDevice == null)
            {
                OutputDevice = EnumerateOutputDevices().FirstOrDefault(x => x.IsDefault);

            }
            InitializeDevice();

            InitializeMixer();
            var fxVersion = BassFx.Version;

            IsInitialized = true;
        }

        /// <summary>
        /// Returns early when BASS already has the device initialized, so repeated Initialize calls
        /// do not fail; otherwise it opens the device at 44100 Hz. A SoundDeviceException passes
        /// through unchanged, and any other exception is rethrown as a SoundDeviceException
        /// carrying only its message.
        /// </summary>
        private void InitializeDevice()
        {
            if (OutputDevice == null)
                throw new SoundDeviceException("There are currently no audio output devices available.");
            try
            {
                var deviceInfo = Bass.GetDeviceInfo(OutputDevice.Id);
                if (deviceInfo.IsInitialized)
                    return;

                if (!Bass.Init(OutputDevice.Id, 44100, DeviceInitFlags.Default, IntPtr.Zero, IntPtr.Zero))
                {
                    throw new SoundDeviceException($"Device {OutputDevice.Name} initialization error: {Bass.LastError}");
                }
            }
            catch (SoundDeviceException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new SoundDeviceException(ex.Message);
            }
        }

        /// <summary>
        /// Opens the mixer channel and binds it to the output device; Errors.Already means the
        /// mixer is already there and is accepted. It then attaches a device-failure sync that
        /// tears the engine down through MixerErrorHandler, and starts the mixer playing so
        /// channels added later are heard.
        /// </summary>
        private void InitializeMixer()
        {
            if (OutputDevice == null)
                throw new SoundDeviceException("There are currently no audio output devices available.");

            MixerStream.OpenStream();

            if (!Bass.ChannelSetDevice(MixerStream.Source, OutputDevice.Id) && Bass.LastError != Errors.Already)
            {
                throw new SoundDeviceException($"Error when setting mixer stream device: {Bass.LastError}");
            }

            Bass.ChannelSetSync(
                MixerStream.Source,
                SyncFlags.DeviceFail,
                0,
                GetSyncProcedure(MixerErrorHandler),
                IntPtr.Zero
                );

            Bass.ChannelPlay(MixerStream.Source, false);
        }

        #endregion

        #region Playback - HIGH

        /// <summary>
        /// The lock covers picking the id and inserting it together, so two threads cannot claim
        /// the same free id. Other readers of SoundStreams, and the end syncs that remove streams on
        /// BASS threads, do not take this lock; the dictionary itself is safe across threads.
        /// </summary>
        private int AddStream(PlayableStream stream)
        {
            lock (_incrementLock)
            {
                var nextId = GetNextId();
                stream.Id = nextId;
                SoundStreams.TryAdd(nextId, stream);
                return nextId;
            }
        }

        /// <summary>
        /// Throws unless the engine's device is still initialized in BASS and the name at its index
        /// still matches, which catches an index that now points at a different device.
        /// </summary>
        private void PreparePlayStream(SoundOutputDevice outputDevice)
        {
            var device = Bass.GetDeviceInfo(outputDevice.Id);
            if (!device.IsInitialized || device.Name != outputDevice.Name)
            {
                throw new SoundDeviceException("Audio device not initialized.");
            }
        }

        /// <summary>
        /// Retorna o id da Sound Stream.
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="volume"></param>
        /// <param name="fileMixingInfo"></param>
        /// <param name="applyOverlapSettings"></param>
        /// <param name="startImediatelly"></param>
        /// <returns></returns>

        public int PlayAudioFile(string filename, double volume = 1, FileMixingInfo? fileMixingInfo = null, bool applyOverlapSettings = true, bool startImediatelly = true)
        {
            // The order of steps matters. The channel is created at volume 0 and added to the
            // mixer paused (MixerChanPause). Then the end, device-failure and overlap syncs are
            // attached. Only after that is it registered and, if startImediatelly is set, unpaused
            // and faded up by StartStreamPlayback. With startImediatelly false the caller gets the
            // id of a paused stream and must call StartStreamPlayback itself.
            if (OutputDevice == null) throw new SoundDeviceException("Output device not present in AudioEngine.");

            PreparePlayStream(OutputDevice);

            if (string.IsNullOrWhiteSpace(filename) || !File.Exists(filename))
                throw new SoundStreamException("File not found.");

            // A per-file FileMixingInfo overrides the engine-wide SoundMixingInfo, and the stream
            // keeps whichever object it is given.
            BaseMixingInfo mixingInfo = fileMixingInfo != null ? fileMixingInfo : SoundMixingInfo;

            var stream = new FileSoundStream(filename, mixingInfo);
            stream.ApplyOverlapSettings = applyOverlapSettings;
            stream.Volume = volume;
            stream.OpenStream();

            // Starting at zero lets StartStreamPlayback slide the volume up to stream.Volume,
            // which is what produces the fade-in.
            Bass.ChannelSetAttribute(stream.Source, ChannelAttribute.Volume, 0);

            // assign device to the mixer stream.
            Bass.ChannelSetDevice(stream.Source, OutputDevice.Id);
            // AutoFree lets BASS free the source when it ends, which is why FreeStream checks the
            // handle with ChannelGetInfo before touching it.
            var mixerResult = BassMix.MixerAddChannel(MixerStream.Source, stream.Source, BassFlags.MixerChanDownMix | BassFlags.AutoFree | BassFlags.MixerChanPause);
            if (!mixerResult)
            {
                // LastError is read before CloseStream, which could replace it.
                var error = Bass.LastError;
                stream.CloseStream();
                throw new SoundStreamException($"Unable to add stream to the mixer: {error}");
            }

            // The end sync frees the stream and raises SoundStopped. Each failure path here closes
            // the stream before it was ever added to SoundStreams, so nothing stays registered.
            if (BassMix.ChannelSetSync(stream.Source, SyncFlags.End, 0, GetSyncProcedure((channel, data) => { SoundEndedHandler(stream); }), IntPtr.Zero) == 0)
            {
                var error = Bass.LastError;
                stream.CloseStream();
                throw new SoundStreamException($"Unable to set EndHandler on track: {error}");
            }

            if (BassMix.ChannelSetSync(stream.Source, SyncFlags.DeviceFail, 0, GetSyncProcedure((channel, data) => { StreamErrorHandler(stream); }), IntPtr.Zero) == 0)
            {
                var error = Bass.LastError;
                stream.CloseStream();
                throw new SoundStreamException($"Unable to set ErrorHandler on track: {error}");
            }

            // Streams opened with applyOverlapSettings false get no overlap or fade-out syncs, and
            // Stop frees them at once without a fade.
            if (stream.ApplyOverlapSettings)
                SetupFadeOverlapSyncs(stream);

            // Registration comes after every sync is set, so a failed setup never takes an id.
            AddStream(stream);

            if (startImediatelly)
                StartStreamPlayback(stream);

            return stream.Id;
        }

        /// <summary>
        /// Registers a WebSoundStream and returns its id at once, before any audio is mixed; mixer
        /// setup happens later in Stream_ReadyToPlayback, and failure handling in
        /// Stream_StreamCreationError. Only a blank address is rejected, since it is not checked as
        /// a local file.
        /// </summary>
        public int PlayWebStream(string filename, double seconds, double volume = 1, FileMixingInfo fileMixingInfo = null, bool applyOverlapSettings = true)
        {
            if (OutputDevice == null) throw new SoundDeviceException("Output device not present in AudioEngine.");

            if (string.IsNullOrWhiteSpace(filename))
                throw new SoundStreamException("File not found.");

            PreparePlayStream(OutputDevice);

            BaseMixingInfo mixingInfo = fileMixingInfo != null ? fileMixingInfo : SoundMixingInfo;

            var stream = new WebSoundStream(filename, seconds, mixingInfo);
            // Both handlers are detached again in ReleaseWebStream, so a closed stream no longer
            // calls back into the engine.
            stream.ReadyToPlayback += Stream_ReadyToPlayback;
            stream.StreamCreationError += Stream_StreamCreationError;
            stream.ApplyOverlapSettings = applyOverlapSettings;
            stream.Volume = volume;
            stream.OpenStream();
            AddStream(stream);
            return stream.Id;
        }


        #region WebSoundStream Events
        /// <summary>
        /// Runs each time the web stream reports it is ready. It mixes the handle at volume 0
        /// without the pause flag and fades it in through StartStreamPlayback.
        /// </summary>
        private void Stream_ReadyToPlayback(object? sender, EventArgs e)
        {
            var stream = sender as WebSoundStream;
            if (stream == null)
                throw new NotImplementedException("ReadyToPlayback event invoked by a object that is not of type WebSoundStream.");

            // Stop can be requested while the connection is still being made. In that case the
            // ready or failed callback only detaches the handlers and closes the stream, and it is
            // never added to the mixer. The ready callback does the same for a stream that Closing
            // freed (Ended) meanwhile, as the engine has no output device any more.
            if (stream.HasStopped || stream.StreamState == SoundStreamState.Ended)
            {
                // O utilizador deu stop it.
                ReleaseWebStream(stream);
                return;
            }
            Bass.ChannelSetAttribute(stream.Source, ChannelAttribute.Volume, 0);
            // assign device to the mixer stream.
            Bass.ChannelSetDevice(stream.Source, OutputDevice.Id);
            BassMix.MixerAddChannel(MixerStream.Source, stream.Source, BassFlags.MixerChanDownMix | BassFlags.AutoFree);

            // For a timed stream the channel ending means the scheduled stop; for an untimed one
            // an end means the connection dropped, so SoundLostHandler reopens it instead of
            // freeing it.
            if (stream.StopType == Models.Enums.SoundStreamStopType.StopOnTime)
            {
                BassMix.ChannelSetSync(stream.Source, SyncFlags.End, 0, GetSyncProcedure((channel, data) => { SoundEndedHandler(stream); }), IntPtr.Zero);
            }
            else
            {
                BassMix.ChannelSetSync(stream.Source, SyncFlags.End, 0, GetSyncProcedure((channel, data) => { SoundLostHandler(stream); }), IntPtr.Zero);
            }

            // Only the first ready call records StartTime and queues the timed actions; on later
            // calls HasStarted is already true, so the end and overlap actions keep their original
            // schedule.
            SetupActionableStreamStarted(stream);

            // Playing is the state that the timed overlap, fade and stop logic checks before
            // acting on a web stream.
            stream.StreamState = Models.Enums.SoundStreamState.Playing;

            StartStreamPlayback(stream);
        }

        /// <summary>
        /// Marks the stream as started only once. For StopOnTime streams it queues an action at
        /// EndTime that frees the stream and, when overlap settings apply, the overlap and fade-out
        /// actions measured from StartTime. These actions only run when UpdateTick drains the
        /// ActionsContainer.
        /// </summary>
        private void SetupActionableStreamStarted(ActionableStream stream)
        {
            if (stream.HasStarted)
                return;

            stream.StartTime = DateTime.Now;
            stream.HasStarted = true;

            if (stream.StopType == Models.Enums.SoundStreamStopType.StopOnTime)
            {
                stream.ActionsContainer.AddTimeAction(stream.EndTime, () => { SoundEndedHandler(stream); });
                if (stream.ApplyOverlapSettings)
                    SetupActionableFadeOverlapSyncs(stream);
            }
        }

        /// <summary>
        /// Handles a failed connection. A timed stream that had already started is marked
        /// Disconnected, its handle is closed, and a reopen is queued 10 seconds later unless it
        /// has been stopped by then. Any other failure, including a timed stream that never
        /// started, frees the stream and reports SoundError with its id.
        /// </summary>
        private void Stream_StreamCreationError(object? sender, StreamErrorEventArgs e)
        {
            var stream = sender as WebSoundStream;
            if (stream == null)
                throw new NotImplementedException("ReadyToPlayback event invoked by a object that is not of type WebSoundStream.");

            if (stream.HasStopped)
            {
                // O utilizador deu stop it.
                ReleaseWebStream(stream);
                return;
            }

            if (stream.StopType == Models.Enums.SoundStreamStopType.StopOnTime && stream.HasStarted)
            {
                // TIMED
                stream.StreamState = Models.Enums.SoundStreamState.Disconnected;
                // Source is 0 when the failure happened before any handle was created.
                if (stream.Source != 0)
                    stream.CloseStream();
                stream.ActionsContainer.AddTimeAction(DateTime.Now.AddSeconds(10), () =>
                {
                    if (!stream.HasStopped)
                        stream.OpenStream();
                });
            }
            else
            {
                // UNTIMED
                var ex = new SoundStreamException($"There was a problem opening a web stream: {e.Message}.");
                FreeStream(stream);

                InvokeSoundError(stream, ex);
            }
        }

        #endregion

        /// <summary>
        /// Unpauses the channel in the mixer and slides its volume from its current level (0 when
        /// set by the Play methods) to stream.Volume. The fade only runs when fade-in is enabled
        /// with a positive length that is shorter than the track. For example, a 3 s fade on a 2 s
        /// clip is skipped and the volume jumps at once. Web streams skip the length test.
        /// </summary>
        public void StartStreamPlayback(PlayableStream stream)
        {

            var fileMixingInfo = stream.FileMixingInfo;
            var fadeInSecs = fileMixingInfo.FadeInSeconds;

            bool startFade = false;
            if (fileMixingInfo.EnableFadeIn && fadeInSecs > 0)
            {
                if (stream is WebSoundStream || fadeInSecs < stream.Length)
                {
                    startFade = true;
                }
            }

            BassMix.ChannelRemoveFlag(stream.Source, BassFlags.MixerChanPause);

            if (startFade)
            {
                stream.SlideVolume(stream.Volume, fadeInSecs);
            }
            else
            {
                stream.SlideVolume(stream.Volume, 0);
            }
        }

        /// <summary>
        /// Opens the recording device with index device as a timed stream and plays it at once. It
        /// is mixed unpaused, its timed actions are queued and its fade-in is started before
        /// AddStream assigns the id that is returned.
        /// </summary>
        public int PlayLineInStream(int device, double seconds, double volume = 1.0, FileMixingInfo fileMixingInfo = null, bool applyOverlapSettings = true)
        {
            if (OutputDevice == null) throw new SoundDeviceException("Output device not present in AudioEngine.");

            PreparePlayStream(OutputDevice);

            BaseMixingInfo mixingInfo = fileMixingInfo != null ? fileMixingInfo : SoundMixingInfo;

            var stream = new LineInStream(device, seconds, mixingInfo);
            stream.ApplyOverlapSettings = applyOverlapSettings;
            stream.Volume = volume;
            stream.OpenStream();

            Bass.ChannelSetAttribute(stream.Source, ChannelAttribute.Volume, 0);

            // assign device to the mixer stream.
            Bass.ChannelSetDevice(stream.Source, OutputDevice.Id);
            var mixerResult = BassMix.MixerAddChannel(MixerStream.Source, stream.Source, BassFlags.MixerChanDownMix | BassFlags.AutoFree);
            if (!mixerResult)
            {
                var error = Bass.LastError;
                stream.CloseStream();
                throw new SoundStreamException($"Unable to add stream to the mixer: {error}");
            }

            BassMix.ChannelSetSync(stream.Source, SyncFlags.End, 0, GetSyncProcedure((channel, data) => { SoundEndedHandler(stream); }), IntPtr.Zero);

            SetupActionableStreamStarted(stream);

            StartStreamPlayback(stream);
            AddStream(stream);

            return stream.Id;
        }

        /// <summary>
        /// Runs action, through the sync context when there is one, when playback of a registered
        /// non-web stream reaches pos seconds, converted to a byte position on the channel. Returns
        /// false when BASS refuses the sync, and throws for an unknown id or a web stream.
        /// </summary>
        public bool SetupStreamPosSync(int streamIdx, double pos, Action action)
        {
            if (!SoundStreams.ContainsKey(streamIdx))
                throw new SoundStreamException($"Stream not found at index {streamIdx}");

            var stream = SoundStreams[streamIdx];
            if (stream is WebSoundStream)
                throw new SoundStreamException($"StreamPosSync not available for WebSoundStreams");

            if (BassMix.ChannelSetSync(stream.Source, SyncFlags.Position, Bass.ChannelSeconds2Bytes(stream.Source, pos), GetSyncProcedure((channel, data) => action()), IntPtr.Zero) == 0)
            {
                return false;
            }
            return true;
        }

        #endregion

        #region Stop Handling - MED

        #region Overlap Handling

        /// <summary>
        /// Places mixer syncs at byte positions computed from the track length. For example, a 180
        /// s track with a 5 s overlap gets an overlap sync at 175 s. With an 8 s fade-out it fades
        /// from 172 s over 8 s. With FadeOutOnOverlap the fade instead starts at 175 s and is
        /// clamped to 5 s, so it ends with the track.
        /// </summary>
        private void SetupFadeOverlapSyncs(FileSoundStream stream)
        {
            var mixingInfo = stream.FileMixingInfo;
            var streamLength = stream.Length;
            var seconds = mixingInfo.OverlapSeconds;
            var streamFadeOutSeconds = mixingInfo.FadeOutSeconds;

            if (mixingInfo.EnableOverlap && seconds > 0)
            {
                var overlapPos = streamLength - seconds;

                // A track no longer than the overlap gets no overlap sync; a 4 s track with a 5 s
                // overlap gives -1.
                if (overlapPos > 0)
                {
                    BassMix.ChannelSetSync(stream.Source, SyncFlags.Position, Bass.ChannelSeconds2Bytes(stream.Source, overlapPos), GetSyncProcedure((channel, data) => SoundEndedOverlapHandler(stream)), IntPtr.Zero);
                }
            }

            if (mixingInfo.EnableFadeOut && streamFadeOutSeconds > 0)
            {
                var posFadeOut = streamLength - streamFadeOutSeconds;
                if (mixingInfo.EnableOverlap && mixingInfo.FadeOutOnOverlap)
                {
                    posFadeOut = streamLength - seconds;
                    streamFadeOutSeconds = Math.Clamp(streamFadeOutSeconds, 0, seconds);
                }

                if (posFadeOut > 0)
                {
                    BassMix.ChannelSetSync(stream.Source, SyncFlags.Position, Bass.ChannelSeconds2Bytes(stream.Source, posFadeOut), GetSyncProcedure((channel, data) => SoundFadeHandler(stream, streamFadeOutSeconds)), IntPtr.Zero);
                }
            }
        }

        /// <summary>
        /// Uses the same arithmetic as SetupFadeOverlapSyncs, but turns each point into a
        /// clock-time action at StartTime plus the offset, run from UpdateTick. A stream with
        /// Length 3600 and a 5 s overlap gets its overlap action 3595 s after StartTime.
        /// </summary>
        private void SetupActionableFadeOverlapSyncs(ActionableStream stream)
        {
            var mixingInfo = stream.FileMixingInfo;
            var streamLength = stream.Length;
            var seconds = mixingInfo.OverlapSeconds;
            var streamFadeOutSeconds = mixingInfo.FadeOutSeconds;

            if (mixingInfo.EnableOverlap && seconds > 0)
            {
                var overlapPos = streamLength - seconds;

                if (overlapPos > 0)
                {
                    stream.ActionsContainer.AddTimeAction(stream.StartTime.AddSeconds(overlapPos), () => {
                        if (stream is WebSoundStream webStream)
                        {
                            // Se já está a tentar reconectar evitar mais operações. 
                            if(webStream.StreamState != SoundStreamState.Playing)
                            {
                                return;
                            }
                        }
                        SoundEndedOverlapHandler(stream);
                    });
                }
            }

            if (mixingInfo.EnableFadeOut && streamFadeOutSeconds > 0)
            {
                var posFadeOut = streamLength - streamFadeOutSeconds;
                if (mixingInfo.EnableOverlap && mixingInfo.FadeOutOnOverlap)
                {
                    posFadeOut = streamLength - seconds;
                    streamFadeOutSeconds = Math.Clamp(streamFadeOutSeconds, 0, seconds);
                }

                if (posFadeOut > 0)
                {
                    stream.ActionsContainer.AddTimeAction(stream.StartTime.AddSeconds(posFadeOut), () => {
                        if (stream is WebSoundStream webStream)
                        {
                            // Se já está a tentar reconectar evitar mais operações. Pois pode colidir com o fade out.
                            if (webStream.StreamState != SoundStreamState.Playing)
                            {
                                return;
                            }
                        }
                        SoundFadeHandler(stream, streamFadeOutSeconds);
                    });
                }
            }
        }

        /// <summary>
        /// Schedules a fade-out stop customTime seconds after the current position: the volume
        /// slides to 0 over that time, and a position sync frees the stream when that point is
        /// reached. At 100 s with customTime 3 the sync sits at 103 s. At 178 s of a 180 s track
        /// the target lies past the end, so it returns false and the caller frees the stream at
        /// once.
        /// </summary>
        private bool SetupStopSyncs(PlayableStream stream, double customTime = 0)
        {
            if (stream is ActionableStream actStream)
                return SetupActionableStopSyncs(actStream, customTime);

            var streamPosition = stream.Position;
            var newPos = streamPosition + customTime;
            if (customTime <= 0 || newPos > stream.Length)
            {
                return false;
            }

            if (BassMix.ChannelSetSync(stream.Source, SyncFlags.Position, Bass.ChannelSeconds2Bytes(stream.Source, newPos), GetSyncProcedure((channel, data) => { SoundEndedHandler(stream); }), IntPtr.Zero) == 0)
            {
                return false;
            }

            // set fade
            Bass.ChannelSlideAttribute(stream.Source, ChannelAttribute.Volume, 0, (int)(customTime * 1000.0), false);
            return true;
        }

        /// <summary>
        /// Timed version of the stop: an action due customTime seconds from now frees the stream
        /// while the volume slides to 0. It returns false for a web stream that is not Playing, for
        /// a non-positive time, and when the target time is at or past a StopOnTime stream's
        /// EndTime; in each of these cases Stop frees the stream immediately.
        /// </summary>
        private bool SetupActionableStopSyncs(ActionableStream stream, double customTime = 0)
        {

            if (stream is WebSoundStream webStream && webStream.StreamState != SoundStreamState.Playing)
            {
                return false;
            }

            var newPos = customTime;


            if (newPos <= 0)
            {
                return false;
            }

            var now = DateTime.Now;
            var targetDateTime = now.AddSeconds(newPos);

            if (stream.StopType == SoundStreamStopType.StopOnTime && targetDateTime >= stream.EndTime)
            {
                // Ignore the method as the end time will be reached before the target date.
                return false;
            }

            // add action and setup fade on next itteraction
            stream.ActionsContainer.AddTimeAction(targetDateTime, () => {
                SoundEndedHandler(stream);
            });
            stream.SlideVolume(0, customTime);
            return true;
        }

        #endregion

        /// <summary>
        /// Runs at the fade position. It rechecks EnableFadeOut because RefreshMixingSettings may
        /// have replaced the stream's settings since the sync was placed, and it skips streams
        /// whose Source is already 0.
        /// </summary>
        private void SoundFadeHandler(PlayableStream stream, double seconds)
        {
            bool needsFade = stream.FileMixingInfo.EnableFadeOut;
            if (needsFade && stream.Source != 0)
            {
                Bass.ChannelSlideAttribute(stream.Source, ChannelAttribute.Volume, 0, (int)(seconds * 1000.0), false);
            }
        }

        /// <summary>
        /// Reports the stream as stopped while it still plays its tail, so a listener can start the
        /// next track on top of it. IgnoreOverlap suppresses this until the next SoundStopped
        /// resets it. The later real end calls InvokeSoundStopped again, and HasStopped keeps that
        /// from raising a second event.
        /// </summary>
        private void SoundEndedOverlapHandler(PlayableStream stream)
        {
            if (IgnoreOverlap) return;

            var needsOverlap = stream.FileMixingInfo.EnableOverlap;
            if (!needsOverlap)
            {
                return;
            }
            InvokeSoundStopped(stream);
        }


        /// <summary>
        /// Reached from end syncs, position-based stop syncs and timed end actions alike.
        /// </summary>
        private void SoundEndedHandler(PlayableStream stream)
        {
            FreeAndStopStream(stream);
        }

        /// <summary>
        /// An untimed web stream that ends while still Playing and not stopped is treated as a
        /// dropped connection: it is marked Disconnected and reopened. A stream that was stopped is
        /// left to its stop handling.
        /// </summary>
        private void SoundLostHandler(WebSoundStream stream)
        {
            if (!stream.HasStopped && stream.StreamState == SoundStreamState.Playing)
            {
                // maybe connection was lost. Reconnect
                stream.StreamState = Models.Enums.SoundStreamState.Disconnected;
                stream.OpenStream();
            }
        }

        /// <summary>
        /// Frees the stream and raises SoundError directly. When reached through a sync built by
        /// GetSyncProcedure, it is already on the context thread. The event args carry no StreamId.
        /// </summary>
        private void StreamErrorHandler(PlayableStream stream)
        {
            FreeStream(stream);
            SoundError?.Invoke(this, new SoundErrorEventArgs()
            {
                SoundErrorException = new SoundStreamException($"There was a problem while playing the current stream.")
            });
        }

        /// <summary>
        /// OutputDevice is read first because Closing sets it to null. Closing frees every stream,
        /// the mixer and, if allowed, the device, so Initialize must run again before anything can
        /// play.
        /// </summary>
        private void MixerErrorHandler(int channel, int data)
        {
            var outputDevice = OutputDevice;
            Closing();
            SoundError?.Invoke(this, new SoundErrorEventArgs()
            {
                SoundErrorException = new SoundDeviceException($"Device {outputDevice} stopped working.")
            });
        }

        /// <summary>
        /// Stops a registered stream; unknown ids are ignored. Streams that skip overlap settings
        /// are freed at once. Otherwise the FadeOnNext settings apply when another track is about
        /// to start, and the FadeOnStop settings apply for a plain stop. When fading is off or
        /// cannot be scheduled, the stream is freed immediately. Every path past the id check
        /// raises SoundStopped, even while a fade is still running.
        /// </summary>
        public void Stop(int streamId, bool prepareForNextTrack = true)
        {
            if (!SoundStreams.ContainsKey(streamId))
                return;

            var stream = SoundStreams[streamId];
            // Set before any freeing, so the SoundStopped args report StoppedByRequest.
            stream.PlaybackStopType = PlaybackStopType.StoppedByRequest;

            if (!stream.ApplyOverlapSettings)
            {
                FreeAndStopStream(stream);
                return;
            }
            // Handle the next track
            if (prepareForNextTrack)
            {

                if (SoundMixingInfo.EnableFadeOnNext)
                {
                    if (!SetupStopSyncs(stream, SoundMixingInfo.FadeOnNextSeconds))
                    {
                        FreeStream(stream);
                    }
                }
                else
                {
                    FreeStream(stream);
                }
            }
            else
            {
                if (SoundMixingInfo.EnableFadeOnStop)
                {
                    if (!SetupStopSyncs(stream, SoundMixingInfo.FadeOnStopSeconds))
                    {
                        FreeStream(stream);
                    }
                }
                else
                {
                    FreeStream(stream);
                }
            }

            InvokeSoundStopped(stream);
        }


        #endregion

        #region Free Stream Handling - MED

        /// <summary>
        /// Detaches the engine's handlers before closing, so a late ready or error event from this
        /// stream no longer reaches the engine.
        /// </summary>
        private void ReleaseWebStream(WebSoundStream stream)
        {
            stream.ReadyToPlayback -= Stream_ReadyToPlayback;
            stream.StreamCreationError -= Stream_StreamCreationError;
            stream.CloseStream();
        }

        /// <summary>
        /// Removes the channel from the mixer and closes it only if BASS still knows the handle; an
        /// AutoFree channel that already ended fails ChannelGetInfo and is skipped. Either way the
        /// stream is dropped from SoundStreams, freeing its id for reuse. A web stream is also
        /// marked Ended, so a ready callback that arrives later releases it instead of mixing it.
        /// </summary>
        private void FreeStream(PlayableStream stream)
        {
            if (stream.Source != 0 && Bass.ChannelGetInfo(stream.Source, out var info))
            {
                BassMix.MixerRemoveChannel(stream.Source);
                stream.CloseStream();
            }

            // Set state to ended;
            if (stream is WebSoundStream webSoundStream)
            {
                webSoundStream.StreamState = SoundStreamState.Ended;
            }

            SoundStreams.TryRemove(stream.Id, out _);
        }

        /// <summary>
        /// Raises SoundStopped once per stream: HasStopped is set before raising, so the overlap,
        /// stop and end paths can all call this without producing duplicate events. It also resets
        /// IgnoreOverlap, so that flag covers only one transition.
        /// </summary>
        private void InvokeSoundStopped(PlayableStream stream)
        {
            if (stream.HasStopped)
                return;
            stream.HasStopped = true;
            if (syncContext is null)
                SoundStopped?.Invoke(this, new SoundStoppedEventArgs() { StreamId = stream.Id, PlaybackStopType = stream.PlaybackStopType });
            else
            {
                // The posted delegate reads Id and PlaybackStopType when it runs, not when it is
                // posted.
                syncContext?.Post(delegate (object state)
                {
                    SoundStopped?.Invoke(this, new SoundStoppedEventArgs() { StreamId = stream.Id, PlaybackStopType = stream.PlaybackStopType });
                }, null);
            }
            IgnoreOverlap = false;
        }

        /// <summary>
        /// Uses the same marshalling as InvokeSoundStopped but has no once-only guard, so each call
        /// raises an event.
        /// </summary>
        private void InvokeSoundError(PlayableStream stream, Exception exception)
        {
            if (syncContext is null)
                SoundError?.Invoke(this, new SoundErrorEventArgs() { StreamId = stream.Id, SoundErrorException = exception });
            else
            {
                syncContext?.Post(delegate (object state)
                {
                    SoundError?.Invoke(this, new SoundErrorEventArgs() { StreamId = stream.Id, SoundErrorException = exception });
                }, null);
            }
        }

        /// <summary>
        /// Freeing comes first, so listeners of SoundStopped already find the stream gone from
        /// SoundStreams.
        /// </summary>
        private void FreeAndStopStream(PlayableStream stream)
        {
            FreeStream(stream);
            InvokeSoundStopped(stream);
        }

        #endregion

        #region Timed Handling - LOW

        /// <summary>
        /// Must be called periodically by the host. Timed stops, overlaps, reconnects and silence
        /// detection only advance on these calls and run on the calling thread. With a 1 s tick, a
        /// timed stop can run up to about 1 s late.
        /// </summary>
        public void UpdateTick()
        {
            CheckActionableStreams();
            CheckSilenceDetection();
        }

        /// <summary>
        /// Runs every due action of each registered stream that has pending actions, using a single
        /// "now" for the whole pass. An action that throws is reported as SoundError for its
        /// stream, and the remaining actions still run. Streams already removed from SoundStreams
        /// no longer have their actions run.
        /// </summary>
        private void CheckActionableStreams()
        {
            // Evaluated lazily over the concurrent dictionary, so actions that free streams during
            // the loop do not break the enumeration.
            var actionableStreams = SoundStreams.Values.OfType<IActionable>().Where(x => x.ActionsContainer.HasActions);
            var now = DateTime.Now;
            foreach (var stream in actionableStreams)
            {
                var actions = stream.ActionsContainer.GetActionsToRun(now);
                foreach (var action in actions)
                {
                    try
                    {
                        action();
                    }
                    catch (Exception ex)
                    {
                        InvokeSoundError(stream as PlayableStream, ex);
                    }
                }
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Stores a deep copy of the new engine-wide settings and gives each stream that still uses
        /// unchanged SoundMixingInfo settings its own fresh copy. Streams with other settings
        /// types, or with HasChanged set, keep theirs. Syncs and actions already placed keep the
        /// positions computed from the old values.
        /// </summary>
        public void RefreshMixingSettings(SoundMixingInfo soundMixingInfo)
        {
            SoundMixingInfo = soundMixingInfo.DeepCopy();

            var streams = SoundStreams.Values.Where(x => x.FileMixingInfo is SoundMixingInfo && !x.FileMixingInfo.HasChanged);
            foreach (var item in streams)
            {
                item.FileMixingInfo = SoundMixingInfo.DeepCopy();
            }
        }

        /// <summary>
        /// Compares the peak of both mixer channels each tick against the threshold, converted from
        /// dB to the 16-bit level scale. The first quiet reading starts the timer, and a reading
        /// above the threshold clears it. Once the quiet has lasted longer than
        /// SilenceDetectionSeconds the event fires and the timer clears, so another full period is
        /// needed before the next event.
        /// </summary>
        private void CheckSilenceDetection()
        {

            if (!EnableSilenceDetector || !IsInitialized)
                return;

            double base16Bit = 32768;
            // With -70 dB, 10^(-3.5) ≈ 0.000316, and times 32768 that gives about 10.4, so peaks
            // of 10 or less count as silent.
            double linearRatio = Math.Pow(10.0, SilenceDetectionThreshold / 20);
            double triggerLevel = base16Bit * linearRatio;

            int leftLevel = Bass.ChannelGetLevelLeft(MixerStream.Source);
            int rightLevel = Bass.ChannelGetLevelRight(MixerStream.Source);

            // The louder side decides, so sound on only one side does not count as silence.
            var currentLevel = Math.Max(leftLevel, rightLevel);

            // A level exactly equal to triggerLevel neither starts nor clears the timer.
            if (!_startedSilenceDateTime.HasValue && currentLevel < triggerLevel)
            {
                _startedSilenceDateTime = DateTime.Now;
                return;
            }
            else if (currentLevel > triggerLevel && _startedSilenceDateTime.HasValue)
            {
                _startedSilenceDateTime = null;
                return;
            }

            if (_startedSilenceDateTime.HasValue)
            {
                var elapsedSeconds = DateTime.Now.Subtract(_startedSilenceDateTime.Value).TotalSeconds;
                if (elapsedSeconds > this.SilenceDetectionSeconds)
                {
                    // TRIGGER NOW!
                    var silencedStreams = SoundStreams.Values.OfType<WebSoundStream>().Where(x => !x.HasStarted || x.Position < 10).Select(x => x.Id);
                    // Only web streams are reported: those that have not started, or that are less
                    // than 10 seconds into playback.
                    InvokeSilenceDetected(silencedStreams.ToArray());

                    _startedSilenceDateTime = null;
                }
            }
        }

        /// <summary>
        /// Start of the current quiet period; null while the mixer is above the threshold or right
        /// after detection was toggled.
        /// </summary>
        private DateTime? _startedSilenceDateTime;
        private bool _enableSilenceDetector;

        private void OnEnableSilenceDetectorChanged()
        {
            _startedSilenceDateTime = null;
        }

        /// <summary>
        /// Invokes at once when there is no context or when the call is already on the context's
        /// thread, and posts otherwise. The handler list is copied first, so an unsubscribe after
        /// this point does not affect this raise.
        /// </summary>
        private void InvokeSilenceDetected(int[] connectingStreams)
        {
            var silenceDetected = SoundSilenceDetected;
            var eventArgs = new SoundSilenceDetectedEventArgs(connectingStreams);
            if (silenceDetected != null)
            {
                if (syncContext is null || syncContext == SynchronizationContext.Current)
                    silenceDetected?.Invoke(this, eventArgs);
                else
                {
                    syncContext?.Post(delegate (object state)
                    {
                        silenceDetected?.Invoke(this, eventArgs);
                    }, null);
                }
            }
        }

        #endregion

        #region Closing / Cleaning - MED
        /// <summary>
        /// Tears down in reverse of Initialize: frees the streams, stops and closes the mixer,
        /// releases the device if allowed, then clears IsInitialized and OutputDevice so Initialize
        /// can run again. It does nothing when the engine is not initialized, so a repeated call
        /// has no effect.
        /// </summary>
        public void Closing()
        {
            if (!IsInitialized || OutputDevice == null)
                return;

            // Close streams and mixer
            for (int i = SoundStreams.Count - 1; i >= 0; i--)
            {
                // Counting down keeps each index within range while FreeStream removes entries
                // from the dictionary.
                FreeStream(SoundStreams.Values.ElementAt(i));
            }
            Bass.ChannelStop(MixerStream.Source);
            MixerStream.CloseStream();

            ClosingDevice();

            IsInitialized = false;
            OutputDevice = null;
        }

        /// <summary>
        /// Frees BASS only when FreeDeviceOnClose is set and the device still reports initialized;
        /// a BassException from the lookup counts as not connected.
        /// </summary>
        private void ClosingDevice()
        {
            if (OutputDevice == null || !FreeDeviceOnClose)
                return;

            bool connectedDevice = true;

            try
            {
                connectedDevice = Bass.GetDeviceInfo(OutputDevice.Id).IsInitialized;
            }
            catch (BassException)
            {
                connectedDevice = false;
            }

            if (connectedDevice)
            {
                // Bass.Free releases the current thread's device, so the engine's device is
                // selected first.
                Bass.CurrentDevice = OutputDevice.Id;
                Bass.Free();
            }
        }

        #endregion

        #region Mixer Control - MED

        /// <summary>
        /// Slides the master volume to the new volume in the specified amount of seconds.
        /// Values should be between 0.0f and 1.0f.
        /// </summary>
        /// <param name="target"></param>
        /// <param name="seconds"></param>
        public void SlideMixerVolumeModifier(double target, double seconds)
        {
            // Zero or negative durations are rejected rather than applied as an instant volume
            // change.
            if (seconds <= 0)
            {
                throw new InvalidOperationException("Seconds must be higher than zero.");
            }
            // A one-time Slided sync raises VolumeSlided when the slide finishes; data names the
            // attribute that slid, so slides of other attributes are ignored. If the slide cannot
            // start, the sync is removed and VolumeSlided is raised at once, so listeners still
            // receive the event.
            var syncId = Bass.ChannelSetSync(MixerStream.Source, SyncFlags.Slided | SyncFlags.Onetime, 0, GetSyncProcedure((channel, data) =>
            {
                if (data == (int)ChannelAttribute.Volume)
                {
                    MixerSlidedHandler(MixerStream);
                }
            }), IntPtr.Zero);
            if (!MixerStream.SlideVolumeModifier(target, seconds))
            {
                Bass.ChannelRemoveSync(MixerStream.Source, syncId);
                MixerSlidedHandler(MixerStream);
            }
        }

        /// <summary>
        /// Follows the same pattern for a single stream, with StreamSlided carrying its id. It
        /// returns false only when the id is unknown; a slide that fails to start still returns
        /// true after raising the event.
        /// </summary>
        public bool SlideStreamVolume(int streamId, double target, double seconds)
        {
            if (seconds <= 0)
            {
                throw new InvalidOperationException("Seconds must be higher than zero.");
            }

            var stream = SoundStreams.GetValueOrDefault(streamId);
            if (stream == null)
                return false;

            var syncId = BassMix.ChannelSetSync(stream.Source, SyncFlags.Slided | SyncFlags.Onetime, 0, GetSyncProcedure((channel, data) =>
            {
                if (data == (int)ChannelAttribute.Volume)
                {
                    StreamSlidedHandler(stream);
                }
            }), IntPtr.Zero);
            if (!stream.SlideVolume(target, seconds))
            {
                BassMix.ChannelRemoveSync(stream.Source, syncId);
                StreamSlidedHandler(stream);
            }
            return true;
        }

        /// <summary>
        /// Raised directly. From the sync it already runs on the context thread, but when the slide
        /// failed to start it runs on the caller's thread.
        /// </summary>
        private void MixerSlidedHandler(MixerStream stream)
        {
            VolumeSlided?.Invoke(this, EventArgs.Empty);
        }

        private void StreamSlidedHandler(PlayableStream stream)
        {
            StreamSlided?.Invoke(this, new StreamSlidedEventArgs()
            {
                StreamId = stream.Id
            });
        }
        #endregion
    }
}
