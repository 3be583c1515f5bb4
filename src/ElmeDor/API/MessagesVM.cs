/*
 * Holds a bindable list of message strings: replacing the whole collection raises PropertyChanged,
 * while single additions go through MessagesAdd and are reported by the ObservableCollection's own
 * change events.
 */
using ElmeDor;
using Avalonia.Media.Imaging;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ElmeDor.API;

internal class MessagesVM : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;
    public void OnPropertyChanged([CallerMemberName] string prop = "") =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));

    private ObservableCollection<string> messages = new ObservableCollection<string>();
    public ObservableCollection<string> Messages
    {
        get => messages;
        // Replacing the collection raises a change for Messages so bindings re-read it and follow
        // the new instance.
        set
        {
            messages = value;
            OnPropertyChanged();
        }
    }

    public MessagesVM()
    {
        Messages = new ObservableCollection<string>();
    }

    public void MessagesAdd(string message)
    {
        Messages.Add(message);
    }
}
