using System.ComponentModel;
using System.Runtime.CompilerServices;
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

    public virtual int Id { get; set; }

    #endregion Id

    #endregion Properties

    #region Methods

    /// <summary>
    /// Stores value in field and raises PropertyChanged when it differs; onChanged then runs (for
    /// properties that derive from this one). True when the value changed.
    /// </summary>
    protected bool SetProperty<T>(ref T field, T value, Action? onChanged = null, [CallerMemberName] string? name = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value))
            return false;

        field = value;
        OnPropertyChanged(name!);
        onChanged?.Invoke();

        return true;
    }

    protected void OnPropertyChanged(string name)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    #endregion Methods
}
