using System;
using System.Windows;
using System.Windows.Threading;

namespace Calrerel.Common.UI
{
    /// <summary>
    /// Interaction logic for ProgressDialog.xaml
    /// </summary>
    public partial class ProgressDialog : Window
    {
        /// <summary>
        /// Starts at 0, so a new dialog reads "0 of N" until the first Increment.
        /// </summary>
        int current = 0;
        int maximum;

        public ProgressDialog(string title, int maximum)
        {
            InitializeComponent();

            this.maximum = maximum;
            TextCommandName.Text = title;
            TextCurrent.Text = current.ToString();
            TextTotal.Text = maximum.ToString();
            CommandProgressBar.Value = current;
            CommandProgressBar.Maximum = maximum;
        }

        /// <summary>
        /// Not capped: the text can pass the total, e.g. "12 of 10", while the bar, limited to
        /// Maximum, stays full.
        /// </summary>
        public void Increment()
        {
            current++;
            TextCurrent.Text = current.ToString();
            CommandProgressBar.Value = current;
            ForceUIToUpdate();
        }

        public int Maximum()
        {
            return maximum;
        }

        /// <summary>
        /// Lets a caller set the total once it is known. It refreshes at once so the new total
        /// shows before work resumes.
        /// </summary>
        public void SetMaximum(int value)
        {
            maximum = value;
            TextTotal.Text = value.ToString();
            CommandProgressBar.Maximum = value;
            ForceUIToUpdate();
        }

        /// <summary>
        /// Blocks in a nested frame until the Render-priority callback runs, so the dialog repaints
        /// while the calling loop holds the UI thread. Exceptions are swallowed so display trouble
        /// never interrupts the command.
        /// </summary>
        private void ForceUIToUpdate()
        {
            try
            {
                // Create a DispatcherFrame that we can use to pause when we need to update the UI
                DispatcherFrame frame = new DispatcherFrame();

                // Invoke a callback to stop the frame when the Render queue has processed.
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Render,
                    new DispatcherOperationCallback(delegate(object parameter)
                    {
                        // Set the Continue property to false to stop the frame
                        frame.Continue = false;

                        // Return null to end the operation
                        return null;
                    }),
                    // This parameter is the parameter passed to the callback above.
                    null);

                // Run the dispatcher frame to block until the queue has processed.
                // When the callback above runs, it will set the Continue property to false,
                // causing the Run method to return and control to pass back to the line 
                // following this method.
                Dispatcher.PushFrame(frame);
            }
            catch (Exception)
            { 
            }
        }
    }
}
