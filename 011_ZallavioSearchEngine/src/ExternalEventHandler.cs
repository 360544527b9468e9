using System;
using Zallavio.SearchEngine.Events;
using Zallavio.SearchEngine.DataAccess;
using System.Collections;
using System.IO;

namespace Zallavio.SearchEngine
{
    /// <summary>
    /// Writes a plain-text site map into the index folder: one block per indexed page, holding the
    /// page address and then each link found on it.
    /// </summary>
    public class ExternalEventHandler
    {
        StreamWriter sw;
        IEventDispatcher dispatcher;
        Configuration conf;

        /// <summary>
        /// handling the ExternalEventHandler
        /// </summary>
        /// <param name="dispatcher"></param>
        /// <param name="conf"></param>
        public ExternalEventHandler(IEventDispatcher dispatcher, Configuration conf)
        {
            Log.WriteLogEntry("SiteMapper","Initialized",conf);

            //attach event handlers here.
            dispatcher.Action += new ActionEventHandler(dispatcher_Action);
            dispatcher.NeedObject += new NeedObjectEventHandler(dispatcher_NeedObject);

            //keep dispatcher and conf for later (for detaching handlers)
            this.dispatcher = dispatcher;
            this.conf = conf;

            // The false argument overwrites any sitemap.txt left from an earlier crawl instead of
            // appending. The file stays open until DetachHandlers closes it.
            sw = new StreamWriter(Path.Combine(conf.IndexDirectory, "sitemap.txt"),false);
        }

        public void DetachHandlers()
        {
            if(dispatcher!=null)
            {
                dispatcher.Action -= new ActionEventHandler(dispatcher_Action);
                dispatcher.NeedObject -= new NeedObjectEventHandler(dispatcher_NeedObject);
            }
            // The writer is closed here, so no Action event may be handled after this call.
            sw.Close();
        }

        /// <summary>
        /// Writes each indexed page and its links to the site map file
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void dispatcher_Action(object sender, ActionEventArgs e)
        {
            Log.WriteLogEntry("CustomAssembly",e.ActionData.Name.ToString(),conf);
            if(e.ActionData.Name == ActionName.AfterMakingPaperToIndex)
            {
                // For AfterMakingPaperToIndex, Data is taken as an object array with the document
                // at index 0 and its link list at index 1.
                Documents.Document doc = (e.ActionData.Data as object[])[0] as Documents.Document;
                ArrayList links = (e.ActionData.Data as object[])[1] as ArrayList;
                sw.WriteLine("##################################################################");
                sw.WriteLine(doc.Uri.AbsoluteUri);
                sw.WriteLine("------------------------------------------------------------------");
                // Every item in the list is cast to Uri, so any other item type throws here.
                foreach(Uri link in links)
                    sw.WriteLine(link.AbsoluteUri);
                // Flushing after each page keeps the file complete up to the last indexed page
                // even if the crawl stops early.
                sw.Flush();
            }
        }

        /// <summary>
        /// Handles objects needed by the crawler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void dispatcher_NeedObject(object sender, NeedObjectEventArgs e)
        {
        }


    }
}
