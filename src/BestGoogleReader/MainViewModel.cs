using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;


namespace BestGoogleReader
{
    public class MainViewModel : INotifyPropertyChanged
    {
        public MainViewModel()
        {
            this.Items = new ObservableCollection<ItemViewModel>();
        }

        /// <summary>
        /// A collection for ItemViewModel objects.
        /// </summary>
        public ObservableCollection<ItemViewModel> Items { get; private set; }

        /// <summary>
        /// Setting the same value raises no PropertyChanged.
        /// </summary>
        private string _sampleProperty = "Sample Runtime Property Value";
        /// <summary>
        /// Sample ViewModel property; this property is used to demonstrate support for bindable properties within ViewModels.
        /// </summary>
        /// <returns></returns>
        public string SampleProperty
        {
            get
            {
                return _sampleProperty;
            }
            set
            {
                if (value != _sampleProperty)
                {
                    _sampleProperty = value;
                    NotifyPropertyChanged("SampleProperty");
                }
            }
        }

        /// <summary>
        /// Sample property that indicates if the app is loaded (you can use this in the app to setup/tear down state on launch and deactivated events)
        /// </summary>
        /// <returns></returns>
        public bool IsDataLoaded
        {
            get;
            private set;
        }

        /// <summary>
        /// Marks the data as loaded.
        /// </summary>
        public void LoadData()
        {

            // Only sets the flag; Items stays as it is.
            this.IsDataLoaded = true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            // The handler is copied first so an unsubscribe on another thread between the test and
            // the call cannot give a null call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
