/*
 * Stores the current State as its name in a text file beside the assembly, overwriting the file on
 * each SetState. GetState reports Unknown when the file is missing and parses the stored name
 * otherwise.
 */
using System;
using System.IO;

namespace Reindexer
{
    public class StateManager
    {
        private object locker = new object();

        public string FileName
        {
            get { return GetType().Assembly.Location + "-state.txt"; }
        }

        public void SetState(State state)
        {
            lock (locker)
            {
                using (StreamWriter w = new StreamWriter(FileName, false))
                {
                    w.Write(state.ToString());
                }
            }
        }

        public State GetState()
        {
            if (!File.Exists(FileName)) return State.Unknown;
            lock (locker)
            {
                using (StreamReader r = new StreamReader(FileName))
                {                    
                    // Enum.Parse throws on text that is not a State name.
                    return (State) Enum.Parse(typeof(State), r.ReadToEnd());
                }
            }
        }
    }
}
