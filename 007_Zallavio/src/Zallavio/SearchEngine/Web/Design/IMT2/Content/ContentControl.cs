using System.Windows.Forms;

namespace Zallavio.SearchEngine.Web.Design.IMT2.Content
{
    /// <summary>
    /// One tab of the Index Manager Tool over its IndexModel. The host calls Deactivate before it
    /// leaves the tab and stays when cancel comes back set.
    /// </summary>
    public class ContentControl : UserControl
    {
        protected IndexModel model;

        /// <summary>
        /// While set, the tab cannot be left.
        /// </summary>
        internal bool blockTabChange;

        public virtual void Activate()
        {
        }

        public virtual void Deactivate(ref bool cancel)
        {
            if (blockTabChange)
                cancel = true;
        }

        public virtual void SetModel(IndexModel model)
        {
            this.model = model;
        }
    }
}
