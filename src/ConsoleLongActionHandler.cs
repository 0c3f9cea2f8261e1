using System;
using System.ComponentModel;
using System.IO;
using RFC;

namespace RS3
{
    /// <summary>
    /// Runs each long action at once on the calling thread and writes its progress as text.
    /// </summary>
    public class ConsoleLongActionHandler : ILongActionHandler
    {
        private readonly TextWriter _out;
        private string _label;

        public ConsoleLongActionHandler(TextWriter output)
        {
            _out = output;
        }

        public void SetupLongAction(string label, bool cancellable = false, bool reportsProgress = false)
        {
            _label = label;
        }

        public void DoLongAction(DoWorkEventHandler work, object argument = null)
        {
            var worker = new RFCBackgroundWorker(this);
            worker.ProgressChanged += (sender, e) => _out.WriteLine("  " + e.ProgressPercentage + "% " + e.UserState);
            _out.WriteLine(_label + "...");
            var args = new DoWorkEventArgs(argument);
            work(worker, args);
            worker.Result = worker.Result ?? args.Result;
        }

        public void ExecOnGUI(Action action)
        {
            action();
        }

        /// <summary>
        /// Nothing watches a console action for stalls, so there is no one to tell.
        /// </summary>
        public void KeepAlive(int milliseconds)
        {
        }
    }
}
