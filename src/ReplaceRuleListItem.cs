/*
 * Shows a ReplacementRule as a ListView row with three columns: the enabled flag as
 * "True"/"False", the Replace text and the With text. The constructor subscribes to the rule's
 * PropertyChanged, and every change rewrites all three cells. DetachRule removes that subscription
 * when the row is discarded.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

public class ReplaceRuleListItem
    : ListViewItem
{
    private readonly ReplacementRule _chatReplacement;

    public ReplacementRule Rule => _chatReplacement;

    public ReplaceRuleListItem(ReplacementRule rule)
    {
        _chatReplacement = rule;
        Tag = rule;
        Text = rule.Enabled ? "True" : "False";
        SubItems.Add(rule.Replace);
        SubItems.Add(rule.With);
        rule.PropertyChanged += OnPropChanged;
    }

    public void DetachRule()
    {
        Rule.PropertyChanged -= OnPropChanged;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnPropChanged(object sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            default:
                {
                    if (ListView.InvokeRequired)
                    {
                        // Re-posts the same handler to the ListView's thread and returns, so cells
                        // are written only on that thread.
                        ListView.BeginInvoke(new Action(() => { OnPropChanged(sender, e); }));
                        return;
                    }

                    SubItems[0].Text = _chatReplacement.Enabled ? "True" : "False";
                    SubItems[1].Text = _chatReplacement.Replace;
                    SubItems[2].Text = _chatReplacement.With;
                    break;
                }
        }
    }
}
