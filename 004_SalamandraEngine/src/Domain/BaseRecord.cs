using System.ComponentModel;
using PropertyChanged;

namespace Salamandra.Engine.Domain;

/// <summary>
/// Base for records keyed by Id, which defaults to 0. The Fody attribute makes setting Id raise
/// PropertyChanged.
/// </summary>
[AddINotifyPropertyChangedInterface]
public abstract class BaseRecord : INotifyPropertyChanged
{
    #region Constructors

    protected BaseRecord()
    {
    }

    #endregion Constructors

    #region Events

    public event PropertyChangedEventHandler? PropertyChanged;

    #endregion Events

    #region Properties

    #region Id

    public int Id { get; set; }

    #endregion Id

    #endregion Properties
}
