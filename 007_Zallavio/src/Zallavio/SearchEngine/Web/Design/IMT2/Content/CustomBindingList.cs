using System.ComponentModel;

namespace Zallavio.SearchEngine.Web.Design.IMT2.Content
{
    /// <summary>
    /// A BindingList whose ItemDeleted change is a ListChangedEventArgsItemDeleted, which carries
    /// the removed item.
    /// </summary>
    public class CustomBindingList<T> : BindingList<T>
    {
        protected override void RemoveItem(int index)
        {
            T item = this[index];
            bool raise = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            try
            {
                base.RemoveItem(index);
            }
            finally
            {
                RaiseListChangedEvents = raise;
            }
            if (raise)
                OnListChanged(new ListChangedEventArgsItemDeleted<T>(item, index));
        }
    }

    public class ListChangedEventArgsItemDeleted<T> : ListChangedEventArgs
    {
        public ListChangedEventArgsItemDeleted(T item, int index)
            : base(ListChangedType.ItemDeleted, index)
        {
            Item = item;
        }

        public T Item { get; private set; }
    }

    /// <summary>
    /// A property change that a handler can refuse: the setter that raised it then puts the old
    /// value back.
    /// </summary>
    public class CancellablePropertyChangedEventArgs : PropertyChangedEventArgs
    {
        public CancellablePropertyChangedEventArgs(string propertyName)
            : base(propertyName)
        {
        }

        public bool Cancelled { get; set; }
    }
}
