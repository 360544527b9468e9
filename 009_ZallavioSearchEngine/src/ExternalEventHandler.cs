/*
 * Subscribes to a dispatcher's Action and NeedObject events and writes a plain-text site map to
 * sitemap.txt in the configured index directory. Each LinksRequestedForDocument action adds a
 * block to the file: the document's URI between separator lines, then every link URI on its own
 * line. The writer is opened in the constructor and closed by DetachHandlers, so DetachHandlers
 * should come after the last action.
 */
using System;
using System.IO;

using Zallavio.SearchEngine.Events;
using Zallavio.SearchEngine.DataAccess;
using Zallavio.SearchEngine.Html;
using Zallavio.SearchEngine.Documents;
using System.Collections;

namespace Zallavio.SearchEngine
{
    public class ExternalEventHandler
    {


        StreamWriter sw;
        IEventDispatcher dispatcher;
        Configuration conf;
        public ExternalEventHandler(ref IEventDispatcher dispatcher, ref Configuration conf)
        {
            Log.WriteLogEntry("SiteMapper","Initialized",conf);
            dispatcher.Action += new ActionEventHandler(dispatcher_Action);
            dispatcher.NeedObject += new NeedObjectEventHandler(dispatcher_NeedObject);
            this.dispatcher = dispatcher;
            this.conf = conf;
            // Passing false as the append flag overwrites any sitemap.txt left from an earlier
            // run.
            sw = new StreamWriter(Path.Combine(conf.IndexDirectory,"sitemap.txt"),false);
        }

        /// <summary>
        /// Removes a reference added by this assembly when it was created.
        /// </summary>
        public void DetachHandlers()
        {
            if (dispatcher != null)
            {
                // A freshly built delegate still unsubscribes the original, because delegates
                // compare equal when they share target and method.
                dispatcher.Action -= new ActionEventHandler(dispatcher_Action);
                dispatcher.NeedObject -= new NeedObjectEventHandler(dispatcher_NeedObject);
            }
            sw.Close();
            
        }

        // dispatcher_Action event handling method
        public void dispatcher_Action(object sender, ActionEventArgs e)
        {
            // write log notice of event arrival
            Log.WriteLogEntry("CustomAssembly", e.ActionData.Name.ToString(), conf);

            if(e.ActionData.Name == ActionName.LinksRequestedForDocument)
            {
                // The action's Data must be an object array holding the Document at index 0 and an
                // ArrayList of Uri at index 1; any other shape throws an InvalidCastException.
                Document doc = (Document)((object[])e.ActionData.Data)[0];
                ArrayList links = (ArrayList)((object[])e.ActionData.Data)[1];
                sw.WriteLine("##################################################################");
                sw.WriteLine(doc.Uri.AbsoluteUri);
                sw.WriteLine("------------------------------------------------------------------");
                foreach (System.Uri link in links)
                    sw.WriteLine(link.AbsoluteUri);

                // Flushing after each block keeps the file current on disk without closing the
                // writer.
                sw.Flush();
            }
            //else ignore
        }

        // dispatcher_NeedObject event handling method
        public void dispatcher_NeedObject(object sender, NeedObjectEventArgs e)
        {
        }
    }
}
