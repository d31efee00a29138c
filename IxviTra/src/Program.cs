/*
 * IxviTra's start: one window filled by a CustomizeTreeView that lists every monitor EDIDUtil
 * finds, each with its decoded EDID fields beneath it.
 */
using System;
using System.Windows.Forms;

namespace IxviTra
{
    static class Program
    {
        /// <summary>
        /// Opens the monitor window and runs until it is closed.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(CreateMonitorWindow());
        }

        /// <summary>
        /// Builds the window: a node a monitor, labelled with its Name or else its VESA_MonitorID,
        /// and under it a "Field: value" node for each decoded field.
        /// </summary>
        public static Form CreateMonitorWindow()
        {
            Form Window = new Form();
            Window.Text = "IxviTra";
            CustomizeTreeView Tree = new CustomizeTreeView();
            Tree.Dock = DockStyle.Fill;
            foreach (MonitorInforStruct Monitor in EDIDUtil.GetEDID())
            {
                TreeNode Node = Tree.Nodes.Add(string.IsNullOrEmpty(Monitor.Name) ? Monitor.VESA_MonitorID : Monitor.Name);
                Node.Nodes.Add("Manufacturer: " + Monitor.Manufacturer);
                Node.Nodes.Add("SerialNumber: " + Monitor.SerialNumber);
                Node.Nodes.Add("ManufacturerID: " + Monitor.ManufacturerID);
                Node.Nodes.Add("ProductID: " + Monitor.ProductID);
                Node.Nodes.Add("VESA_MonitorID: " + Monitor.VESA_MonitorID);
                Node.Nodes.Add("ManufactureWeek: " + Monitor.ManufactureWeek);
                Node.Nodes.Add("MaximumResolution: " + Monitor.MaximumResolution);
                Node.Nodes.Add("FullEDID: " + Monitor.FullEDID);
            }
            Tree.ExpandAll();
            Window.Controls.Add(Tree);
            return Window;
        }
    }
}
