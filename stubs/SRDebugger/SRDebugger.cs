// Stand-in for SRDebugger, the in-game debug panel: there is no panel to show.
namespace SRDebugger
{
    [System.AttributeUsage(System.AttributeTargets.Property | System.AttributeTargets.Method)]
    public sealed class SortAttribute : System.Attribute
    {
        public readonly int SortPriority;

        public SortAttribute(int priority)
        {
            SortPriority = priority;
        }
    }

    public class SRDebug
    {
        public static readonly SRDebug Instance = new SRDebug();

        public bool IsDebugPanelVisible { get; private set; }

        public void ShowDebugPanel(bool requireEntryCode)
        {
            IsDebugPanelVisible = true;
        }

        public void HideDebugPanel()
        {
            IsDebugPanelVisible = false;
        }
    }
}
