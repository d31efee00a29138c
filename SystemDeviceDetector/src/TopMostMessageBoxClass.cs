using System;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;

namespace SystemDeviceDetector
{
    class TopMostMessageBoxClass
    {

        /// <summary>
        /// Show a TopMost Message Box
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public static DialogResult Show(string message)
        {
            return Show(message, String.Empty, MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
        }

        /// <summary>
        /// Show a TopMost Message Box
        /// </summary>
        /// <param name="message"></param>
        /// <param name="title"></param>
        /// <returns></returns>
        public static DialogResult Show(string message, string title)
        {
            return Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
        }

        /// <summary>
        /// Show a TopMost Message Box
        /// </summary>
        /// <param name="message"></param>
        /// <param name="title"></param>
        /// <param name="icon"></param>
        /// <returns></returns>
        public static DialogResult Show(string message, string title, MessageBoxIcon icon)
        {
            return Show(message, title, MessageBoxButtons.OK, icon, MessageBoxDefaultButton.Button1);
        }


        /// <summary>
        /// Show a TopMost Message Box
        /// </summary>
        /// <param name="message"></param>
        /// <param name="title"></param>
        /// <param name="buttons"></param>
        /// <param name="icon"></param>
        /// <returns></returns>
        public static DialogResult Show(string message, string title, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            System.Windows.Forms.Form customOwner = new System.Windows.Forms.Form();
            customOwner.Size = new System.Drawing.Size(1, 1);
            customOwner.StartPosition = System.Windows.Forms.FormStartPosition.Manual;

            System.Drawing.Rectangle rect = SystemInformation.VirtualScreen;
            customOwner.Location = new System.Drawing.Point(rect.Bottom + 10, rect.Right + 10);
            customOwner.Show();
            customOwner.Focus();
            customOwner.BringToFront();
            customOwner.TopMost = true;



            DialogResult result = System.Windows.Forms.MessageBox.Show(customOwner, message, title, buttons, icon, defaultButton);

            customOwner.Dispose();

            return result;
        }


    }
}
