using Newtonsoft.Json;
using Salamandra.Engine.Domain.Enums;
using Salamandra.Engine.Extensions;
using Salamandra.Engine.Strings;
using System;
using System.IO;

namespace Salamandra.Engine.Domain.Sweepers;

/// <summary>
/// A sweeper audio is played over a target (file or folder) and raises change notifications through
/// SetProperty so bound views stay in sync.
/// </summary>
public class SweeperAudio : BaseRecord
{
    #region Atributos

    private int _id;
    private bool _deveTocar;
    private SweeperTargetType _sweeperTargetType;
    private string _targetPath;
    private double _posicaoNoAlvoEmSegundos;
    private string _targetPathFriendlyName;
    private SweeperAudioType _sweeperAudioType;
    private string _audioPath;
    private string _audioPathFriendlyName;
    private float _volume;
    /// <summary>
    /// Stored in milliseconds; LengthTime derives from it, e.g. 2500 gives 00:00:02.5.
    /// </summary>
    private double _lengthInMilisseconds;
    private bool _enableTalkOver;
    private bool _waitTalkOverEndToStart;
    private bool _useTalkOverEndPos;
    /// <summary>
    /// Also in milliseconds, unlike TargetPosInSeconds; a value of 1500 shows as 1.5 seconds in
    /// TalkOverEndTime.
    /// </summary>
    private double _talkOverEndPos;
    /// <summary>
    /// Not serialized, so every record loaded from JSON comes back with this false.
    /// </summary>
    private bool _isDuplicate;

    #endregion

    #region Propriedades

    /// <summary>
    /// Id sequencial.
    /// </summary>
    public override int Id { get => _id; set => SetProperty(ref _id, value); }

    /// <summary>
    /// Indica se o sweeper deve toca ou não.
    /// </summary>
    public bool IsEnabled { get => _deveTocar; set => SetProperty(ref _deveTocar, value); }

    /// <summary>
    /// Tipo do alvo do sweeper.
    /// </summary>
    public SweeperTargetType SweeperTargetType { get => _sweeperTargetType; set => SetProperty(ref _sweeperTargetType, value); }

    /// <summary>
    /// Caminho do alvo do sweeper. Pode ser um arquivo, pasta, etc.
    /// </summary>
    public string TargetPath { get => _targetPath; set => SetProperty(ref _targetPath, value); }

    /// <summary>
    /// Posição no alvo do sweeper, para casos que se aplicam, como arquivos de áudio.
    /// </summary>
    public double TargetPosInSeconds { get => _posicaoNoAlvoEmSegundos; set => SetProperty(ref _posicaoNoAlvoEmSegundos, value); }

    /// <summary>
    /// Nome amigável do caminho do alvo do sweeper.
    /// </summary>
    public string TargetPathFriendlyName { get => _targetPathFriendlyName; set => SetProperty(ref _targetPathFriendlyName, value); }

    /// <summary>
    /// Tipo de sweeper de áudio.
    /// </summary>
    public SweeperAudioType SweeperAudioType { get => _sweeperAudioType; set => SetProperty(ref _sweeperAudioType, value); }

    /// <summary>
    /// Caminho do arquivo de áudio do sweeper.
    /// </summary>
    public string AudioPath { get => _audioPath; set => SetProperty(ref _audioPath, value); }

    /// <summary>
    /// Nome amigável do arquivo de áudio do sweeper.
    /// </summary>
    public string AudioPathFriendlyName { get => _audioPathFriendlyName; set => SetProperty(ref _audioPathFriendlyName, value); }

    /// <summary>
    /// Volume para este áudio.
    /// </summary>
    public float Volume { get => _volume; set => SetProperty(ref _volume, value); }

    /// <summary>
    /// Tamanho do áudio.
    /// </summary>
    public double LengthInMilisseconds { get => _lengthInMilisseconds; set => SetProperty(ref _lengthInMilisseconds, value, () => OnPropertyChanged(nameof(LengthTime))); }

    /// <summary>
    /// Habilitado escutar por cima.
    /// </summary>
    public bool EnableTalkOver { get => _enableTalkOver; set => SetProperty(ref _enableTalkOver, value); }

    /// <summary>
    /// Aguardar término da escuta por cima para tocar.
    /// </summary>
    public bool WaitTalkOverEndToStart { get => _waitTalkOverEndToStart; set => SetProperty(ref _waitTalkOverEndToStart, value); }

    /// <summary>
    /// Utiliza um tempo final para terminar o play da faixa ignorando o fim do mesmo.
    /// </summary>
    public bool UseTalkOverEndPos { get => _useTalkOverEndPos; set => SetProperty(ref _useTalkOverEndPos, value); }

    /// <summary>
    /// Ponto final em milisegundos da escuta por cima.
    /// </summary>
    public double TalkOverEndPos { get => _talkOverEndPos; set => SetProperty(ref _talkOverEndPos, value, () => OnPropertyChanged(nameof(TalkOverEndTime))); }

    /// <summary>
    /// Tempo da audição.
    /// </summary>
    [JsonIgnore]
    public TimeSpan LengthTime => TimeSpan.FromMilliseconds(LengthInMilisseconds);

    /// <summary>
    /// Tempo do término da escuta por cima.
    /// </summary>
    [JsonIgnore]
    public TimeSpan TalkOverEndTime => TimeSpan.FromMilliseconds(TalkOverEndPos);

    /// <summary>
    /// Indica se é um duplicado para poder utilizar o mesmo sweeper para vários arquivos.
    /// </summary>
    [JsonIgnore]
    public bool IsDuplicate { get => _isDuplicate; set => SetProperty(ref _isDuplicate, value); }

    #endregion

    #region Construtores

    /// <summary>
    /// Volume 1 is full scale; talk-over starts enabled while the wait and end-position options
    /// start false.
    /// </summary>
    public SweeperAudio()
    {
        IsEnabled = true;
        SweeperTargetType = SweeperTargetType.AudioFile;
        TargetPath = string.Empty;
        TargetPosInSeconds = 0.0d;
        TargetPathFriendlyName = string.Empty;
        SweeperAudioType = SweeperAudioType.AudioFile;
        AudioPath = string.Empty;
        AudioPathFriendlyName = string.Empty;
        Volume = 1f;
        EnableTalkOver = true;
        IsDuplicate = false;
    }

    #endregion

    #region Métodos Públicos

    /// <summary>
    /// Non-file targets get a trailing separator first so the stored path is always in directory
    /// form.
    /// </summary>
    public void UpdateTargetFriendlyName()
    {
        // For a folder such as "C:\Music" the path becomes "C:\Music\" here, and the trim below
        // turns the friendly name into "Music" instead of an empty string.
        if (SweeperTargetType != SweeperTargetType.AudioFile)
            TargetPath = TargetPath.EnsureHasDirectorySeparatorChar();

        // Remover o separador de diretório do final, para qualquer situação. E no que existir, que é o mais provável, extair o nome do arquivo.
        TargetPathFriendlyName = Path.GetFileName(TargetPath.TrimEnd(Path.DirectorySeparatorChar));
    }

    /// <summary>
    /// Time announcements have no file to name, so they take the localized label and leave
    /// AudioPath untouched.
    /// </summary>
    public void UpdateAudioPathFriendlyName()
    {
        if (SweeperAudioType == SweeperAudioType.TimeAnnouncement)
        {
            AudioPathFriendlyName = TracksTexts.Track_TimeAnnouncement;
            return;
        }

        // Same rule as the target: any non-file, non-announcement type is treated as a folder and
        // given a trailing separator.
        if (SweeperAudioType != SweeperAudioType.AudioFile)
            AudioPath = AudioPath.EnsureHasDirectorySeparatorChar();

        // Remover o separador de diretório do final, para qualquer situação. E no que existir, que é o mais provável, extair o nome do arquivo.
        AudioPathFriendlyName = Path.GetFileName(AudioPath.TrimEnd(Path.DirectorySeparatorChar));
    }

    #endregion

    #region Sobrescritos

    /// <summary>
    /// Used as display text, so the friendly names must be refreshed after paths change or this
    /// shows stale values.
    /// </summary>
    public override string ToString() =>
        $"{Id} - {TargetPathFriendlyName} - {AudioPathFriendlyName}";

    #endregion
}
