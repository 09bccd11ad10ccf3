using System;

namespace InstrumentManager.UI.Mvvm
{
    /// <summary>
    /// Пользовательский диалог, который сообщает о своем закрытии.
    /// </summary>
    public interface IMvvmCustomDialog
    {
        /// <summary>
        /// Диалог закрыт.
        /// </summary>
        event Action<IMvvmCustomDialog> Closed;
    }
}
