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
		speechEngine.SupportedVoiceTypes.ForEach( handler.DisableVoice );
		enabledEnginesListBox.DataSource = enabledVoiceTypes;
		}

	/// <summary>
	/// This happens, when a Voice has changed state.
	/// It may start to speak or is finished with speaking
	/// </summary>
	private void OnStateChanged ( object sender, State state ) => SetTTSButtonInfo( state );

	private void AddToQueueList ( object sender, SpeechRequest request )
		{
		var handler = new QueueAddClosure();
		handler.Owner = this;
		handler.Item = request;
		// Invoke blocks the raising thread until the UI thread has added the request.
		Invoke( new Action( handler.AddToQueue ) );
		}

	[MethodImpl( MethodImplOptions.NoInlining )]
	private void LogVoiceMessage ( object sender, SpeechRequest request ) =>
		AddLogEntry( "Voice", "Speaking: " + request.ToString() );

	private void AddToSpokenHistory ( object sender, SpeechRequest request )
		{
		var builder = new SpokenHistoryClosure();
		builder.Owner = this;
		builder.Item = request;
		Invoke( new Action( builder.AddToHistory ) );
		}

	[MethodImpl( MethodImplOptions.NoInlining )]
	private void LogMessage ( object sender, string message ) => AddLogEntry( "ShowMessageBox", message );

	[MethodImpl( MethodImplOptions.NoInlining )]
	private void SaveVoiceAudio ( SpeechRequest request )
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
		var name = request.Metadata?.GetType().Name.Replace( "Event", "" ).ToLower();
		if ( name == null )
			name = "Anonymous";

		// e.g  `20211231_#Sender_@Receiver_Message~Variant`
		var fileName = Path.Combine( settings.AudioFolder, string.Format( "{0}_#{1}_@{2}_{3}~{4}",
			DateTime.Now.ToString( "yyyyMMdd" ), name, request.VoiceName, request.RequestId, request.Provider ) );

		// These replacements only match when the lower-cased type name equals the searched text,
		// so the type part is swapped for the user name or context id.
		var sender = request.Metadata;
		if ( sender is VoiceAssignment chatSource )
			fileName = fileName.Replace( "voiceassignment", chatSource.User.Name );
		else if ( sender is AlertContext context )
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
		var provider = new BufferedWaveProvider( request.OutputFormat );
		// The buffer is sized to exactly one message, so all samples fit and AddSamples never
		// drops data.
		provider.BufferLength = request.AudioData.Length;
		// With ReadFully off, reads stop once the buffer is drained, which lets CreateWaveFile
		// finish instead of writing silence forever.
		provider.ReadFully = false;
		provider.AddSamples( request.AudioData, 0, request.AudioData.Length );

		// Save .wav file
		WaveFileWriter.CreateWaveFile( fileName + ".wav", provider );

		// Clearing the audio after saving frees the buffer; later code that reads Buffer or
		// WaveFormat on this same args object will see null.
		request.AudioData = null;
		request.OutputFormat = null;
		}

	private void RemoveFromQueueList ( object sender, SpeechRequest request )
		{
		var remover = new QueueRemoveClosure();
		remover.Owner = this;
		remover.Node = request;
		Invoke( new Action( remover.RemoveFromQueue ) );
		}

	/// <summary>
	/// Adds a log entry
	/// </summary>
	private void LogPair ( object sender, Tuple<string, string> entry ) => AddLogEntry( entry.Item1, entry.Item2 );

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
		logEntries.Add( new EventRecord( title, message, mBoxStyle ) );
		}

	[MethodImpl( MethodImplOptions.NoInlining )]
	private void OnIgnoredClick ( object sender, EventArgs e )
		{
		// Wir gehen mal vom null fall aus
		if ( !( listContextMenu.Tag is Viewer ourTag ) )
			throw new Exception( "`Tag` is not of Type `VoicesCtrlLeft`" );

		// The menu item shows the current state, so passing its negation toggles it.
		viewerCache.SetIgnored( ourTag, !ignoredMenuItem.Checked );
		}

	[MethodImpl( MethodImplOptions.NoInlining )]
	private void OnRegularClick ( object sender, EventArgs e )
		{
		if ( !( listContextMenu.Tag is Viewer ourTag ) )
			throw new Exception( "`Tag` is not of Type `VoicesCtrlLeft`" );

		// Negating the checked state toggles the regular flag of the tagged viewer.
		viewerCache.TrySetRegular( ourTag, !regularMenuItem.Checked );
		}

	[MethodImpl( MethodImplOptions.NoInlining )]
	private void OnForcedClick ( object sender, EventArgs e )
		{
		if ( !( listContextMenu.Tag is Viewer ourTag ) )
			throw new Exception( "`Tag` is not of Type `VoicesCtrlLeft`" );

		// Negating the checked state toggles forcing for the tagged viewer.
		viewerCache.TrySetForced( ourTag, !forcedMenuItem.Checked );
		}

	[MethodImpl( MethodImplOptions.NoInlining )]
	private void OnEditViewerClick ( object sender, EventArgs e )
		{
		if ( !( listContextMenu.Tag is Viewer ourTag ) )
			throw new Exception( "`Tag` is not of Type `VoicesCtrlLeft`" );

		var resolver = (VoiceSettingsFormResolver)serviceProvider.GetService( typeof( VoiceSettingsFormResolver ) );
		// The viewer list is refreshed only when the edit dialog reports a change.
		if ( resolver.GetVoiceSettingsForm().EditViewer( this, ourTag ) )
			RefreshViewers();
		}

	[MethodImpl( MethodImplOptions.NoInlining )]
	private void OnNicknameClick ( object sender, EventArgs e )
		{
		if ( !( listContextMenu.Tag is Viewer ourTag ) )
			throw new Exception( "`Tag` is not of Type `VoicesCtrlLeft`" );

		// A non-string result means the prompt was cancelled, and the nickname stays unchanged.
		if ( !( new InputDialog().Prompt( this, "Audio Save Folder", ourTag.Nickname ) is string nickname ) )
			return;

		viewerCache.SetNickname( ourTag, nickname );
		}

	[MethodImpl( MethodImplOptions.NoInlining )]
	private void OnResetNicknameClick ( object sender, EventArgs e )
		{
		if ( !( listContextMenu.Tag is Viewer ourTag ) )
			throw new Exception( "`Tag` is not of Type `VoicesCtrlLeft`" );

		// Null clears the nickname back to its default.
		viewerCache.SetNickname( ourTag, null );
		}

	#region Voices Control Right Buttons

	/// <summary>
	/// Give the selected viewer a new voice profile with the selected voice
	/// </summary>
	[MethodImpl( MethodImplOptions.NoInlining )]
	private void OnNewProfileClick ( object sender, EventArgs e )
		{
		// Voice actions need exactly one selected voice; none or several are ignored.
		if ( itemListView.SelectedItems.Count != 1 )
			return;

		if ( !( itemListView.SelectedItems[0] is VoiceRecordListItem voice ) )
			throw new InvalidOperationException( "The selected item is not a voice" );

		var user = GetSelectedViewer();

		// A fresh profile is always created, replacing any voice the viewer already had.
		var profile = profileRepository.AddProfile( "Voice of " + user.Name );
		profileRepository.AddVoice( profile, voice.Record.ToSettings() );

		user.Voice = profile.Id;
		}

	/// <summary>
	/// Add the selected voice to the voice profile of the selected viewer
	/// </summary>
	[MethodImpl( MethodImplOptions.NoInlining )]
	private void OnAddToProfileClick ( object sender, EventArgs e )
		{
		if ( itemListView.SelectedItems.Count != 1 )
			return;

		if ( !( itemListView.SelectedItems[0] is VoiceRecordListItem voice ) )
			throw new InvalidOperationException( "The selected item is not a voice" );

		var user = GetSelectedViewer();
		// An existing profile gets the voice added; otherwise one is created as in
		// OnNewProfileClick.
		if ( user.Voice.HasValue )
			{
			profileRepository.AddVoiceById( user.Voice, voice.Record.ToSettings() );
			return;
			}

		var profile = profileRepository.AddProfile( "Voice of " + user.Name );
		profileRepository.AddVoice( profile, voice.Record.ToSettings() );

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
	/// <param name="e">Mouse Info</param>
	private void OnPastVoicesMouseUp ( object sender, MouseEventArgs e )
		{
		// Not allowed?
		if ( e.Button != MouseButtons.Right )
			return;

		// Find out the clicked item
		var info = itemListView.HitTest( e.X, e.Y );

		var user = GetSelectedViewer();

		// Item-specific entries are hidden first and shown again only when a voice was hit.
		addToProfileMenuItem.Visible = false;
		newProfileMenuItem.Visible = false;
		menuSeparator.Visible = false;

		var pastVoices = pastVoiceStore.GetPastVoicesCountFor( user );
		// Shown only when the viewer has at least one past voice.
		clearPastMenuItem.Visible = pastVoices > 0;

		// Get the item in question
		if ( info.Item is VoiceRecordListItem voice )
			{
			// The clicked voice is stored on the menu so its handlers know their target.
			listViewContextMenu.Tag = voice;
			addToProfileMenuItem.Visible = true;
			newProfileMenuItem.Visible = true;
			menuSeparator.Visible = true;
			clearPastMenuItem.Enabled = true;
			}

		listViewContextMenu.Show( Cursor.Position );
		}

	#endregion

	private void OnReplayItemClick ( object sender, MouseEventArgs e )
		{
		// An entry keeps the request it was spoken as.
		var item = ( spokenHistoryListBox.SelectedItem as VoiceAssignment )?.Args ?? ( spokenHistoryListBox.SelectedItem as CompanionSpeechRequest )?.Source;
		if ( item == null )
			return;

		speechEngine.EnqueueSpeech( item );
		}
	}
