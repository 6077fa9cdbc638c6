// Stand-in for the teach pendant's framework (the host program): the base control, the
// exception helpers, the pendant's message box and its resource manager. Written from what
// TpsCtrlModPos calls; not the pendant's own code.
using System;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;

namespace DRAVEVIO.Robotics.Tps
{
    /// <summary>
    /// Base class of the pendant's controls
    /// </summary>
    public class TpsControl : UserControl
    {
    }

    /// <summary>
    /// Exception helpers of the pendant
    /// </summary>
    public static class ExceptionHelp
    {
        public static void GenerateException(object sender, string method, Exception e)
        {
            throw new GeneralException(sender.GetType().Name + "." + method + ": " + e.Message, e.HResult, e);
        }

        public static void ReThrowException(object sender, string method, GeneralException e)
        {
            GenerateException(sender, method, e);
        }

        /// <summary>
        /// Throws nothing, as it runs in UI callbacks.
        /// </summary>
        public static void HandleException(object sender, string method, Exception e)
        {
            Console.Error.WriteLine(sender.GetType().Name + "." + method + ": " + e.Message);
        }
    }
}

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
    public delegate void MessageBoxEventHandler(object sender, MessageBoxEventArgs e);

    public class MessageBoxEventArgs : EventArgs
    {
        public MessageBoxEventArgs(string buttonText, DialogResult dialogResult, bool checkMark, object state)
        {
            ButtonText = buttonText;
            DialogResult = dialogResult;
            CheckMark = checkMark;
            State = state;
        }

        public string ButtonText { get; private set; }
        public DialogResult DialogResult { get; private set; }
        public bool CheckMark { get; private set; }
        public object State { get; private set; }
    }

    /// <summary>
    /// The pendant's message box: a control laid over the parent that does not block. A click
    /// removes it and then calls the handler.
    /// </summary>
    public static class GTPUMessageBox
    {
        private class MessageBoxControl : Panel
        {
            public MessageBoxEventHandler Handler;
            public object State;
            public CheckBox Check;
        }

        public static void Show(Control parent, MessageBoxEventHandler handler, string text, string caption,
            Image image, string[] buttonTexts, out Control box, bool checkMark, object state = null)
        {
            box = _show(parent, handler, text, caption, image, checkMark, state, buttonTexts,
                new DialogResult[] { DialogResult.OK, DialogResult.Cancel });
        }

        public static void Show(Control parent, MessageBoxEventHandler handler, string text, string caption,
            MessageBoxIcon icon, MessageBoxButtons buttons, object state = null)
        {
            string[] texts = { "OK" };
            DialogResult[] results = { DialogResult.OK };
            if (buttons == MessageBoxButtons.YesNo)
            {
                texts = new string[] { "Yes", "No" };
                results = new DialogResult[] { DialogResult.Yes, DialogResult.No };
            }
            else if (buttons == MessageBoxButtons.OKCancel)
            {
                texts = new string[] { "OK", "Cancel" };
                results = new DialogResult[] { DialogResult.OK, DialogResult.Cancel };
            }
            _show(parent, handler, text, caption, null, false, state, texts, results);
        }

        /// <summary>
        /// Removes the box and calls its handler with the result given and no button text.
        /// </summary>
        public static void CloseMessageBox(Control box, DialogResult result)
        {
            _close((MessageBoxControl)box, null, result);
        }

        private static Control _show(Control parent, MessageBoxEventHandler handler, string text, string caption,
            Image image, bool checkMark, object state, string[] texts, DialogResult[] results)
        {
            MessageBoxControl box = new MessageBoxControl();
            box.Handler = handler;
            box.State = state;
            box.Dock = DockStyle.Fill;
            box.BackColor = SystemColors.Window;
            box.Controls.Add(new Label { Text = caption, Bounds = new Rectangle(8, 8, 440, 20),
                Font = new Font(box.Font, FontStyle.Bold) });
            if (image != null)
            {
                box.Controls.Add(new PictureBox { Image = image, Bounds = new Rectangle(8, 32, 32, 32) });
            }
            box.Controls.Add(new Label { Text = text, Bounds = new Rectangle(48, 32, 400, 160) });
            if (checkMark)
            {
                box.Check = new CheckBox { Bounds = new Rectangle(48, 196, 400, 20) };
                box.Controls.Add(box.Check);
            }
            for (int i = 0; i < texts.Length; i++)
            {
                DialogResult result = results[i];
                Button button = new Button { Text = texts[i], Bounds = new Rectangle(48 + i * 110, 224, 100, 28) };
                button.Click += delegate { _close(box, button.Text, result); };
                box.Controls.Add(button);
            }
            parent.Controls.Add(box);
            box.BringToFront();
            return box;
        }

        private static void _close(MessageBoxControl box, string buttonText, DialogResult result)
        {
            if (box.Parent != null)
            {
                box.Parent.Controls.Remove(box);
            }
            if (box.Handler != null)
            {
                box.Handler(box, new MessageBoxEventArgs(buttonText, result,
                    box.Check != null && box.Check.Checked, box.State));
            }
        }
    }
}

namespace DRAVEVIO.Robotics.Tps.Resources
{
    /// <summary>
    /// The pendant's resource manager over the string table Strings.restext
    /// </summary>
    public class TpsResourceManager : ResourceManager
    {
        public TpsResourceManager()
            : base("Strings", typeof(TpsResourceManager).Assembly)
        {
        }

        /// <summary>
        /// Gives a blank 32x32 bitmap, the placeholder for the missing art.
        /// </summary>
        public Image GetImage(string name)
        {
            return new Bitmap(32, 32);
        }
    }
}
