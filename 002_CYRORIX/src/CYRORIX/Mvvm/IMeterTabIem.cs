namespace CYRORIX.Mvvm
{
    /// <summary>
    /// View model shown as a tab of the main window
    /// </summary>
    public interface IMeterTabIem
    {
        string Title { get; }

        bool IsVisible { get; }

        bool CanBeRemoved { get; }
    }
}
