namespace PeakSentinel.Ui.Pages;

/// <summary>One tab page of the window.</summary>
public interface ITabPage
{
    /// <summary>Redraws the page; called while it is the page on top.</summary>
    void Refresh();
}
