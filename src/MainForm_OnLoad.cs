using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

using NAudio.Wave;

using Serilog;

using Speaker.Enums;

using File = System.IO.File;

public partial class MainForm
	{
	private void InitializeVoices ( object sender, EventArgs e )
		{
		var handler = new ControlEnableHandler();
		handler.Owner = this;
		handler.Sender = sender;
		handler.EventData = e;

		// Events may come from a background thread; the handler is built first so the marshalled
		// call carries the same sender and args.
		if ( InvokeRequired )
			{
			Invoke( new Action( handler.InvokeHandler ) );
			return;
			}

		// Every supported voice type starts disabled before the history list is bound.
		changeNotifier.SupportedVoiceTypes.ForEach( handler.DisableVoice );
		historyListBox.DataSource = voiceTypes;
		}

	/// <summary>
	/// This happens, when a Voice has changed state.
	/// It may start to speak or is finished with speaking
	/// </summary>
	private void OnStateChanged ( object b, State x ) => SetTTSButtonInfo( x );

	private void ApplyVoiceOnUi ( object b, SpeechRequest x )
		{
		var handler = new ListAddHandler();
		handler.Owner = this;
		handler.Item = x;
		// Invoke blocks the raising thread until the UI thread has added the node.
		Invoke( new Action( handler.AddNodeToList ) );
		}

	[MethodImpl( MethodImplOptions.NoInlining )]
	private void LogVoiceMessage ( object b, SpeechRequest x ) =>
		AddLogEntry( "Voice", "Speaking: " + x.ToString() );

	private void ShowVoiceDetails ( object b, SpeechRequest x )
		{
		var builder = new TreeNodeBuilder();
		builder.Owner = this;
		builder.Item = x;
		Invoke( new Action( builder.AddNodeToTree ) );
		}

	[MethodImpl( MethodImplOptions.NoInlining )]
	private void LogMessage ( object b, string x ) => AddLogEntry( "ShowMessageBox", x );

	[MethodImpl( MethodImplOptions.NoInlining )]
	private void SaveVoiceAudio ( SpeechRequest x )
		{
		// Save audio to local directory if 'AppConfig.SaveAudio' is enabled
		if ( !settings.SaveAudio )
			return;

		// An empty or whitespace folder skips saving instead of writing next to the working
		// directory.
		if ( string.IsNullOrWhiteSpace( settings.AudioFolder ) )
			return;

		// Get (Base) Path
		Directory.CreateDirectory( settings.AudioFolder );

		// Sender type name with "Event" removed and lower-cased; a null sender gives null here and
		// falls back to "Anonymous".
		var name = x.Metadata?.GetType().Name.Replace( "Event", "" ).ToLower();
		if ( name == null )
			name = "Anonymous";

		// e.g  `20211231_#Sender_@Receiver_Message~Variant`
		var fileName = Path.Combine( settings.AudioFolder, string.Format( "{0}_#{1}_@{2}_{3}~{4}",
			DateTime.Now.ToString( "yyyyMMdd" ), name, x.VoiceName, x.RequestId, x.Provider ) );

		// These replacements only match when the lower-cased type name equals the searched text,
		// so the type part is swapped for the user name or context id.
		var sender = x.Metadata;
		if ( sender is VoiceAssignment chatSource )
			fileName = fileName.Replace( "voiceassignment", chatSource.User.Name );
		else if ( sender is LogContext context )
			fileName = fileName.Replace( "logcontext", context.Id.ToString() );

		// If the File exists, get a new file Name
		if ( File.Exists( fileName + ".wav" ) )
			{
			// When the plain name is taken, tries " (1)", " (2)" and so on, keeping the first name
			// with no existing .wav, so an earlier recording is never overwritten.
			var index = 1;
			var candidate = string.Format( "{0} ({1})", fileName, index );
			while ( File.Exists( candidate + ".wav" ) )
				{
				index++;
				candidate = string.Format( "{0} ({1})", fileName, index );
				}
			fileName = candidate;
			}

		// 1) Buffer
		var provider = new BufferedWaveProvider( x.OutputFormat );
		// The buffer is sized to exactly one message, so all samples fit and AddSamples never
		// drops data.
		provider.BufferLength = x.AudioData.Length;
		// With ReadFully off, reads stop once the buffer is drained, which lets CreateWaveFile
		// finish instead of writing silence forever.
		provider.ReadFully = false;
		provider.AddSamples( x.AudioData, 0, x.AudioData.Length );

		// Save .wav file
		WaveFileWriter.CreateWaveFile( fileName + ".wav", provider );

		// Clearing the audio after saving frees the buffer; later code that reads Buffer or
		// WaveFormat on this same args object will see null.
		x.AudioData = null;
		x.OutputFormat = null;
		}

	private void UpdateVoiceStatus ( object b, SpeechRequest x )
		{
		var remover = new NodeRemover();
		remover.Owner = this;
		remover.Node = x;
		Invoke( new Action( remover.RemoveNode ) );
		}

	/// <summary>
	/// Adds a log entry
	/// </summary>
	private void LogPair ( object b, Tuple<string, string> x ) => AddLogEntry( x.Item1, x.Item2 );

	/// <summary>
	/// Logs the message and adds it to the entries
	/// </summary>
	/// <param name="title"></param>
	/// <param name="message"></param>
	[MethodImpl( MethodImplOptions.NoInlining )]
	private void AddLogEntry ( string title, string message, EventDetails mBoxStyle = null )
		{
		Log.Information( "{Title}: {Message}", title, message );

		// Every entry goes to both the Serilog log and the in-memory list, in that order.
		voiceItems.Add( new EventRecord( title, message, mBoxStyle ) );
		}

	[MethodImpl( MethodImplOptions.NoInlining )]
	private void OnActivateClick ( object b, EventArgs x )
		{
		// Wir gehen mal vom null fall aus
		if ( !( listContextMenu.Tag is Viewer ourTag ) )
			throw new Exception( "`Tag` is not of Type `VoicesCtrlLeft`" );

		// The menu item shows the current state, so passing its negation toggles it.
		deviceCatalog.SetIgnored( ourTag, !activateItem.Checked );
		}

	[MethodImpl( MethodImplOptions.NoInlining )]
	private void OnPlayClick ( object b, EventArgs x )
		{
		if ( !( listContextMenu.Tag is Viewer ourTag ) )
			throw new Exception( "`Tag` is not of Type `VoicesCtrlLeft`" );

		// Negating the checked state toggles playback for the tagged viewer.
		deviceCatalog.TrySetRegular( ourTag, !playItem.Checked );
		}

	[MethodImpl( MethodImplOptions.NoInlining )]
	private void OnRemoveClick ( object b, EventArgs x )
		{
		if ( !( listContextMenu.Tag is Viewer ourTag ) )
			throw new Exception( "`Tag` is not of Type `VoicesCtrlLeft`" );

		// Negating the checked state toggles forcing for the tagged viewer.
		deviceCatalog.TrySetForced( ourTag, !forcedMenuItem.Checked );
		}

	[MethodImpl( MethodImplOptions.NoInlining )]
	private void OnSelectionChanged ( object sender, EventArgs e )
		{
		if ( !( listContextMenu.Tag is Viewer ourTag ) )
			throw new Exception( "`Tag` is not of Type `VoicesCtrlLeft`" );

		var resolver = (VoiceSettingsFormResolver)serviceProvider.GetService( typeof( VoiceSettingsFormResolver ) );
		// The viewer list is refreshed only when the edit dialog reports a change.
		if ( resolver.GetVoiceSettingsForm().EditViewer( this, ourTag ) )
			RefreshViewers();
		}

	[MethodImpl( MethodImplOptions.NoInlining )]
	private void OnRenameVoice ( object sender, EventArgs e )
		{
		if ( !( listContextMenu.Tag is Viewer ourTag ) )
			throw new Exception( "`Tag` is not of Type `VoicesCtrlLeft`" );

		// A non-string result means the prompt was cancelled, and the nickname stays unchanged.
		if ( !( new InputDialog().Prompt( this, "Audio Save Folder", ourTag.Nickname ) is string nickname ) )
			return;

		deviceCatalog.SetNickname( ourTag, nickname );
		}

	[MethodImpl( MethodImplOptions.NoInlining )]
	private void OnResetNicknameClick ( object sender, EventArgs e )
		{
		if ( !( listContextMenu.Tag is Viewer ourTag ) )
			throw new Exception( "`Tag` is not of Type `VoicesCtrlLeft`" );

		// Null clears the nickname back to its default.
		deviceCatalog.SetNickname( ourTag, null );
		}

	#region Voices Control Right Buttons

	/// <summary>
	/// Give the selected viewer a new voice profile with the selected voice
	/// </summary>
	[MethodImpl( MethodImplOptions.NoInlining )]
	private void OnListViewItemChanged ( object sender, EventArgs e )
		{
		// Voice actions need exactly one selected voice; none or several are ignored.
		if ( itemListView.SelectedItems.Count != 1 )
			return;

		if ( !( itemListView.SelectedItems[0] is VoiceRecordListItem voice ) )
			throw new InvalidOperationException( "The selected item is not a voice" );

		var user = GetSelectedViewer();

		// A fresh profile is always created, replacing any voice the viewer already had.
		var profile = deviceRegistry.AddProfile( "Voice of " + user.Name );
		deviceRegistry.AddVoice( profile, voice.Record.ToSettings() );

		user.Voice = profile.Id;
		}

	/// <summary>
	/// Add the selected voice to the voice profile of the selected viewer
	/// </summary>
	[MethodImpl( MethodImplOptions.NoInlining )]
	private void SyncVoiceState ( object sender, EventArgs e )
		{
		if ( itemListView.SelectedItems.Count != 1 )
			return;

		if ( !( itemListView.SelectedItems[0] is VoiceRecordListItem voice ) )
			throw new InvalidOperationException( "The selected item is not a voice" );

		var user = GetSelectedViewer();
		// An existing profile gets the voice added; otherwise one is created as in
		// OnListViewItemChanged.
		if ( user.Voice.HasValue )
			{
			deviceRegistry.AddVoiceById( user.Voice, voice.Record.ToSettings() );
			return;
			}

		var profile = deviceRegistry.AddProfile( "Voice of " + user.Name );
		deviceRegistry.AddVoice( profile, voice.Record.ToSettings() );

		user.Voice = profile.Id;
		}

	/// <summary>
	/// Reset the past voices of the selected viewer
	/// </summary>
	[MethodImpl( MethodImplOptions.NoInlining )]
	private void OnClearPastClick ( object sender, EventArgs e )
		{
		if ( itemListView.SelectedItems.Count != 1 )
			return;

		if ( !( itemListView.SelectedItems[0] is VoiceRecordListItem ) )
			throw new InvalidOperationException( "The selected item is not a voice" );

		// reset by clearing the past voices
		pastVoiceStore.ClearPastVoicesFor( GetSelectedViewer() );

		// Both the selection and the items are cleared, so the list is empty until it is filled
		// again.
		itemListView.SelectedItems.Clear();
		itemListView.Items.Clear();
		}

	#endregion // Voices Control Right Buttons

	#region ListView

	/// <summary>
	/// Right click -> Opens Context Menu
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="x">Mouse Info</param>
	private void OnVoiceListMouseDown ( object sender, MouseEventArgs x )
		{
		// Not allowed?
		if ( x.Button != MouseButtons.Right )
			return;

		// Find out the clicked item
		var info = itemListView.HitTest( x.X, x.Y );

		var user = GetSelectedViewer();

		// Item-specific entries are hidden first and shown again only when a voice was hit.
		fileMenuItem.Visible = false;
		clearItem.Visible = false;
		menuSeparator.Visible = false;

		var pastVoices = pastVoiceStore.GetPastVoicesCountFor( user );
		// Shown only when the viewer has at least one past voice.
		_O020ZxVPiFO32HSidbmaeinBf0i.Visible = pastVoices > 0;

		// Get the item in question
		if ( info.Item is VoiceRecordListItem voice )
			{
			// The clicked voice is stored on the menu so its handlers know their target.
			listViewContextMenu.Tag = voice;
			fileMenuItem.Visible = true;
			clearItem.Visible = true;
			menuSeparator.Visible = true;
			_O020ZxVPiFO32HSidbmaeinBf0i.Enabled = true;
			}

		listViewContextMenu.Show( Cursor.Position );
		}

	#endregion

	private void OnReplayItemClick ( object sender, MouseEventArgs e )
		{
		// An entry keeps the request it was spoken as.
		var item = ( itemListBox2.SelectedItem as VoiceAssignment )?.Args ?? ( itemListBox2.SelectedItem as SpeechRequest2 )?.Source;
		if ( item == null )
			return;

		changeNotifier.EnqueueSpeech( item );
		}
	}
