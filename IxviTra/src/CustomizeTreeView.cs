/*
 * Draws each node's label itself: the selected node in bold, in the system menu-highlight colour,
 * on a window-coloured background slightly wider than the node. Other nodes use their own font and
 * colour, or the tree's when they have none.
 */
using System.Windows.Forms;
using System.Drawing;

namespace IxviTra
{
    public class CustomizeTreeView : TreeView
    {
        public CustomizeTreeView()
        {
            // OwnerDrawText leaves lines, glyphs and images to the control and sends only the
            // label painting through OnDrawNode.
            this.DrawMode = TreeViewDrawMode.OwnerDrawText;
        }

        protected override void OnDrawNode(DrawTreeNodeEventArgs e)
        {
            Font nodeFont = e.Node.NodeFont;
            if (nodeFont == null)
                nodeFont = e.Node.TreeView.Font;

            Color foreColor = e.Node.ForeColor;
            if (foreColor == Color.Empty)
                foreColor = e.Node.TreeView.ForeColor;
            string lblTree = e.Node.Text;
            Rectangle r = e.Bounds;
            
            if (e.Node == e.Node.TreeView.SelectedNode)
            {
                foreColor = System.Drawing.SystemColors.MenuHighlight;
                nodeFont = new Font(nodeFont.FontFamily, nodeFont.Size, FontStyle.Bold, GraphicsUnit.Point, 0);
                r = new Rectangle(r.X, r.Y, r.Width + 20, r.Height);
            }
            e.Graphics.FillRectangle(SystemBrushes.Window, r);
            TextRenderer.DrawText(e.Graphics, lblTree, nodeFont, r, foreColor, TextFormatFlags.Default);
            // The bold font was made for this one draw.
            if (e.Node == e.Node.TreeView.SelectedNode)
                nodeFont.Dispose();
        }
    }
}
