// Stand-in for the maker's tools library (PSSToolsLibrary): the message box and invoke helpers
// and the progress bar helpers the demo calls, each run on the owner's UI thread.
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace PSSToolsLibrary
{
    public static class Helper
    {
        public static void ShowError(string message, string caption)
        {
            MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Resets the progress bar and shows the error on the owner's UI thread; the calling
        /// thread waits until the message box is closed.
        /// </summary>
        public static void ShowErrorWithInvoke(Control owner, ProgressBar progressBar, string message, string caption)
        {
            Invoke(owner, () =>
            {
                ProgressBarHelper.ResetProgressBar(progressBar, owner);
                MessageBox.Show(owner, message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            });
        }

        public static DialogResult MessageBoxInvoke(Control owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            DialogResult result = DialogResult.None;
            Invoke(owner, () => result = MessageBox.Show(owner, text, caption, buttons, icon, defaultButton));
            return result;
        }

        /// <summary>
        /// Raises the handler on the owner's UI thread, telling that every property of the owner
        /// may have changed.
        /// </summary>
        public static void InvokedPropertyChanged(Control owner, PropertyChangedEventHandler handler)
        {
            InvokedPropertyChanged(owner, handler, owner, new PropertyChangedEventArgs(null));
        }

        public static void InvokedPropertyChanged(Control owner, PropertyChangedEventHandler handler, object sender, PropertyChangedEventArgs e)
        {
            if (handler != null)
            {
                Invoke(owner, () => handler(sender, e));
            }
        }

        public static double MillisecondsToSeconds(double milliseconds)
        {
            return milliseconds / 1000d;
        }

        /// <summary>
        /// Runs the action on the owner's UI thread and waits for it; nothing runs once the owner
        /// has no window any more.
        /// </summary>
        internal static void Invoke(Control owner, Action action)
        {
            if (owner.IsDisposed || !owner.IsHandleCreated)
            {
                return;
            }

            if (owner.InvokeRequired)
            {
                owner.Invoke(action);
            }
            else
            {
                action();
            }
        }
    }

    public static class ProgressBarHelper
    {
        public static void SetProgressBarStyle(ProgressBar progressBar, Control owner, ProgressBarStyle style)
        {
            Helper.Invoke(owner, () => progressBar.Style = style);
        }

        /// <summary>
        /// Makes the bar count up to maximum in steps of one, from the start when reset is true.
        /// </summary>
        public static void AdjustProgressBar(ProgressBar progressBar, Control owner, int maximum, bool reset)
        {
            Helper.Invoke(owner, () =>
            {
                progressBar.Style = ProgressBarStyle.Blocks;
                progressBar.Minimum = 0;
                progressBar.Maximum = maximum;
                progressBar.Step = 1;
                if (reset)
                {
                    progressBar.Value = 0;
                }
            });
        }

        public static void ResetProgressBar(ProgressBar progressBar, Control owner)
        {
            Helper.Invoke(owner, () =>
            {
                progressBar.Style = ProgressBarStyle.Blocks;
                progressBar.Value = progressBar.Minimum;
            });
        }

        /// <summary>
        /// Moves the bar one step; a marquee has no steps and is left as it is.
        /// </summary>
        public static void PerformStepProgressBar(ProgressBar progressBar, Control owner)
        {
            Helper.Invoke(owner, () =>
            {
                if (progressBar.Style != ProgressBarStyle.Marquee)
                {
                    progressBar.PerformStep();
                }
            });
        }
    }
}
