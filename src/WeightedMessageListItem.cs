using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.CompilerServices;

/// <summary>
/// List row for a weighted chat filter: weight, enabled flag, and filter text.
/// </summary>
public class WeightedMessageListItem
    : ListViewItem
{
    private readonly WeightedMessage _filter;

    public WeightedMessage Filter => _filter;

    public WeightedMessageListItem(WeightedMessage filter)
    {
        _filter = filter;
        Tag = filter;
        Text = filter.Weight.ToString();
        SubItems.Add(filter.Enabled ? "True" : "False");
        SubItems.Add(filter.String);
        filter.PropertyChanged += OnPropertyChanged;
    }

    public void DetachFilter()
    {
        // Removes the handler from the filter so the filter stops calling into a row that has been
        // discarded.
        Filter.PropertyChanged -= OnPropertyChanged;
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

                    SubItems[0].Text = _filter.Weight.ToString();
                    SubItems[1].Text = _filter.Enabled ? "True" : "False";
                    SubItems[2].Text = _filter.String;
                    break;
                }
        }
    }
}
