using System.Windows.Forms;

namespace LevelEditorPanels
{
    /// <summary>
    /// A panel that XNA presents into. The background is never erased, so frames do not flicker.
    /// </summary>
    public class DrawPanel : Panel
    {
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }
    }
}
