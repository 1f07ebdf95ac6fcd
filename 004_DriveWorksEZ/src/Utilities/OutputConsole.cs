using DriveWorksEZ.Base;
using DriveWorksEZ.Core;
using System;

namespace DriveWorksEZ.Utilities
{
    /// <summary>
    /// The program's console, which the programming screen's output tab shows; the engines and the screen print to it
    /// from any thread.
    /// </summary>
    public class OutputConsole : BindableBase, IOutputConsole
    {
        private readonly object sync = new object();
        private string text = string.Empty;

        public string Text
        {
            get
            {
                lock (sync)
                {
                    return text;
                }
            }
        }

        /// <summary>
        /// Adds the text as a line.
        /// </summary>
        public void Print(string line)
        {
            lock (sync)
            {
                text += line + Environment.NewLine;
            }
            FirePropertyChanged(nameof(Text));
        }

        public void Clear()
        {
            lock (sync)
            {
                text = string.Empty;
            }
            FirePropertyChanged(nameof(Text));
        }
    }
}
