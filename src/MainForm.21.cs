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
        internal void AddNewNodes ( ) {
            System.Windows.Forms.TreeNode x ;
            System.Collections.IEnumerator b ;
            System.IDisposable y ;
            // Only Add notifications are mirrored. Remove, Replace, Move and Reset leave the tree
            // as it is, so nodes can outlive the items they were made from.
            if ( GetAction ( Args ) != NotifyCollectionChangedAction.Add ) {
                return ;
            }
            b = Enumerate ( GetNewItems ( Args ) ) ;
            try {
                while ( MoveNextItem ( b ) )
                {
                    // Each new item must be an EventRecord. Any other type in NewItems throws an
                    // InvalidCastException here.
                    x = CreateNode ( ( ( EventRecord ) ReadCurrent ( b ) ) . Description ) ;
                    AddNode ( GetNodes ( Owner . voiceTree2 ) , x ) ;
                    // The new node is scrolled into view, so the tree follows the newest entry.
                    ShowNode ( x ) ;
                    // Rows whose new count is odd (index 0, 2, 4...) get the default colour and
                    // the others keep the colour they were created with, so rows alternate. Adding
                    // a first node gives count 1, so it takes defaultBackColor.
                    SetBackColor ( x , CountNodes ( GetNodes ( Owner . voiceTree2 ) ) % 2 == 1 ? defaultBackColor : GetBackColor ( x ) ) ;
                }
            }
            finally {
                // The enumerator is disposed even if building a node throws, but only when it
                // implements IDisposable.
                y = b as System.IDisposable ;
                if ( y != null ) {
                    DisposeItem ( y ) ;
                }
            }
        }

        internal static System.Collections.Specialized.NotifyCollectionChangedAction GetAction (
        System.Collections.Specialized.NotifyCollectionChangedEventArgs b ) {
            return b.Action ;
        }

        internal static System.Collections.IList GetNewItems (
        System.Collections.Specialized.NotifyCollectionChangedEventArgs b ) {
            return b.NewItems ;
        }

        internal static System.Collections.IEnumerator Enumerate ( System.Collections.IEnumerable b ) {
            return b.GetEnumerator ( ) ;
        }

        internal static object ReadCurrent ( System.Collections.IEnumerator b ) {
            return b.Current ;
        }

        internal static System.Windows.Forms.TreeNode CreateNode ( string b ) {
            return new System.Windows.Forms.TreeNode ( b ) ;
        }

        internal static System.Windows.Forms.TreeNodeCollection GetNodes (
        System.Windows.Forms.TreeView b ) {
            return b.Nodes ;
        }

        internal static int CountNodes ( System.Windows.Forms.TreeNodeCollection b ) {
            return b.Count ;
        }

        internal static System.Drawing.Color GetBackColor ( System.Windows.Forms.TreeNode b ) {
            return b.BackColor ;
        }

        internal static void SetBackColor ( System.Windows.Forms.TreeNode b , System.Drawing.Color x ) {
            b.BackColor = x ;
        }

        internal static int AddNode ( System.Windows.Forms.TreeNodeCollection b , System.Windows.Forms.TreeNode x ) {
            return b.Add ( x ) ;
        }

        internal static void ShowNode ( System.Windows.Forms.TreeNode b ) {
            b.EnsureVisible ( ) ;
        }

        internal static bool MoveNextItem ( System.Collections.IEnumerator b ) {
            return b.MoveNext ( ) ;
        }

        internal static void DisposeItem ( System.IDisposable b ) {
            b.Dispose ( ) ;
        }
    }

    private sealed class PropertyChangedHandler
    {
        public MainForm Owner ;

        public object Sender ;

        public System.ComponentModel.PropertyChangedEventArgs ChangedArgs ;

        internal void RaisePropertyChanged ( ) {
            Owner
            .OnSettingsPropertyChanged ( Sender , ChangedArgs ) ;
        }

        internal bool MatchesIgnoredVoice ( IgnoreProfileItem b ) {
            System.Nullable<System.Guid> x = Owner . settings . IgnoredVoicesProfile ;
            System.Nullable<System.Guid> y = b . Id ;
            // This is a lifted Guid? comparison, so two nulls count as a match. With no ignored
            // profile set, a view model whose Id is null matches.
            return x == y ;
        }
    }

    private sealed class RefreshContext
    {
        public System.Nullable<System.Guid> VoiceId ;

        internal bool HasSameVoice ( VoiceProfileSnapshot b ) {
            System.Nullable<System.Guid> x = VoiceId ;
            System.Nullable<System.Guid> y = b . AudioDevice ;
            // The voice id is compared against the snapshot's AudioDevice field, not an Id. Two
            // nulls are equal.
            return x == y ;
        }
    }

    private sealed class ControlEnableHandler
    {
        public MainForm Owner ;

        public object Sender ;

        public System.EventArgs EventData ;

        internal void InvokeHandler ( ) {
            Owner
            .InitializeVoices ( Sender , EventData ) ;
        }

        internal void DisableVoice ( VoiceType b ) {
            // The voice type is recorded as disabled before its button is disabled. The button is
            // looked up by the same key in voiceButtons.
            Owner
            .voiceTypes . Add ( b ) ;
            SetControlEnabled ( Owner
            .voiceButtons [ b ] , false ) ;
        }

        internal static void SetControlEnabled ( System.Windows.Forms.Control b , bool x ) {
            b.Enabled = x ;
        }
    }

    private sealed class ListAddHandler
    {
        public MainForm Owner ;

        public SpeechRequest Item ;

        internal void AddNodeToList ( ) {
            Owner
            .messageQueue . Add ( Item ) ;
        }
    }

    private sealed class TreeNodeBuilder
    {
        public MainForm Owner ;

        public SpeechRequest Item ;

        internal void AddNodeToTree ( ) {
            SpeechRequest2 y ;
            // Audio is saved for every item, before its type is checked, so items of no known type
            // are saved too.
            Owner
            .SaveVoiceAudio ( Item ) ;
            // Only a VoiceAssignment supplies a voice id here. Every item is still registered
            // below, whatever its type.
            string b = string.Empty ;
            VoiceAssignment x = GetItem ( Item ) as VoiceAssignment ;
            if ( x != null ) {
                b = x . User . Id ;
                // Args is set before the entry joins pendingItems, so a pending entry never
                // lacks its originating event.
                x . Args = Item ;
                Owner
                .pendingItems . Add ( ( EventDetails ) x ) ;
            }
            else {
                y = GetItem ( Item ) as SpeechRequest2 ;
                if ( y != null ) {
                    y . Source = Item ;
                    Owner
                    .pendingItems . Add ( ( EventDetails ) y ) ;
                }
            }
            Owner . usageTracker
            . LogUsage ( b , Item ) ;
        }

        internal static object GetItem ( SpeechRequest b ) {
            return b.Metadata ;
        }
    }

    private sealed class NodeRemover
    {
        public MainForm Owner ;

        public SpeechRequest Node ;

        [ MethodImpl ( MethodImplOptions . NoInlining ) ]
        internal void RemoveNode ( ) {
            VoiceAssignment b ;
            LogContext x ;
            SpeechRequest2 y ;
            // The selection is cleared before the item is removed from the queue.
            ClearSelection ( Owner . queueListBox ) ;
            Owner
            .messageQueue . Remove ( Node ) ;
            // The checks run in this order and the first match logs and returns. A removed item of
            // any other type leaves no log entry.
            b = GetNodeItem ( Node ) as VoiceAssignment ;
            if ( b != null ) {
                // The format gets seven arguments here but six in the LogContext branch below,
                // which has no voice name. Each format string must match its own count, or
                // string.Format throws.
                Owner . AddLogEntry ( Module . q < string > ( 1285788472 ) ,
                FormatMessage ( Module . r < string > ( 1094559034 ) , new object [ ]
                {
                    GetKey ( Node ) ,
                    ( object ) GetRate ( Node ) ,
                    ( object ) GetVolume ( Node ) ,
                    ( object ) GetPitch ( Node ) ,
                    IsActive ( Node ) ? Module . t < string > ( 1881670173 ) : string . Empty ,
                    b . User . Display ,
                    b . Message
                } ) ,
                b ) ;
                return ;
            }
            x = GetNodeItem ( Node ) as LogContext ;
            if ( x != null ) {
                Owner . AddLogEntry ( Module . r < string > ( - 1638714972 ) ,
                FormatMessage ( Module . p < string > ( - 77806582 ) , new object [ ]
                {
                    GetKey ( Node ) ,
                    ( object ) GetRate ( Node ) ,
                    ( object ) GetVolume ( Node ) ,
                    ( object ) GetPitch ( Node ) ,
                    IsActive ( Node ) ? Module . q < string > ( - 1917471467 ) : string . Empty ,
                    x . Message
                } ) ,
                x ) ;
                return ;
            }
            y = GetNodeItem ( Node ) as SpeechRequest2 ;
            if ( y != null ) {
                Owner . AddLogEntry ( Module . p < string > ( 775208168 ) ,
                FormatMessage ( Module . s < string > ( 1964058686 ) , new object [ ]
                {
                    GetKey ( Node ) ,
                    ( object ) GetRate ( Node ) ,
                    ( object ) GetVolume ( Node ) ,
                    ( object ) GetPitch ( Node ) ,
                    IsActive ( Node ) ? Module . p < string > ( - 2011582993 ) : string . Empty ,
                    y . Voice . Name ,
                    y . Text
                } ) ,
                y ) ;
            }
        }

        internal static void ClearSelection ( System.Windows.Forms.ListBox b ) {
            b.ClearSelected ( ) ;
        }

        internal static object GetNodeItem ( SpeechRequest b ) {
            return b.Metadata ;
        }

        internal static string GetKey ( SpeechRequest b ) {
            return b.VoiceName ;
        }

        internal static double GetRate ( SpeechRequest b ) {
            return b.SpeakingRate ;
        }

        internal static double GetVolume ( SpeechRequest b ) {
            return b.Volume ;
        }

        internal static float GetPitch ( SpeechRequest b ) {
            return ( float ) b.Pitch ;
        }

        internal static bool IsActive ( SpeechRequest b ) {
            return b.IsSsml ;
        }

        internal static string FormatMessage ( string b , object [ ] x ) {
            return string . Format ( b , x ) ;
        }
    }

    private sealed class ItemHolder
    {
        public VoiceCommandListItem Owner ;

        internal bool MatchesVoice ( VoiceProfileSnapshot b ) {
            System.Nullable<System.Guid> x =
            Owner . Model . Voice ;
            System.Nullable<System.Guid> y = b . AudioDevice ;
            // Nulls on both sides match, as in the other lifted comparisons.
            return x == y ;
        }
    }

    private sealed class EntrySelection
    {
        public IgnoreProfileItem Profile ;

        internal bool MatchesId ( IgnoreProfile b ) {
            System.Guid x = b . Id ;
            System.Nullable<System.Guid> y =
            Profile . Id ;
            // A non-null Guid against a null Profile.Id is always false, so a profile with no Id
            // matches nothing.
            return x == y ;
        }
    }

    private sealed class NameMatchChecker
    {
        public string Name ;

        internal bool MatchesName ( IgnoreProfile b ) {
            return NamesEqual ( b . Name ,
            Name ) ;
        }

        internal static bool NamesEqual ( string b , string x ) {
            // string.Equals is ordinal and case-sensitive. Two nulls are equal, and null against a
            // value is not.
            return string . Equals ( b , x ) ;
        }
    }

    private sealed class IdEqualityChecker
    {
        public System.Guid Id ;

        internal bool MatchesIdentifier ( IgnoreProfile b ) {
            // This is exact Guid equality. Guid.Empty matches only profiles whose Id is also
            // Guid.Empty.
            return b . Id == Id ;
        }
    }

    private sealed class ActionInvoker
    {
        public MainForm Owner ;
        public object Sender ;
        public VoiceProfile Arguments ;
        internal void InvokeChanged ( )
        {
            Owner
                .AppendLogItem ( Sender , Arguments ) ;
        }
    }

    private sealed class PreviewUpdater
    {
        public MainForm Owner ;
        public TwitchAccount Profile ;
        [ MethodImpl ( MethodImplOptions . NoInlining ) ]
        internal void UpdatePreview ( )
        {
            // The log entry is written before the image loads, so it is still recorded if
            // LoadImage throws.
            Owner . AddLogEntry ( Module . r < string > ( - 131639699 ) , Module .
                t < string > ( - 411108449 ) , null ) ;
            System.Drawing.Bitmap b =
                Owner . LoadAvatar ( GetDisplayText ( Profile ) ) ;
            // Normal mode draws the image unscaled from the top-left corner, so a large picture is
            // clipped, not shrunk.
            SetSizeMode ( Owner . profilePictureBox , PictureBoxSizeMode . Normal ) ;
            SetImage ( Owner . profilePictureBox , b ) ;
            SetText ( Owner . descriptionBox , GetDescription ( Profile ) ) ;
            // After a preview loads, replay is offered and stop is disabled, because nothing is
            // playing yet.
            SetText ( Owner . replayButton , Module . r < string > ( - 1005674474 ) ) ;
            SetEnabledState ( Owner . replayButton , true ) ;
            SetEnabledState ( Owner . stopButton , false ) ;
        }

        internal static string GetDisplayText ( TwitchAccount b )
        {
            return b . GetProfileImageUrl ( ) ;
        }

        internal static void SetSizeMode ( System.Windows.Forms.PictureBox b , System.Windows.Forms.PictureBoxSizeMode x )
        {
            b . SizeMode = x ;
        }

        internal static void SetImage ( System.Windows.Forms.PictureBox b , System.Drawing.Image x )
        {
            b . Image = x ;
        }

        internal static string GetDescription ( TwitchAccount b )
        {
            return b . GetDisplayName ( ) ;
        }

        internal static void SetText ( System.Windows.Forms.Control b , string x )
        {
            b . Text = x ;
        }

        internal static void SetEnabledState ( System.Windows.Forms.Control b , bool x )
        {
            b . Enabled = x ;
        }
    }

    private sealed partial class InputWatcher
    {
        public System.Windows.Forms.TextBox InputBox ;
    }
}
