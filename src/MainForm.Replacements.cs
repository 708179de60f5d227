/*
 * Keeps an ordered list of regex replacement rules in the settings and mirrors it one-to-one, by
 * position, in a list view of items that each wrap a rule. It also handles removing ignored
 * prefixes, the filter mode choices and the bad-word list. PopulateControls fills the controls and
 * wires the handlers. Every edit to the rules saves the settings and then calls ApplyRules, which
 * redraws the preview by running the enabled rules over the input text. selectedEntry and
 * isKeyHandling are shared across the handlers.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Serilog;

public partial class MainForm : Form
{
	private void OnRemovePrefix(object sender,EventArgs e)
	{
		if(prefixesListBox.SelectedIndex<0)
		{
			return;
		}
		// A selected item that is not a string becomes null here and is ignored.
		string url = prefixesListBox.SelectedItem as string;
		if(string.IsNullOrEmpty(url))
		{
			return;
		}
		// The list box and the settings list are both removed by value, so the two stay in step
		// with each other.
		prefixesListBox.Items.Remove(url);
		settings.ignorePrefixes.Remove(url);
		settings.Save();
		prefixesListBox.SelectedItem=null;
	}

	private void OnFilterModeChanged(object sender,EventArgs e)
	{
		// The combo index is cast straight to UrlFilterMode, so the combo entries must follow the
		// enum's order.
		settings.UrlFilter=(UrlFilterMode)((ComboBox)sender).SelectedIndex;
		settings.Save();
	}

	private void PopulateControls()
	{
		List<ListViewItem> items = new List<ListViewItem>();
		foreach (ReplacementRule rule in settings.replacements)
		{
			items.Add(new ReplaceRuleListItem(rule));
		}
		// The combo index is taken directly as the enum value, so the combo entries must keep the
		// enum's order. The same applies when reading it back in
		// comboBadWordFilter_SelectedIndexChanged.
		filterModeComboBox.SelectedIndex=(int)settings.BadWordFilter;
		badWordsListBox.Items.Clear();
		foreach (string word in settings.badWords)
		{
			badWordsListBox.Items.Add(word);
		}
		entryListView.ItemSelectionChanged+=OnEntrySelected;
		entryListView.KeyDown+=OnEntryListKeyDown;
		matchTextBox.TextChanged+=OnMatchTextChanged;
		replacementTextBox.TextChanged+=OnReplacementTextChanged;
		inputTextBox.TextChanged+=OnInputTextChanged;
		deleteRuleButton.Click+=OnDeleteRuleClick;
		addRuleButton.Click+=OnAddRuleClick;
		updateRuleButton.Click+=OnUpdateRuleClick;
		filterModeComboBox.SelectedIndexChanged+=comboBadWordFilter_SelectedIndexChanged;
		deleteWordButton.Click+=deleteWordButton_Click;
		addWordButton.Click+=addWordButton_Click;
		textBoxWord.TextChanged+=OnFilterTextChanged;
		badWordsListBox.SelectedIndexChanged+=badWordsListBox_SelectedIndexChanged;
		entryListView.Items.Clear();
		entryListView.Items.AddRange(items.ToArray());
		ApplyRules();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnEntrySelected(object sender, ListViewItemSelectionChangedEventArgs e)
	{
		// Only a single selection loads the editor; no selection or several selected items disable
		// update and delete.
		if(entryListView.SelectedItems.Count==1)
		{
			ReplaceRuleListItem item = entryListView.SelectedItems[0] as ReplaceRuleListItem;
			if(item==null)
			{
				throw new Exception("uhh-oh...");
			}
			enabledCheckBox2.Checked=item.Rule.Enabled;
			matchTextBox.Text=item.Rule.Replace;
			replacementTextBox.Text=item.Rule.With;
			// UpdateRuleButtons reads this field to decide whether updating is allowed.
			selectedEntry=item;
			updateRuleButton.Enabled=true;
			deleteRuleButton.Enabled=true;
			errorLabel.Visible=false;
		}
		else
		{
			updateRuleButton.Enabled=false;
			errorLabel.Visible=false;
			selectedEntry=null;
			deleteRuleButton.Enabled=false;
		}
	}

	private void OnEntryListKeyDown(object sender, KeyEventArgs e)
	{
		if(isKeyHandling)
		{
			return;
		}
		if(entryListView.SelectedItems.Count!=1)
		{
			return;
		}
		// Set before any move so list-view events raised while items are removed and reinserted
		// cannot re-enter this handler.
		isKeyHandling=true;
		if(e.Control)
		{
			ReplaceRuleListItem item = entryListView.SelectedItems[0] as ReplaceRuleListItem;
			if(item==null)
			{
				isKeyHandling=false;
				return;
			}
			// The list view index is used as the index into settings.replacements as well, which
			// relies on both lists having the same order. For rules [A,B,C], Ctrl+Up on C (index
			// 2) removes at 2 and inserts at 1, giving [A,C,B] in both lists.
			int index = item.Index;
			bool canMoveUp = index>0;
			bool canMoveDown = index<entryListView.Items.Count-1;
			Keys key = e.KeyCode;
			if(key==Keys.Up)
			{
				if(canMoveUp)
				{
					entryListView.Items.RemoveAt(index);
					entryListView.Items.Insert(index-1,item);
					settings.replacements.RemoveAt(index);
					settings.replacements.Insert(index-1,item.Rule);
					settings.Save();
					// Moving a rule changes the order in which rules run, so the preview is
					// rebuilt.
					ApplyRules();
					item.Selected=true;
					e.Handled=true;
				}
			}
			else if(key==Keys.Down)
			{
				if(canMoveDown)
				{
					entryListView.Items.RemoveAt(index);
					entryListView.Items.Insert(index+1,item);
					settings.replacements.RemoveAt(index);
					settings.replacements.Insert(index+1,item.Rule);
					settings.Save();
					ApplyRules();
					item.Selected=true;
					e.Handled=true;
				}
			}
		}
		isKeyHandling=false;
	}

	private void OnMatchTextChanged(object sender, EventArgs e)
	{
		UpdateRuleButtons();
	}

	private void OnReplacementTextChanged(object sender, EventArgs e)
	{
		UpdateRuleButtons();
	}

	private void UpdateRuleButtons()
	{
		addRuleButton.Enabled=!string.IsNullOrEmpty(matchTextBox.Text);
		// Updating needs both a selected rule and a non-empty pattern.
		updateRuleButton.Enabled=selectedEntry!=null && addRuleButton.Enabled;
	}

	private void OnAddRuleClick(object sender, EventArgs e)
	{
		errorLabel.Visible=false;
		ReplacementRule rule;
		try
		{
			// The Regex is built only to check the pattern. An invalid pattern throws
			// ArgumentException, its message is shown, and nothing is saved.
			new Regex(matchTextBox.Text);
		}
		catch (ArgumentException ex)
		{
			errorLabel.Text=ex.Message;
			errorLabel.Visible=true;
			return;
		}
		rule = new ReplacementRule(matchTextBox.Text,replacementTextBox.Text,enabledCheckBox2.Checked);
		// The rule is appended to the end of both the settings and the list view, which keeps
		// their positions aligned.
		settings.replacements.Add(rule);
		settings.Save();
		entryListView.Items.Add(new ReplaceRuleListItem(rule));
		// Clearing the text raises TextChanged, and UpdateRuleButtons then disables the add
		// button.
		matchTextBox.Text=string.Empty;
		replacementTextBox.Text=string.Empty;
		entryListView.SelectedItems.Clear();
		ApplyRules();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnDeleteRuleClick(object sender, EventArgs e)
	{
		if(entryListView.SelectedItems.Count!=1)
		{
			return;
		}
		ReplaceRuleListItem item = entryListView.SelectedItems[0] as ReplaceRuleListItem;
		if(item==null)
		{
			throw new Exception("Failed to remove trigger");
		}
		entryListView.Items.RemoveAt(item.Index);
		// Removing the list item by its index and the rule as an object drops the same entry from
		// both lists.
		settings.replacements.Remove(item.Rule);
		settings.Save();
		ApplyRules();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnUpdateRuleClick(object sender, EventArgs e)
	{
		errorLabel.Visible=false;
		if(entryListView.SelectedItems.Count!=1)
		{
			return;
		}
		ReplaceRuleListItem item = entryListView.SelectedItems[0] as ReplaceRuleListItem;
		if(item==null)
		{
			throw new Exception("Selected item is not a rule.");
		}
		try
		{
			new Regex(matchTextBox.Text);
		}
		catch (ArgumentException ex)
		{
			errorLabel.Text=ex.Message;
			errorLabel.Visible=true;
			return;
		}
		// The rule object shared with the list item is edited in place, so no new entry is
		// created.
		item.Rule.Enabled=enabledCheckBox2.Checked;
		item.Rule.Replace=matchTextBox.Text;
		item.Rule.With=replacementTextBox.Text;
		settings.Save();
		ApplyRules();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void ApplyRules()
	{
		string text = inputTextBox.Text;
		if(string.IsNullOrEmpty(text))
		{
			previewTextBox.Text=string.Empty;
			return;
		}
		// Each enabled rule runs on the output of the one before it. For input "cat", with "c"→"b"
		// followed by "b"→"h", the result is "hat".
		foreach (ReplacementRule rule in settings.replacements)
		{
			if(!rule.Enabled)
			{
				continue;
			}
			try
			{
				text=Regex.Replace(text,rule.Replace,rule.With);
			}
			catch (ArgumentException ex)
			{
				// A bad pattern is logged and skipped, and the rules after it still run.
				Log.Warning("Invalid pattern " + rule.Replace + ": " + ex.Message);
			}
		}
		previewTextBox.Text=text;
	}

	private void OnInputTextChanged(object sender, EventArgs e)
	{
		ApplyRules();
	}

	private void OnFilterTextChanged(object sender, EventArgs e)
	{
		// Adding a word is allowed only when the word box is not empty.
		addWordButton.Enabled=!string.IsNullOrEmpty(textBoxWord.Text);
	}
}
