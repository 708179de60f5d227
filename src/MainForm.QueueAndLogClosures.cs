/*
 * Helper classes nested in MainForm each hold the owner form and some captured values, and run one
 * step of the speech queue or log display when invoked. AddNewNodes adds one tree node to the log
 * tree for each added event record. The queue classes add requests to messageQueue, move spoken
 * requests into spokenHistory with usage logging, and, on removal, write a log entry whose format
 * depends on the request's metadata type. The remaining classes forward settings, profile and
 * initialization events to MainForm handlers, or act as predicates that compare ids, names or
 * audio devices.
 */
using System ;
using System.Collections ;
using System.Collections.Specialized ;
using System.ComponentModel ;
using System.Drawing ;
using System.Runtime.CompilerServices ;
using System.Windows.Forms ;
using Speaker.Enums ;

public partial class MainForm : System.Windows.Forms.Form
{
    private sealed partial class CollectionChangeClosure
    {
        /// <summary>
        /// Only Add notifications are handled. Remove, Replace, Move and Reset return at once and
        /// leave the tree unchanged. Each new item must be an EventRecord, or the cast throws
        /// InvalidCastException.
        /// </summary>
        internal void AddNewNodes ( ) {
            System.Windows.Forms.TreeNode node ;
            System.Collections.IEnumerator enumerator ;
            System.IDisposable disposable ;
            if ( GetAction ( Args ) != NotifyCollectionChangedAction.Add ) {
                return ;
            }
            // The enumerator is walked by hand inside try/finally, as a foreach would do, so it is
            // still disposed when a cast or tree call throws partway through.
            enumerator = Enumerate ( GetNewItems ( Args ) ) ;
            try {
                while ( MoveNextItem ( enumerator ) )
                {
                    node = CreateNode ( ( ( EventRecord ) ReadCurrent ( enumerator ) ) . Description ) ;
                    AddNode ( GetNodes ( Owner . logTreeView ) , node ) ;
                    // EnsureVisible scrolls the tree, expanding parents if needed, so the newest
                    // entry stays in view.
                    ShowNode ( node ) ;
                    // Rows are striped by position. The count is read after the add, so nodes at
                    // odd positions get defaultBackColor and nodes at even positions keep their
                    // own BackColor. Example: with two nodes already present, the new node makes
                    // the count 3, and since 3 % 2 == 1 it gets defaultBackColor.
                    SetBackColor ( node , CountNodes ( GetNodes ( Owner . logTreeView ) ) % 2 == 1 ? defaultBackColor : GetBackColor ( node ) ) ;
                }
            }
            finally {
                disposable = enumerator as System.IDisposable ;
                if ( disposable != null ) {
                    DisposeItem ( disposable ) ;
                }
            }
        }

        /// <summary>
        /// This helper and the static ones after it each wrap one member access and add no checks,
        /// so a null argument throws NullReferenceException.
        /// </summary>
        internal static System.Collections.Specialized.NotifyCollectionChangedAction GetAction (
        System.Collections.Specialized.NotifyCollectionChangedEventArgs args ) {
            return args.Action ;
        }

        internal static System.Collections.IList GetNewItems (
        System.Collections.Specialized.NotifyCollectionChangedEventArgs args ) {
            // NewItems is null for Remove and Reset notifications, which is why AddNewNodes checks
            // the action before calling this.
            return args.NewItems ;
        }

        internal static System.Collections.IEnumerator Enumerate ( System.Collections.IEnumerable items ) {
            return items.GetEnumerator ( ) ;
        }

        internal static object ReadCurrent ( System.Collections.IEnumerator enumerator ) {
            return enumerator.Current ;
        }

        internal static System.Windows.Forms.TreeNode CreateNode ( string text ) {
            return new System.Windows.Forms.TreeNode ( text ) ;
        }

        internal static System.Windows.Forms.TreeNodeCollection GetNodes (
        System.Windows.Forms.TreeView tree ) {
            return tree.Nodes ;
        }

        internal static int CountNodes ( System.Windows.Forms.TreeNodeCollection nodes ) {
            return nodes.Count ;
        }

        internal static System.Drawing.Color GetBackColor ( System.Windows.Forms.TreeNode node ) {
            return node.BackColor ;
        }

        internal static void SetBackColor ( System.Windows.Forms.TreeNode node , System.Drawing.Color color ) {
            node.BackColor = color ;
        }

        internal static int AddNode ( System.Windows.Forms.TreeNodeCollection nodes , System.Windows.Forms.TreeNode node ) {
            // The returned index is ignored by AddNewNodes.
            return nodes.Add ( node ) ;
        }

        internal static void ShowNode ( System.Windows.Forms.TreeNode node ) {
            node.EnsureVisible ( ) ;
        }

        internal static bool MoveNextItem ( System.Collections.IEnumerator enumerator ) {
            return enumerator.MoveNext ( ) ;
        }

        internal static void DisposeItem ( System.IDisposable disposable ) {
            disposable.Dispose ( ) ;
        }
    }

    /// <summary>
    /// Sender and ChangedArgs are kept so that a settings change can be passed to
    /// OnSettingsPropertyChanged later. MatchesIgnoredVoice is a predicate that picks the choice
    /// whose Id equals the current IgnoredVoicesProfile.
    /// </summary>
    private sealed class PropertyChangedHandler
    {
        public MainForm Owner ;

        public object Sender ;

        public System.ComponentModel.PropertyChangedEventArgs ChangedArgs ;

        internal void RaisePropertyChanged ( ) {
            Owner
            .OnSettingsPropertyChanged ( Sender , ChangedArgs ) ;
        }

        internal bool MatchesIgnoredVoice ( IgnoreProfileItem choice ) {
            // settings is read each time this is called, so the match follows the current setting
            // and not its value when the object was created.
            return Owner . settings . IgnoredVoicesProfile == choice . Id ;
        }
    }

    private sealed class RefreshContext
    {
        public System.Nullable<System.Guid> VoiceId ;

        internal bool HasSameVoice ( VoiceProfileSnapshot snapshot ) {
            // A lifted nullable comparison is used here, so a null VoiceId never equals a non-null
            // device value.
            return VoiceId == snapshot . AudioDevice ;
        }
    }

    /// <summary>
    /// Sender and EventData must be set before InvokeHandler passes them to InitializeVoices.
    /// </summary>
    private sealed class ControlEnableHandler
    {
        public MainForm Owner ;

        public object Sender ;

        public System.EventArgs EventData ;

        internal void InvokeHandler ( ) {
            Owner
            .InitializeVoices ( Sender , EventData ) ;
        }

        internal void DisableVoice ( VoiceType voiceType ) {
            // The voice type is recorded as disabled before its button is disabled. The button is
            // looked up by the same key in engineButtons.
            Owner
            .enabledVoiceTypes . Add ( voiceType ) ;
            SetControlEnabled ( Owner
            .engineButtons [ voiceType ] , false ) ;
        }

        internal static void SetControlEnabled ( System.Windows.Forms.Control control , bool enabled ) {
            control.Enabled = enabled ;
        }
    }

    private sealed class QueueAddClosure
    {
        public MainForm Owner ;

        public SpeechRequest Item ;

        internal void AddToQueue ( ) {
            // Requests enter messageQueue in the order in which these closures run.
            Owner
            .messageQueue . Add ( Item ) ;
        }
    }

    private sealed class SpokenHistoryClosure
    {
        public MainForm Owner ;

        public SpeechRequest Item ;

        /// <summary>
        /// Audio is saved first. The request is then recorded in spokenHistory according to its
        /// metadata type, and usage is logged last.
        /// </summary>
        internal void AddToHistory ( ) {
            CompanionSpeechRequest speechRequest ;
            Owner
            .SaveVoiceAudio ( Item ) ;
            // userId stays empty unless the metadata is a VoiceAssignment, so companion requests
            // and any other metadata are logged with an empty user id.
            string userId = string.Empty ;
            VoiceAssignment assignment = GetItem ( Item ) as VoiceAssignment ;
            if ( assignment != null ) {
                userId = assignment . User . Id ;
                // Args is set before the entry joins spokenHistory, so a pending entry never
                // lacks its originating event.
                assignment . Args = Item ;
                Owner
                .spokenHistory . Add ( assignment ) ;
            }
            else {
                // Only VoiceAssignment or CompanionSpeechRequest metadata reaches spokenHistory.
                // Any other type, or null metadata, is skipped here.
                speechRequest = GetItem ( Item ) as CompanionSpeechRequest ;
                if ( speechRequest != null ) {
                    // Source is linked before the add, in the same way Args is set in the branch
                    // above.
                    speechRequest . Source = Item ;
                    Owner
                    .spokenHistory . Add ( speechRequest ) ;
                }
            }
            // This runs for every item, whatever its metadata type, including items that were not
            // added to history.
            Owner . usageTracker
            . LogUsage ( userId , Item ) ;
        }

        internal static object GetItem ( SpeechRequest request ) {
            return request.Metadata ;
        }
    }

    private sealed class QueueRemoveClosure
    {
        public MainForm Owner ;

        public SpeechRequest Node ;

        [ MethodImpl ( MethodImplOptions . NoInlining ) ]
        internal void RemoveFromQueue ( ) {
            VoiceAssignment assignment ;
            AlertContext logContext ;
            CompanionSpeechRequest speechRequest ;
            // Selection is cleared first, so the list box has nothing selected once the request is
            // removed.
            ClearSelection ( Owner . queueListBox ) ;
            Owner
            .messageQueue . Remove ( Node ) ;
            // The metadata type picks the log format. VoiceAssignment is tried first, then
            // AlertContext, then CompanionSpeechRequest. The first match logs and returns. Any
            // other metadata removes the request without writing a log entry.
            assignment = GetNodeItem ( Node ) as VoiceAssignment ;
            if ( assignment != null ) {
                // The format gets seven arguments here but six in the AlertContext branch below,
                // which has no voice name. Each format string must match its own count, or
                // string.Format throws.
                Owner . AddLogEntry ( Module . q < string > ( 1285788472 ) ,
                FormatMessage ( Module . r < string > ( 1094559034 ) , new object [ ]
                {
                    GetKey ( Node ) ,
                    GetRate ( Node ) ,
                    GetVolume ( Node ) ,
                    GetPitch ( Node ) ,
                    IsActive ( Node ) ? Module . t < string > ( 1881670173 ) : string . Empty ,
                    assignment . User . Display ,
                    assignment . Message
                } ) ,
                assignment ) ;
                return ;
            }
            // The alert entry carries the context's Message and the five request values, but no
            // user display name.
            logContext = GetNodeItem ( Node ) as AlertContext ;
            if ( logContext != null ) {
                Owner . AddLogEntry ( Module . r < string > ( - 1638714972 ) ,
                FormatMessage ( Module . p < string > ( - 77806582 ) , new object [ ]
                {
                    GetKey ( Node ) ,
                    GetRate ( Node ) ,
                    GetVolume ( Node ) ,
                    GetPitch ( Node ) ,
                    IsActive ( Node ) ? Module . q < string > ( - 1917471467 ) : string . Empty ,
                    logContext . Message
                } ) ,
                logContext ) ;
                return ;
            }
            // The companion entry gives the voice name and the request text after the same five
            // request values.
            speechRequest = GetNodeItem ( Node ) as CompanionSpeechRequest ;
            if ( speechRequest != null ) {
                Owner . AddLogEntry ( Module . p < string > ( 775208168 ) ,
                FormatMessage ( Module . s < string > ( 1964058686 ) , new object [ ]
                {
                    GetKey ( Node ) ,
                    GetRate ( Node ) ,
                    GetVolume ( Node ) ,
                    GetPitch ( Node ) ,
                    IsActive ( Node ) ? Module . p < string > ( - 2011582993 ) : string . Empty ,
                    speechRequest . Voice . Name ,
                    speechRequest . Text
                } ) ,
                speechRequest ) ;
            }
        }

        internal static void ClearSelection ( System.Windows.Forms.ListBox listBox ) {
            listBox.ClearSelected ( ) ;
        }

        internal static object GetNodeItem ( SpeechRequest request ) {
            return request.Metadata ;
        }

        internal static string GetKey ( SpeechRequest request ) {
            return request.VoiceName ;
        }

        internal static double GetRate ( SpeechRequest request ) {
            return request.SpeakingRate ;
        }

        internal static double GetVolume ( SpeechRequest request ) {
            return request.Volume ;
        }

        /// <summary>
        /// Pitch is converted to float before formatting, so the log shows the float value.
        /// </summary>
        internal static float GetPitch ( SpeechRequest request ) {
            return ( float ) request.Pitch ;
        }

        /// <summary>
        /// IsRandomVoice decides whether the marker text is included. Otherwise an empty string
        /// fills that slot, so the later argument positions stay the same.
        /// </summary>
        internal static bool IsActive ( SpeechRequest request ) {
            return request.IsRandomVoice ;
        }

        /// <summary>
        /// string.Format throws FormatException when the format refers to an index beyond the
        /// length of args.
        /// </summary>
        internal static string FormatMessage ( string format , object [ ] args ) {
            return string . Format ( format , args ) ;
        }
    }

    /// <summary>
    /// Predicate that matches a snapshot whose AudioDevice equals the Voice of the held item's
    /// Model.
    /// </summary>
    private sealed class ItemHolder
    {
        public VoiceCommandListItem Owner ;

        internal bool MatchesVoice ( VoiceProfileSnapshot snapshot ) {
            return Owner . Model . Voice == snapshot . AudioDevice ;
        }
    }

    /// <summary>
    /// Predicate that matches a profile whose Id equals the captured item's Id.
    /// </summary>
    private sealed class EntrySelection
    {
        public IgnoreProfileItem Profile ;

        internal bool MatchesId ( IgnoreProfile candidate ) {
            return candidate . Id == Profile . Id ;
        }
    }

    private sealed class NameMatchChecker
    {
        public string Name ;

        internal bool MatchesName ( IgnoreProfile profile ) {
            return NamesEqual ( profile . Name ,
            Name ) ;
        }

        internal static bool NamesEqual ( string left , string right ) {
            // string.Equals compares ordinally and is case-sensitive. Two nulls are equal, and
            // null never equals a non-null name.
            return string . Equals ( left , right ) ;
        }
    }

    private sealed class IdEqualityChecker
    {
        /// <summary>
        /// Predicate that matches a profile by exact Guid.
        /// </summary>
        public System.Guid Id ;

        internal bool MatchesIdentifier ( IgnoreProfile profile ) {
            return profile . Id == Id ;
        }
    }

    private sealed class ActionInvoker
    {
        public MainForm Owner ;
        /// <summary>
        /// Sender and Arguments must be assigned before InvokeChanged passes them to
        /// OnProfileAdded.
        /// </summary>
        public object Sender ;
        public VoiceProfile Arguments ;
        internal void InvokeChanged ( )
        {
            Owner
                .OnProfileAdded ( Sender , Arguments ) ;
        }
    }

    private sealed class PreviewUpdater
    {
        public MainForm Owner ;
        public TwitchAccount Profile ;
        [ MethodImpl ( MethodImplOptions . NoInlining ) ]
        internal void UpdatePreview ( )
        {
            // The log entry is written before the avatar is loaded, so it is recorded even if
            // LoadAvatar throws.
            Owner . AddLogEntry ( Module . r < string > ( - 131639699 ) , Module .
                t < string > ( - 411108449 ) , null ) ;
            // The avatar is loaded from the string returned by GetProfileImageUrl, which
            // GetDisplayText passes through.
            System.Drawing.Bitmap avatar =
                Owner . LoadAvatar ( GetDisplayText ( Profile ) ) ;
            // Normal size mode draws the image at its own size in the top-left corner, with no
            // scaling.
            SetSizeMode ( Owner . profilePictureBox , PictureBoxSizeMode . Normal ) ;
            SetImage ( Owner . profilePictureBox , avatar ) ;
            // The description box shows the account's display name, returned through
            // GetDescription.
            SetText ( Owner . descriptionBox , GetDescription ( Profile ) ) ;
            SetText ( Owner . replayButton , Module . r < string > ( - 1005674474 ) ) ;
            // After every update, replay is enabled and stop is disabled, whatever their state was
            // before.
            SetEnabledState ( Owner . replayButton , true ) ;
            SetEnabledState ( Owner . stopButton , false ) ;
        }

        internal static string GetDisplayText ( TwitchAccount args )
        {
            return args . GetProfileImageUrl ( ) ;
        }

        internal static void SetSizeMode ( System.Windows.Forms.PictureBox pictureBox , System.Windows.Forms.PictureBoxSizeMode mode )
        {
            pictureBox . SizeMode = mode ;
        }

        internal static void SetImage ( System.Windows.Forms.PictureBox pictureBox , System.Drawing.Image image )
        {
            pictureBox . Image = image ;
        }

        internal static string GetDescription ( TwitchAccount args )
        {
            return args . GetDisplayName ( ) ;
        }

        internal static void SetText ( System.Windows.Forms.Control control , string text )
        {
            control . Text = text ;
        }

        internal static void SetEnabledState ( System.Windows.Forms.Control control , bool enabled )
        {
            control . Enabled = enabled ;
        }
    }

    private sealed partial class InputWatcher
    {
        /// <summary>
        /// This field is public and set from outside the class. Nothing in this class reads it or
        /// checks it for null.
        /// </summary>
        public System.Windows.Forms.TextBox InputBox ;
    }
}
