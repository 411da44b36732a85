// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
using System.Text;

namespace DotNetNuke.Services.Scheduling
{
    public class ScheduleHistoryItem : ScheduleItem
    {
        private readonly StringBuilder _logNotes = new StringBuilder();

        public bool Succeeded { get; set; }

        /// <summary>The notes the task added, one after another.</summary>
        public string LogNotes
        {
            get { return _logNotes.ToString(); }
        }

        public void AddLogNote(string notes)
        {
            _logNotes.Append(notes);
        }
    }
}
