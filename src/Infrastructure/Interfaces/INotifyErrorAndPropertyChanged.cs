using System.ComponentModel;

namespace Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces
{
    /// <summary>
    /// An object that raises property change notifications and reports validation errors per
    /// property and as a whole.
    /// </summary>
    public interface INotifyErrorAndPropertyChanged : INotifyPropertyChanged, IDataErrorInfo
    {
    }
}
