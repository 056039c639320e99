/*
 * Holds the state a chat contact list binds to: a connection status text and color plus an
 * observable collection of contact items. Both status setters raise PropertyChanged under their
 * own property names; Items starts empty and notifies views of adds and removals itself.
 */
using ZenlaTix.Util;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace ZenlaTix.ViewModel
{
    public class ChatContactoListViewModel : INotifyPropertyChanged
    {
        private Color _ConexionColor { get; set; }
        private string _ConexionTexto { get; set; }

        public string ConexionTexto
        {
            get { return _ConexionTexto; }
            set
            {
                _ConexionTexto = value;
                OnPropertyChanged();
            }
        }

        public Color ConexionColor
        {
            get { return _ConexionColor; }
            set
            {
                _ConexionColor = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Replacing the collection through this setter raises no PropertyChanged, so views see
        /// only changes made to the existing instance.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<ChatContactoViewItem> Items { get; set; }

        public ChatContactoListViewModel()
        {
            Items = new System.Collections.ObjectModel.ObservableCollection<ChatContactoViewItem>();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

    }



}
