// SRDebug and SROptionsPropertyChanged: plain stand-in for the debug panel; it only keeps whether the panel is shown.
public delegate void SROptionsPropertyChanged(object sender, string propertyName);

public static class SRDebug
{
    public static readonly SRDebugService Instance = new SRDebugService();
}

public class SRDebugService
{
    public bool IsDebugPanelVisible { get; private set; }

    public void ShowDebugPanel()
    {
        IsDebugPanelVisible = true;
    }

    public void HideDebugPanel()
    {
        IsDebugPanelVisible = false;
    }
}
