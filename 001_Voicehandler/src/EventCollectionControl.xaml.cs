/*
 * Keeps a vertical list of EventControl entries in a Grid, one auto-height row per entry. Adding,
 * copying and removing entries shift the row index of later entries so rows stay contiguous and
 * match the row definitions. Refreshing, filtering, counting and saving walk the grid's children
 * and act only on EventControl instances. The add button remembers which element had focus before
 * it, so a new entry can copy the entry being edited and go directly below it.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Xml;
using System.Speech.Recognition;

namespace Voicehandler {
	/// <summary>
	/// Interaction logic for EventCollectionControl.xaml
	/// </summary>
	public partial class EventCollectionControl : UserControl {
	
		public EventCollectionControl() {
			InitializeComponent();
		} 

		public void UpdateView() {
			foreach ( UIElement lElement in mMainGrid.Children )
				if ( lElement is EventControl )
					( lElement as EventControl ).UpdateView();
		}

		/// <summary>
		/// Returns true if any entry matches. With blank text and abCollapse set, every entry is
		/// shown and true is returned without asking the entries. With abCollapse false, visibility
		/// is left alone and only the result is reported.
		/// </summary>
		public bool Filter( string asText, SearchOptions aOption, bool abCollapse ) {
			
			if ( string.IsNullOrWhiteSpace( asText ) && abCollapse ) {
				foreach ( UIElement lElement in mMainGrid.Children )
					if ( lElement is EventControl )
						lElement.Visibility = System.Windows.Visibility.Visible;
				return true;
			}
			
			bool lbResult = false;

			foreach ( UIElement lElement in mMainGrid.Children ) {
				if ( lElement is EventControl ) {
					bool lbTemp = ( lElement as EventControl ).ContainsSubstring( asText, aOption );
					// The loop keeps going after a match so that every entry still gets its
					// visibility set.
					lbResult |= lbTemp;
					if ( abCollapse )
						lElement.Visibility = lbTemp ? Visibility.Visible : Visibility.Collapsed;
				}
			}
			
			return lbResult;
		}
	
		public void Clear() {
			// Entries are gathered first because RemoveEvent changes Children, and changing a
			// collection while enumerating it throws.
			List<EventControl> lList = new List<EventControl>();
			foreach ( UIElement lElement in mMainGrid.Children )
				if ( lElement is EventControl )
					lList.Add( lElement as EventControl );
			
			foreach ( EventControl lControl in lList )
				RemoveEvent( lControl );
		}

		public void UpdateComboBoxes( bool abSyncData = false ) {
				
			foreach ( UIElement lElement in mMainGrid.Children )
				if ( lElement is EventControl )
					( lElement as EventControl ).UpdateComboBoxes( abSyncData );
		}

		public int GetEventNum() {
			int lnNum = 0;
			foreach ( UIElement lElement in mMainGrid.Children )
				if ( lElement is EventControl )
					lnNum++;

			return lnNum;

		}

		public void Save( XmlElement apParent, XmlDocument apDoc ) {
			foreach ( UIElement lElement in mMainGrid.Children )
				if ( lElement is EventControl )
					( lElement as EventControl ).Save( apParent, apDoc, SubjectMode );
		}


		public void LoadEvent( XmlNode apEvent ) {
			// The entry is added without copying, so it is appended at the last row before the XML
			// fills it.
			AddEvent( false ).Load(  apEvent );		
		}

		private bool mbEventOnly = false;
		private bool mbSubject = false;

		public bool EventOnlyMode { 
			get {
				return this.mbEventOnly;
			}
			// Only the button margin changes here; AddEvent applies the mode to entries added
			// afterwards.
			set {
				this.mbEventOnly = value;
				mBtnAdd.Margin = new Thickness( 12, 3, 0, 3 );
			
			}
		}

		public bool SubjectMode { 
			get {
				return this.mbSubject;
			}
			set {
				this.mbSubject = value;
				mBtnAdd.Margin = new Thickness( 0, 3, 0, 3 );
				mScroll.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
			}
		}


		/// <summary>
		/// Example: removing the entry in row 2 of rows 0 to 4 moves rows 3 and 4 to 2 and 3.
		/// Dropping one row definition then keeps the count equal to the number of entries.
		/// </summary>
		public void RemoveEvent( EventControl apControl ) {
			int lnRow = Grid.GetRow( apControl );
			
			foreach ( UIElement lElement in mMainGrid.Children ) {
				int lnElementRow = Grid.GetRow( lElement );
				if ( lnElementRow > lnRow )
					Grid.SetRow( lElement, lnElementRow - 1 );
			}

			mMainGrid.RowDefinitions.RemoveAt( lnRow );
			mMainGrid.Children.Remove( apControl );
			
		}

		public EventControl AddEvent( bool abCopy ) {
			// The row definition is added first, so RowDefinitions.Count - 1 below is the new last
			// row.
			RowDefinition lRow = new RowDefinition();
			lRow.Height = GridLength.Auto;
			this.mMainGrid.RowDefinitions.Add( lRow );

			EventControl lEventControl = null;
			
			// OldFocus is what had keyboard focus before the add button took it. An entry of this
			// collection containing that element becomes the copy source. Otherwise the last
			// EventControl in Children order is used.
			if ( OldFocus is FrameworkElement )
				lEventControl = App.GetFirstParentOfType( OldFocus as FrameworkElement, typeof( EventControl ) ) as EventControl;
			// An entry removed since, or one of another collection, has no row here.
			if ( lEventControl != null && lEventControl.Parent != mMainGrid )
				lEventControl = null;
			
			// With no break, this picks the last EventControl in Children order.
			if ( lEventControl == null )
				foreach ( UIElement lElement in mMainGrid.Children ) 
					if ( lElement is EventControl )
						 lEventControl = lElement as EventControl;

			EventControl lEvent = new EventControl();
			lEvent.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
			lEvent.VerticalAlignment = VerticalAlignment.Top;
			lEvent.Visibility = Visibility.Visible;

			if ( lEventControl != null && abCopy ) {
				
				lEvent.Copy( lEventControl );
				
				// Example: with entries in rows 0 to 2 and the source in row 1, row 2 moves to 3
				// and the copy takes row 2.
				int lnRow = Grid.GetRow( lEventControl );

				foreach ( UIElement lElement in mMainGrid.Children ) {
					int lnElementRow = Grid.GetRow( lElement );
					if ( lnElementRow > lnRow )
						Grid.SetRow( lElement, lnElementRow + 1 );
				}

				Grid.SetRow( lEvent, lnRow + 1 );
			
			}
			else
				if ( lEventControl == null && abCopy ) {

					// An empty collection takes its starting values from the enclosing
					// SubjectControl, if there is one.
					SubjectControl lSubjectControl = App.GetFirstParentOfType( mMainGrid, typeof( SubjectControl ) ) as SubjectControl;
					
					if ( lSubjectControl != null )
						lEvent.CopySubject( lSubjectControl );

					Grid.SetRow( lEvent, mMainGrid.RowDefinitions.Count - 1 );
				}
				else {
					Grid.SetRow( lEvent, mMainGrid.RowDefinitions.Count - 1 );	
				}

			// Event-only mode wins when both flags are set.
			if ( mbEventOnly )
				lEvent.SetEventOnlyMode();
			else
				if ( mbSubject )
					lEvent.SetSubjectMode();

			mMainGrid.Children.Add( lEvent );
			return lEvent;
		}

		private void mBtnAdd_Click( object sender, RoutedEventArgs e ) {
			AddEvent( true );
		}

		private object OldFocus = null;
		private void mBtnAdd_GotKeyboardFocus( object sender, KeyboardFocusChangedEventArgs e ) {
			// Focus arriving from the button itself is ignored so the remembered element is not
			// overwritten. OldFocus is never cleared, so later clicks reuse it.
			if ( e.OldFocus != null && e.OldFocus != mBtnAdd )
				OldFocus = e.OldFocus;
		
		}


	}
}
