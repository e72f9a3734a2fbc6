/*
 * Progress window with two counters, one for steps and one for processes, each shown as a bar and
 * as current and total text. The caller gives the step total to the constructor and the process
 * total through MaximumProcesses, then calls IncrementStep or IncrementProcess as work advances.
 * Each increment pumps the dispatcher so the window repaints and a click on the abort button can
 * run. Once abort has been clicked, the next increment throws AbortCommandException to unwind the
 * caller's work.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace Calrerel.Common.UI
{
    /// <summary>
    /// Interaction logic for MultiStepProgressDialog.xaml
    /// </summary>
    public partial class MultiStepProgressDialog : Window
    {
        /// <summary>
        /// Both counters start at 1, so the first increment shows 2 of the total.
        /// </summary>
        int currentProcess = 1;
        int maximumProcesses;
        int currentStep = 1;
        int maximumSteps;
        bool isAbort;

        public MultiStepProgressDialog(string title, int maximumSteps, bool abortSupported = false)
        {
            InitializeComponent();

            this.maximumSteps = maximumSteps;
            Title = title;
            isAbort = false;

            if (abortSupported == false)
                AbortButton.Visibility = Visibility.Hidden;

            TextCommandName.Text = title;
            StepCurrent.Text = currentStep.ToString();
            StepTotal.Text = maximumSteps.ToString();
            StepProgressBar.Value = currentStep;
            StepProgressBar.Maximum = maximumSteps;
        }

        public void IncrementStep()
        {
            currentStep++;
            StepCurrent.Text = currentStep.ToString();
            StepProgressBar.Value = currentStep;
            ForceUIToUpdate();
            // Checked after the pump, because the click that sets the flag is only handled during
            // that pump while the caller's work holds the UI thread.
            if (isAbort == true)
                throw new AbortCommandException("Command cancelled by user.");
        }

        public void IncrementProcess()
        {
            currentProcess++;
            ProcessCurrent.Text = currentProcess.ToString();
            ProcessProgressBar.Value = currentProcess;
            ForceUIToUpdate();
            if (isAbort == true)
                throw new AbortCommandException("Command cancelled by user.");
        }

        public int CurrentProcess
        {
            set
            {
                // Only stores the value; text and bar change on the next IncrementProcess, which
                // adds one first.
                currentProcess = value;
            }
        }

        public int MaximumProcesses
        {
            set
            {
                maximumProcesses = value;
                ProcessProgressBar.Maximum = maximumProcesses;
                ProcessTotal.Text = maximumProcesses.ToString();
            }
        }

        public string Step
        {
            set
            {
                StepName.Text = value;
            }
        }

        private void ForceUIToUpdate()
        {
            try
            {
                // An empty delegate at Background priority returns only after pending
                // higher-priority work, such as rendering and input, is processed; any exception
                // is discarded.
                Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Background, new Action(delegate { }));
            }
            catch (Exception)
            {
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            isAbort = true;
        }
    }
}
