using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.CompilerServices;

/// <summary>
/// List row for a weighted chat message: weight, enabled flag, and message text.
/// </summary>
public class WeightedMessageListItem
    : ListViewItem
{
    private readonly WeightedMessage _message;

    public WeightedMessage Message => _message;

    public WeightedMessageListItem(WeightedMessage message)
    {
        _message = message;
        Tag = message;
        Text = message.Weight.ToString();
        SubItems.Add(message.Enabled ? "True" : "False");
        SubItems.Add(message.String);
        message.PropertyChanged += OnPropertyChanged;
    }

    public void DetachMessage()
    {
        // Removes the handler from the message so the message stops calling into a row that has been
        // discarded.
        Message.PropertyChanged -= OnPropertyChanged;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            default:
                {
                    // Sub-items are updated on the list's thread; calls from other threads post
                    // themselves there first.
                    if (ListView.InvokeRequired)
                    {
                        ListView.BeginInvoke(new Action(() => { OnPropertyChanged(sender, e); }));
                        return;
                    }

                    SubItems[0].Text = _message.Weight.ToString();
                    SubItems[1].Text = _message.Enabled ? "True" : "False";
                    SubItems[2].Text = _message.String;
                    break;
                }
        }
    }
}
