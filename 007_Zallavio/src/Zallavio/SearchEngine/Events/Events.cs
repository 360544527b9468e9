using System;

namespace Zallavio.SearchEngine.Events
{
    /// <summary>
    /// The engine's events, as a plug-in sees them.
    /// </summary>
    public interface IEventDispatcher
    {
        event ActionEventHandler Action;
        event NeedObjectEventHandler NeedObject;
    }

    public delegate void ActionEventHandler(object sender, ActionEventArgs e);

    public delegate void NeedObjectEventHandler(object sender, NeedObjectEventArgs e);

    public enum ActionName
    {
        /// <summary>
        /// A crawled page was made into a document to index. Data: object[] { Documents.Document,
        /// ArrayList of the Uri links found on the page }.
        /// </summary>
        AfterMakingPaperToIndex,

        /// <summary>
        /// Content categories are being assigned automatically. Data: the Documents.Document,
        /// whose ContentCategories a handler may change.
        /// </summary>
        AutoAssignContent
    }

    public class ActionData
    {
        public ActionData(ActionName name, object data)
        {
            Name = name;
            Data = data;
        }

        public ActionName Name { get; private set; }
        public object Data { get; private set; }
    }

    public class ActionEventArgs : EventArgs
    {
        public ActionEventArgs(ActionData actionData)
        {
            ActionData = actionData;
        }

        public ActionData ActionData { get; private set; }
    }

    /// <summary>
    /// Raised where the engine creates an object.
    /// </summary>
    public class NeedObjectEventArgs : EventArgs
    {
    }
}
