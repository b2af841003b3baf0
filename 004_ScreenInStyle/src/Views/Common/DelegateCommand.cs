/*
 * Wraps a parameterless action and optional guard into the object-parameter base command, whose
 * lambda ignores the passed argument.
 */
using System;

namespace ScreenInStyle.Views.Common
{
    public class DelegateCommand : DelegateCommand<object>
    {
        #region Constructors

        public DelegateCommand(Action execute)
            : this(execute, null)
        {
        }

        public DelegateCommand(Action execute, Func<bool> canExecute)
            : base((_) => execute(), canExecute)
        {
        }

        #endregion
    }
}
