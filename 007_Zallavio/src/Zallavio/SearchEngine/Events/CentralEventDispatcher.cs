using System;
using System.IO;
using System.Reflection;

namespace Zallavio.SearchEngine.Events
{
    /// <summary>
    /// Loads the plug-in named by Configuration.EventHandlerAssemblyPath (the class
    /// Zallavio.SearchEngine.ExternalEventHandler, created with this dispatcher and the
    /// configuration) and raises the engine's events to it.
    /// </summary>
    public class CentralEventDispatcher : IEventDispatcher
    {
        private const string HandlerTypeName = "Zallavio.SearchEngine.ExternalEventHandler";
        private readonly Configuration conf;
        private object handler;

        public event ActionEventHandler Action;
        public event NeedObjectEventHandler NeedObject;

        internal CentralEventDispatcher(Configuration conf)
        {
            this.conf = conf;
            InitializationProblems = "";
        }

        /// <summary>
        /// True when the plug-in loaded at the last try.
        /// </summary>
        public bool Initialized { get; private set; }

        /// <summary>
        /// Why the plug-in could not be loaded at the last try; empty when it could.
        /// </summary>
        public string InitializationProblems { get; private set; }

        /// <summary>
        /// Loads the plug-in, when a path is set and it is not loaded yet.
        /// </summary>
        internal void Load()
        {
            lock (this)
            {
                if (handler != null || conf.EventHandlerAssemblyPath.Length == 0)
                    return;
                try
                {
                    string path = Path.GetFullPath(Path.Combine(conf.IndexDirectory, conf.EventHandlerAssemblyPath));
                    Type type = Assembly.LoadFrom(path).GetType(HandlerTypeName, true);
                    handler = Activator.CreateInstance(type, new object[] { this, conf });
                    Initialized = true;
                    InitializationProblems = "";
                }
                catch (Exception e)
                {
                    Initialized = false;
                    Exception cause = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                    InitializationProblems = "The event handler assembly " + conf.EventHandlerAssemblyPath + " could not be loaded: " + cause.Message;
                    DataAccess.Log.WriteLogEntry("CentralEventDispatcher", InitializationProblems, conf);
                }
            }
        }

        /// <summary>
        /// Lets the plug-in go: it detaches its handlers.
        /// </summary>
        internal void Unload()
        {
            lock (this)
            {
                if (handler == null)
                    return;
                MethodInfo detach = handler.GetType().GetMethod("DetachHandlers", Type.EmptyTypes);
                if (detach != null)
                    detach.Invoke(handler, null);
                handler = null;
            }
        }

        internal void RaiseAction(ActionName name, object data)
        {
            ActionEventHandler action = Action;
            if (action != null)
                action(this, new ActionEventArgs(new ActionData(name, data)));
        }

        internal void RaiseNeedObject()
        {
            NeedObjectEventHandler needObject = NeedObject;
            if (needObject != null)
                needObject(this, new NeedObjectEventArgs());
        }
    }
}
