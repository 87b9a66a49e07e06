/*
 * Base model whose string _id raises PropertyChanged named _id when its value actually changes.
 */
using System.ComponentModel;

namespace UserPlugins.Games.Models
{
    public class TelverixServerBaseModel : INotifyPropertyChanged
    {

        public TelverixServerBaseModel()
        {
        }

        public TelverixServerBaseModel(string id)
        {
            this._id = id;
        }

        private string __id;
        public string _id
        {
            get
            {
                return this.__id;
            }
            set
            {
                if (value != this.__id)
                {
                    this.__id = value;
                    // Only a real change notifies; assigning the same id does nothing.
                    this.NotifyPropertyChanged("_id");
                }
            }
        }


        #region INotifyPropertyChanged members

        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string propertyName)
        {
            // Copying the delegate first keeps a handler removed on another thread between the
            // check and the call from causing a call on null.
            var handlers = PropertyChanged;

            if (handlers != null)
            {
                handlers(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
