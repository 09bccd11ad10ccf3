namespace InstrumentManager.UI.Mvvm
{
    /// <summary>
    /// Пользовательский диалог-прогресссбар.
    /// </summary>
    public interface IMvvmProgressDialog : IMvvmCustomDialog
    {
        /// <summary>
        /// Прогресс.
        /// </summary>
        double Progress { get; }
        
    }
}
