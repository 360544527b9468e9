/*
 * Keeps a State value in a text file next to the assembly, named as the assembly path plus .state.
 * The lock serialises writes and reads within one instance.
 */
using System;
using System.IO;

namespace Zallavio.SearchEngine.Web.IndexManagerTool2.Content.Publish.Republisher
{
    public class StateManager
    {
        private object _lock = new object();

        public string FileName
        {
            get
            {
                return this.GetType().Assembly.Location + ".state";
            }
        }

        public void SetState(State state)
        {
            
            lock (_lock)
            {
                // Overwrites the whole file with the enum name.
                using (StreamWriter file = new StreamWriter(FileName, false))
                {
                    file.Write(state.ToString());
                }
            }
        }


        public State GetState()
        {
            // A missing file gives State.Unknown, and text that isn't a State name makes
            // Enum.Parse throw.
            if (!File.Exists(FileName))
                return State.Unknown;

            lock (_lock)
            {
                using (StreamReader file = new StreamReader(FileName))
                {
                    String text = file.ReadToEnd();
                    return (State) Enum.Parse(typeof (State), text);
                }
            }
        }
    }
}
