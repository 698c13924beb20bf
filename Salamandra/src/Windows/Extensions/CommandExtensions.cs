using Salamandra.Windows.Commands;
using System.Collections.Generic;
using System.Windows.Input;

namespace Salamandra.Windows.Extensions
{
    public static class CommandExtensions
    {
        /// <summary>
        /// Has every relay command of the list re-evaluate CanExecute.
        /// </summary>
        public static void RaiseCanExecuteChanged(this IEnumerable<ICommand> commands)
        {
            foreach (var command in commands)
            {
                (command as RelayCommand)?.RaiseCanExecuteChanged();
            }
        }
    }
}
