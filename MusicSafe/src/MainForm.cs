/*
 * Main window of an iPod music manager. The constructor shows a splash screen, validates a license
 * for the form and creates the Music and backups folders beside the program. It then wires a
 * device watcher and fills the track list, the playlist box and the restore-point list from the
 * iPod held in Program._iPod. Panels are swapped by hiding every entry in the panels list and
 * showing one, so AddAllPanels must run before any HideAllPanels call. Connect and disconnect
 * events either reload everything through RefreshUI or clear the views through DisableUI, and
 * track downloads copy the selected rows' Ids into _trackList for a sync form.
 */
using System;
using System.Collections.Generic;
using SharePodLib;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.VisualBasic.FileIO;
using SharePodLib.Parsers.iTunesDB;
using System.IO;
using System.Threading;
using Manco.Licensing;
using System.Drawing;
using Microsoft.DirectX.AudioVideoPlayback;
using System.Timers;
using System.Reflection;
using Microsoft.Win32;
using MusicSafe;
using System.Collections;
using System.Web;

namespace MusicSafe
{
	[LicenseProvider(typeof(Manco.Licensing.LicenseProvider))]
	public partial class MainForm : Form, ILicenseKeyProvider
	{

		#region Variable declarations

		/// <summary>
		/// Every switchable panel, filled once by AddAllPanels; HideAllPanels walks this list, so a
		/// panel left out of it would stay on screen when another is shown.
		/// </summary>
		private readonly List<Panel> panels;
		/// <summary>
		/// One sorter shared across clicks on the iPod track list, so it keeps the last sorted
		/// column and direction from one click to the next.
		/// </summary>
		private ListViewColumnSorterString lvwColumnSorterString;
		/// <summary>
		/// Tracks chosen for download; cleared and refilled on each download request, then passed
		/// with _newTrackList to SyncStatusForm.
		/// </summary>
		private List<Track>			_trackList;
		private static string		_buyLink;
		private static string		_forumsLink;
		private List<NewTrack>		_newTrackList;
		/// <summary>
		/// Distinct album, artist and title values, rebuilt from scratch by LoadTracksInListView
		/// each time the track list reloads.
		/// </summary>
		private List<String>		_albums;
		private List<String>		_artists;
		private List<String>		_titles;
		/// <summary>
		/// Created unsignaled in the constructor.
		/// </summary>
		public ManualResetEvent progressCompleteEvent;
		private bool _trackListMouseDown = false;
		private bool _playlistMouseDown = false;
		private Audio audiofile = null;
		private bool paused;
		private string downloadedalbum;
     	private Manco.Licensing.License license;
		public AssemblyName _assemblyName;
		
		//license on splash form
		public static SplashScreenForm splashScreen;

		//splitter position
		private static int _savedPlaylistWidth;
		private static int _savedPlaylistWidth2;

		//backup/move to variables
		private DateTime _backupSelectedTime;
		private DateTime _moveToSelectedTime;
		private float _backupMB;
		private float _allMB;
		private float _storageMB;
		/// <summary>
		/// Set true in the constructor and on an accepted connection, false on disconnect;
		/// LoadTracksInListView adds no rows while it is false.
		/// </summary>
		private bool _isConnected;

		private bool _scrolling = false;

		//font settings
		public static Font customFont;

		private string searchstr = "";

		private DeviceWatcher _deviceWatcher;

		#endregion

		#region Controls

		private IContainer components;
		private ListView _iPodTrackListView;
		private ColumnHeader columnHeader1;
		private ColumnHeader columnHeader2;
		private ColumnHeader columnHeader3;
		private ContextMenuStrip _iPodTrackContextMenuStrip;
		private ToolStripMenuItem downloadToolStripMenuItem;
		private ColumnHeader columnHeader4;
		private Button _backupOptionsButton;
		private Button _restoreFilesButton;
		private Panel _manageIpodPanel;
		private Button _manageIpodButton;
		private Button _ejectIpodButton;
		private Panel _restoreFilesPanel;
		private ListView _filesToAddListView;
		private Button _addFilesButton;
		private Button _clearListButton;
		private ToolStripMenuItem deleteFromIPodToolStripMenuItem;
		private Panel _backupPanel;
		private Button _beginBackupButton;
		private Button _selectFolderButton;
		private Label _selectedFolderLabel;
		private Label label6;
		private Label label3;
		private Button _restoreIpodButton;
		private Panel _restorePanel;
		private ListView _restoreListView;
		private Button _restoreButton;
		private ComboBox _playlistComboBox;
		private ListView _playlistListView;
		private ColumnHeader columnHeader5;
		private ColumnHeader columnHeader6;
		private ColumnHeader columnHeader7;
		private ColumnHeader columnHeader8;
		private ContextMenuStrip _playlistContextMenuStrip;
		private ToolStripMenuItem removeFromPlaylistToolStripMenuItem;
		private Button _deletePlaylistButton;
		private Button _addPlaylistButton;
		private Label label9;
		private Label label15;
		private Label label18;
		private Label label1;
		private Label label17;
		private Label label16;
		private ContextMenuStrip _filesToAddContextMenuStrip;
		private ToolStripMenuItem removeFileFromListToolStripMenuItem;
		private SplitContainer _playlistSplitContainer;
		private Button _deleteFileButton;
		private ToolStripMenuItem editTrackTagsToolStripMenuItem;
		private Button _stopButton;
		private Button _playButton;
		private Button _pauseButton;
		private Button _albumArtButton;
		private Panel _organizePanel;
		private Button _albumArtFolderButton;
		private Label label21;
		private Label label22;
		private Label label23;
		private Button _downloadAlbumArtButton;
		private Label label24;
		private Label _albumArtFolderLabel;
		private TextBox _albumArtStatusTextBox;
		private Label label25;
		private ListView _backupListView;
		private Label label28;
		private Button _itemAddButton;
		private Button _removeButton;
		private Button _clearButton;
		private ContextMenuStrip _toBackupContextMenuStrip;
		private ToolStripMenuItem removeFromListToolStripMenuItem;
		private Button _hidePlaylistsButton;
		private TrackBar _positionTrackBar;
		private System.Windows.Forms.Timer _playbackTimer;
		private Label _artistPlayingLabel;
		private Label _trackPlayingLabel;
		private Label _trackDurationLabel;
		private Label _albumPlayingLabel;
		private Label label29;
		private Label label30;
		private Label label31;
		private Label _currentTimeLabel;
		private Panel panel2;
		private ColumnHeader columnHeader10;
		private ColumnHeader columnHeader11;
		private ColumnHeader columnHeader12;
		private Label _forLabel;
		private CheckBox _filterCheckBox;
		private ComboBox _searchContentsComboBox;
		private ComboBox _searchComboBox;
		private Label _searchLabel;
		private System.Windows.Forms.Timer _searchTimer;
		private Button _aboutButton;
		private WindowsExplorer.ExplorerTree _explorerTree;
		private Microsoft.VisualBasic.Compatibility.VB6.FileListBox _fileListBox;
		private Button _addSelectedFilesButton;
		private ComboBox _backupTypeComboBox;
		private Label label27;
		private Label label26;
		private ListView _sourceListView;
		private ColumnHeader columnHeader9;
		private Label label8;
		private Label label7;
		private Label label5;
		private Label label4;
		private Label label14;
		private Label label13;
		private Label label12;
		private Label label11;
		private Label label10;
		private SplitContainer splitContainer2;
		private Panel panel3;
		private Panel panel5;
		private Panel panel1;
		private Label _freeSpaceBeforeLabel;
		private Label _selectedSizeLabel;
		private Label label33;
		private Label label32;
		private Panel panel4;
		private Label label2;
		private Button _registerButton;
		private Label label19;
		private Label _iPodSpaceLabel;
		private Label label36;
		private Label _filesSizeLabel;
		private Label label20;
		private SplitContainer splitContainer3;
		private Button _addWholeFolderButton;
		private CheckBox SubDirsCheckBox;
		private Label label34;
		private GroupBox _formatGroupBox;
		private RadioButton _albumTitleRadioButton;
		private RadioButton _artistAlbumDashTitleRadioButton;
		private RadioButton _titleRadioButton;
		private Label label35;
		private RadioButton _artistAlbumTitleRadioButton;
		private Label label37;
		private PictureBox _trackArtworkPictureBox;
		private ToolStripMenuItem setTrackArtworkToolStripMenuItem;
		private Button _applyButton;
		private Label label39;
		private Label label38;
		private PictureBox _albumArtPictureBox;
		private Label _downloadedAlbumTitle;

		#endregion

		#region Properties

		/// <summary>
		/// Public accessors hand out the form's controls and lists by reference, with no checks on
		/// set.
		/// </summary>
		public Label FilesSizeLabel
		{
			get { return _filesSizeLabel; }
			set { _filesSizeLabel = value; }
		}
		public Label SelectedSizeLabel
		{
			get { return _selectedSizeLabel; }
			set { _selectedSizeLabel = value; }
		}
		public Label SelectedFolderLabel
		{
			get { return _selectedFolderLabel; }
			set { _selectedFolderLabel = value; }
		}
		public ComboBox PlaylistComboBox
		{
			get { return _playlistComboBox; }
			set { _playlistComboBox = value; }
		}
		public ListView IPodTrackListView
		{
			get { return _iPodTrackListView; }
			set { _iPodTrackListView = value; }
		}
		public ListView PlaylistListView
		{
            get { return _playlistListView; }
			set { _playlistListView = value; }
		}
		public List<Track> TrackList
		{
			get { return _trackList; }
			set { _trackList = value; }
		}
		public static string BuyLink
		{
			get { return _buyLink; }
			set { _buyLink = value; }
		}
		public static string ForumsLink
		{
			get { return _forumsLink; }
			set { _forumsLink = value; }
		}
		public GroupBox FormatGroupBox
		{
			get { return _formatGroupBox; }
			set { _formatGroupBox = value; }
		}
		public RadioButton TitleRadioButton
		{
			get { return _titleRadioButton; }
			set { _titleRadioButton = value; }
		}
		public RadioButton ArtistAlbumTitleRadioButton
		{
			get { return _artistAlbumTitleRadioButton; }
			set { _artistAlbumTitleRadioButton = value; }
		}
		public RadioButton AlbumTitleRadioButton
		{
			get { return _albumTitleRadioButton; }
			set { _albumTitleRadioButton = value; }
		}
		public RadioButton ArtistAlbumDashTitleRadioButton
		{
			get { return _artistAlbumDashTitleRadioButton; }
			set { _artistAlbumDashTitleRadioButton = value; }
		}



		#endregion

		#region Initialization Functions

		/// <summary>
		/// Order matters here: controls exist only after InitializeComponent, so the license check,
		/// the panel list and every control access come after it, and the panel list must be filled
		/// before HideAllPanels runs. The splash screen is shown first, before any of that work
		/// starts.
		/// </summary>
		public MainForm()
		{
				splashScreen = new SplashScreenForm();
				splashScreen.Show();
				InitializeComponent();
				// Validate receives this form as the key provider, so the license reads the
				// properties in the Licensing region below.
				license = (Manco.Licensing.License)LicenseManager.Validate(typeof(MainForm), this);

			    license.CallingAssembly = Assembly.GetCallingAssembly();
			    license.LicensedAssembly = Assembly.GetExecutingAssembly();
				_assemblyName = license.LicensedAssembly.GetName();
			
				// Set before loading so that LoadTracksInListView below fills the list from
				// Program._iPod, which must already hold an iPod when the form is built.
				_isConnected = true;
				
				//initialize private fields
				progressCompleteEvent = new ManualResetEvent(false);
				lvwColumnSorterString = new ListViewColumnSorterString();
				panels = new List<Panel>();
				AddAllPanels();
				
				//create list holders for album data
				_trackList = new List<Track>();
				_newTrackList = new List<NewTrack>();
				_artists = new List<string>();
				_albums = new List<string>();
				_titles = new List<string>();
				
				//make sure the MusicSafe directory exists on the user's computer
				if (!Directory.Exists(Application.StartupPath + "\\Music\\"))
					Directory.CreateDirectory(Application.StartupPath + "\\Music\\");
				
				//setup the restore path folder and textbox
				_selectedFolderLabel.Text = Application.StartupPath + "\\Music\\";
				
				//load up some defaults
				IPodBackup.NumberBackupsToKeep = 10;
				// IPodBackup is configured here, including the count of ten set above, before
				// LoadRestorePoints runs further down.
				if (!Directory.Exists(Application.StartupPath + "\\backups\\"))
					Directory.CreateDirectory(Application.StartupPath + "\\backups\\");
				IPodBackup.BackupsFolder = Application.StartupPath + "\\backups\\";
				
				IPodBackup.EnableBackups = true;
				// The watcher is added to the designer's components container, and its two events
				// route to the connect and disconnect handlers of this form.
				_deviceWatcher = new DeviceWatcher(components);
				_deviceWatcher.IPodConnected += Device_iPodConnected;
				_deviceWatcher.IPodDisconnected += Device_iPodDisconnected;
				LoadTracksInListView();
                LoadPlaylists();
				// Selecting index 0 picks the first non-master playlist that LoadPlaylists added.
				if (_playlistComboBox.Items.Count > 0)
					_playlistComboBox.SelectedIndex = 0;
				
				//load the backup restore points in the restore points listview
				LoadRestorePoints();
				
				HideAllPanels();
				DisableSearchControls();
				_backupPanel.Show();
				
				//setup pause button
				_pauseButton.Enabled = false;
				paused = false;
				_backupTypeComboBox.SelectedIndex = 0;
				
				//select the first item in the listview
				if (_iPodTrackListView.Items.Count > 0)
				{
					// Selecting the first row and focusing the list gives the keyboard a starting
					// row.
					_iPodTrackListView.Items[0].Selected = true;
					_iPodTrackListView.Select();
				}
				
				//setup the path shown in browse folder dialog
				_explorerTree.SelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
				
				//buy link
				_buyLink = GetBuyLink();
				
				_forumsLink = "http://www.vendor.example/forums";
				
				// start search timer
    			this._searchTimer.Start();
				
				//clear out filesSize
				_filesSizeLabel.Text = "0.0 MB";
				
				// SetHardDriveInfo runs while the folder label still holds the startup-path Music
				// folder; the label is changed to the current-directory Music folder further down
				// without the free-space figure being recomputed.
				SetiPodDriveInfo();
				SetHardDriveInfo();
				
				//add trial info to title bar/ disable register button if not in trial mode
				if( !license.IsEvaluation)
				{
					_registerButton.Enabled = false;
					_registerButton.Hide();
				}
				else
				{
					TimeSpan tEval = license.DaysLeft;
					int daysLeft;
					
					// A negative remaining time is shown as zero: DaysLeft.Days of -3 gives "... -
					// 0 Days Remaining", while 12 gives "... - 12 Days Remaining".
					if(tEval.Days < 0)
						daysLeft = 0;
					else
						daysLeft = license.DaysLeft.Days;
					
					this.Text = "MusicSafe iPod Transfer - Trial Version - " + daysLeft + " Days Remaining";
				}
				
				// make sure music folder exists
				string tempFolder = Directory.GetCurrentDirectory() + "\\" + "Music";
				if (!Directory.Exists(tempFolder))
				{
					Directory.CreateDirectory(tempFolder);
				}
				_selectedFolderLabel.Text = tempFolder;
				
				// The title-only format option starts out selected.
				TitleRadioButton.Checked = true;
		}
		
		/// <summary>
		/// Rebuilds every view for whatever iPod Program._iPod now holds, returns to the backup
		/// panel with search disabled, and re-enables the two add buttons that DisableUI turns off.
		/// Unlike the constructor it leaves the license, the panels list and the pause state alone.
		/// </summary>
		public void RefreshUI()
		{
				LoadTracksInListView();
				LoadPlaylists();
				if (_playlistComboBox.Items.Count > 0)
					_playlistComboBox.SelectedIndex = 0;
				//load the backup restore points in the restore points listview
				LoadRestorePoints();

				HideAllPanels();
				DisableSearchControls();
				_backupPanel.Show();
				
				RefreshBackupListViews();
				
				_backupTypeComboBox.SelectedIndex = 0;
				
				//select the first item in the listview
				if (_iPodTrackListView.Items.Count > 0)
				{
					_iPodTrackListView.Items[0].Selected = true;
					_iPodTrackListView.Select();
				}
				
				//setup the path shown in browse folder dialog
				_explorerTree.SelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
				
				//clear out filesSize
				_filesSizeLabel.Text = "0.0 MB";
				
				SetiPodDriveInfo();
				SetHardDriveInfo();
				
				_addSelectedFilesButton.Enabled = true;
				_addFilesButton.Enabled = true;
				
		}
		
		// Disable UI if no iPod is connected
        public void DisableUI()
        {
				// Empties the five views and disables the two add buttons; RefreshUI restores
				// both, so the form stays open with nothing to act on until an iPod is loaded
				// again.
				_iPodTrackListView.Items.Clear();
                _playlistComboBox.Items.Clear();
                _playlistListView.Items.Clear();
                _sourceListView.Items.Clear();
                _restoreListView.Items.Clear();

				_addSelectedFilesButton.Enabled = false;
				_addFilesButton.Enabled = false;
		}
		
		/// <summary>
		/// Runs on the device watcher's connect event. Only a Yes answer replaces Program._iPod and
		/// reloads the views; on No the previously loaded iPod stays in use.
		/// </summary>
		public void Device_iPodConnected(IPod iPod)
		{
		    DialogResult result = MessageBox.Show("A new iPod has been detected.  Would you like to load this iPod?", "iPod Detected", MessageBoxButtons.YesNo);
		    if (result == DialogResult.Yes)
			{
				_isConnected = true;
				
				Program._iPod = iPod;
				
				//reset UI
				RefreshUI();
			}
		}
	
		/// <summary>
		/// Runs on the watcher's disconnect event; target is not read. Clearing _isConnected makes
		/// any later LoadTracksInListView leave the track list empty.
		/// </summary>
		public void Device_iPodDisconnected(string target)
		{
			//this shouldn't happen but eject is safe
			Program._iPod.Eject();
			 _isConnected = false;
			
			DialogResult result = MessageBox.Show("The iPod has been disconnected.  Would you like to close MusicSafe?", "iPod Disconnected", MessageBoxButtons.YesNo);
			if(result == DialogResult.Yes)
			{
				// Any exception from closing is swallowed, so a failed close leaves the form open
				// with Program._iPod already null.
				try
				{
					Program._iPod = null;
					this.Close();
				}
				catch(Exception)
				{
					//do nothing
				}
			}
			else
			{
				//leave form open but disable functionality
				DisableUI();
			}
		}
		
		private void SetiPodDriveInfo()
		{
			// DriveInfo takes the iPod's drive letter; free bytes are divided by 1024 twice, so
			// 2147483648 bytes shows as 2048.00 MB.
			DriveInfo drive = new DriveInfo(Program._iPod.DriveLetter);
			float bytes = drive.AvailableFreeSpace;
			float megabytes = bytes/1024/1024;
			
			_iPodSpaceLabel.Text = megabytes.ToString("0.00") + " MB";
		}
		
		private void SetHardDriveInfo()
		{
			//figure out available hard space
			string driveLetter = Convert.ToString(_selectedFolderLabel.Text[0]);
			DriveInfo drive = new DriveInfo(driveLetter);
			float bytes = drive.AvailableFreeSpace;
			float megabytes = bytes/1024/1024;
			
			_freeSpaceBeforeLabel.Text = megabytes.ToString("0.00") + " MB";
		}
		
		#endregion

		#region Licensing

		/// <summary>
      	/// Gets the string used to generate a license key.
      	/// </summary>
      	public string LicenseParameters
      	{
         get {
         	return "LICENSE_PARAMETERS_PLACEHOLDER";
         }
      	}

      	/// <summary>
      	/// Gets the license key.
      	/// </summary>
      	public string LicenseKey
      	{
         get {
         	return "LICENSE_KEY_PLACEHOLDER";
         	}
      	}
		

      	/// <summary>
      	/// Gets the license file name.
      	/// </summary>
      	public string LicenseFileName
      	{
         get { return "license.lic"; }
      	}
		
      	/// <summary>
      	/// Gets or sets the HTTP Server reference.
      	/// </summary>
      	public HttpServerUtility HttpServer
      	{
         	// Forwards to the validated license; while license is null the getter returns null and
         	// the setter does nothing.
         	get {
            	if( license != null )
               		return license.HttpServer;
            	return null;
         	}

         set {
            	if( license != null )
               		license.HttpServer = value;
            }
      	}

	  	/// <summary>
	  	/// This and the members below hand constant answers to the licensing provider through
	  	/// ILicenseKeyProvider; none of them read the form's state.
	  	/// </summary>
	  	public bool BypassExpirationCheck {
		 	get {
				return true;
		 	}
	  	}
		
		public bool UseMachineKeyStore {
			get {
			 	return false;
			}
		}
		
		public bool EmbeddedOnly {
			get {
				return false;
			}
		}
		
		public bool BypassSignatureForEmbedded {
			get {
				return false;
			}
		}
		
		public int ServiceIndex {
			get {
				return 1;
			}
		}
		
		public int ProtectedStorage
		{
			 get {
			 	return 0;
			 }
		}
		
		public Assembly EmbeddedLicenseAssembly {
			 get {
				 	return null;
			 }
		}

		public bool UseMachineProtectedStorage {
			get {
				return false;;
			}
		}
      	#endregion

		#region Helper Functions

		
		/// <summary>
		/// Registers the five content panels; a new panel must be added here for the panel-switch
		/// handlers to hide it.
		/// </summary>
		private void AddAllPanels()
		{
			panels.Add(_manageIpodPanel);
			panels.Add(_restoreFilesPanel);
			panels.Add(_backupPanel);
			panels.Add(_restorePanel);
			panels.Add(_organizePanel);
		}
					
		/// <summary>
		/// Clearing _trackArtworkPictureBox here means switching panels never leaves artwork from the
		/// previous panel on screen.
		/// </summary>
		private void HideAllPanels()
		{
				foreach (Panel p in panels)
				{
					p.Hide();
				}
				_trackArtworkPictureBox.Image = null;
		}
		
		/// <summary>
		/// Looks up a BuyURL value under this product's registry key, first machine-wide, then
		/// per-user only if nothing was found there, and falls back to a fixed store address. A
		/// read error in either hive is ignored and the next source is tried.
		/// </summary>
		private string GetBuyLink()
		{
			RegistryKey hklm = Registry.LocalMachine;
			RegistryKey hkcu = Registry.CurrentUser;

			string companyname = "FenmeDor";
			string productname = "MusicSafe iPod Transfer";
			string productversion = "0";
			string buyURL = "";
	
			//find the BuyURL
			try
			{
				// hklm is reassigned to the opened subkey, so the Close at the end releases that
				// subkey, and is skipped when the subkey was not found.
				hklm = hklm.OpenSubKey("Software\\Digital River\\SoftwarePassport\\" + companyname + "\\" + productname + "\\" + productversion + "\\");
				if(hklm != null)
				{
					buyURL = (string) hklm.GetValue("BuyURL");
				}
			}
			catch(Exception)
			{
				//do nothing - not on local machine
			}
			
			if(buyURL == "")
			{
				try
				{
					hkcu = hkcu.OpenSubKey("Software\\Digital River\\SoftwarePassport\\" + companyname + "\\" + productname + "\\" + productversion + "\\");
					if(hkcu != null)
					{
						buyURL = (string) hkcu.GetValue("BuyURL");
					}
				}
				catch(Exception)
				{
					//do nothing - not on current user
				}
			}

			if(buyURL == "")
			{
				//default to the online store if we don't find it in registry
				buyURL = "http://www.regnow.com/softsell/nph-softsell.cgi?item=16736-1";
			}
			
			//clean up
			if (hklm != null) 
				hklm.Close();
			if (hkcu != null) 
				hkcu.Close();
			return buyURL;
		}

		#endregion

		#region Load Functions
		/// <summary>
		/// Clears and refills the iPod track list with one row per track: Title as the item text,
		/// then Artist, Album and the track Id as subitems 1 to 3. Handlers look tracks up again by
		/// the Id in subitem 3, so that column order must stay in step.
		/// </summary>
		public void LoadTracksInListView()
		{	
			_artists.Clear();
			_albums.Clear();
			_titles.Clear();
			_iPodTrackListView.Items.Clear();

			if(_isConnected)
			{		
				foreach(Track track in Program._iPod.Tracks)
				{
					ListViewItem item = _iPodTrackListView.Items.Add(track.Title);
					item.SubItems.Add(track.Artist);
					item.SubItems.Add(track.Album);
			
					// The Contains checks keep the three lists distinct: three tracks from one
					// album add that album once.
					if (!_artists.Contains(track.Artist))
						_artists.Add(track.Artist);
					if (!_albums.Contains(track.Album))
						_albums.Add(track.Album);
					if (!_titles.Contains(track.Title))
						_titles.Add(track.Title);
					item.SubItems.Add(Convert.ToString(track.Id));
				}
			}

		}
		
		/// <summary>
		/// Adds rows for the playlist named by the combo box in the same layout as the main list,
		/// with the Id in subitem 3. It does not clear the view first, and when no playlist has
		/// that name nothing is added.
		/// </summary>
		public void LoadTracksInPlaylist()
		{
			Playlist pl = Program._iPod.Playlists.GetPlaylistByName((string)_playlistComboBox.SelectedItem);
			
			if(pl != null)
			{
				ListViewItem item;
				foreach(SharePodLib.Parsers.iTunesDB.Track track in pl.Tracks())
				{
					item = _playlistListView.Items.Add(track.Title);
					item.SubItems.Add(track.Artist);
					item.SubItems.Add(track.Album);
					item.SubItems.Add(Convert.ToString(track.Id));
				}
			}
		}		

		/// <summary>
		/// Lists the name of every playlist except the master one and also puts the first name into
		/// the combo box text.
		/// </summary>
		public void LoadPlaylists()
		{
			_playlistComboBox.Items.Clear();
			
			foreach(Playlist pl in Program._iPod.Playlists)
			{
				if(!pl.IsMaster)
				{
					_playlistComboBox.Items.Add(pl.Name);
				}
			}
			
			if (_playlistComboBox.Items.Count > 0)
				_playlistComboBox.Text = (string)_playlistComboBox.Items[0];
		}
		
		private void LoadRestorePoints()
		{
			//load the backup restore points in the restore points listview, in place of any listed before
			_restoreListView.Items.Clear();
			// GetBackups may return null, which leaves the restore list empty.
			FileInfo[] fi = IPodBackup.GetBackups(Program._iPod);
			if (fi != null)
			{
				foreach (FileInfo f in fi)
				{
					// Only the creation time is shown, so two backups made in the same minute
					// appear as identical entries; the Tag keeps which file each one is.
					_restoreListView.Items.Add(f.CreationTime.ToShortDateString() + " " + f.CreationTime.ToShortTimeString()).Tag = f.FullName;
				}
			}
		}

		#endregion
		
		#region ListView handlers

		/// <summary>
		/// Clicking the column already sorted flips its direction; clicking another column sorts it
		/// ascending. For example, Artist then Artist again gives descending artist order, and
		/// Title after that gives ascending title order.
		/// </summary>
		private void _iPodTrackListView_ColumnClick(object sender, ColumnClickEventArgs e)
		{
			
			//Set the ListViewItemSorter property to a new object. 
		      _iPodTrackListView.ListViewItemSorter = lvwColumnSorterString;
			
		      // Determine what the last sort order was and change it.
		      if (e.Column == lvwColumnSorterString.SortColumn)
		      {
		         // Reverse the current sort direction for this column.
		         if (lvwColumnSorterString.Order == SortOrder.Ascending)
		         {
		            lvwColumnSorterString.Order = SortOrder.Descending;
		         }
		         else
		         {
		            lvwColumnSorterString.Order = SortOrder.Ascending;
		         }
		      }
		      else
		      {
		         // Set the column number that is to be sorted; default to ascending.
				 lvwColumnSorterString.SortColumn = e.Column;
		         lvwColumnSorterString.Order = SortOrder.Ascending;
		      }
			
		      // Perform the sort with these new sort options.
		      _iPodTrackListView.Sort();

		}
		
		/// <summary>
		/// Copies the selected tracks off the iPod through SyncStatusForm. With an evaluation
		/// license and more selected rows than NumTracksForEval, the limit form is shown and the
		/// handler returns before anything is queued, leaving _trackList empty.
		/// </summary>
		private void downloadToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (_iPodTrackListView.SelectedItems != null)
			{
				_trackList.Clear();
				
				if (license.IsEvaluation && _iPodTrackListView.SelectedItems.Count > NumTracksForEval)
				{
					string limit = "You currently have " + _iPodTrackListView.SelectedItems.Count + " tracks queued for restore.  The evaluation version of MusicSafe only allows " + NumTracksForEval + " songs to be added to your iPod at a time.\n\nTo copy all the music you want to your iPod, buy MusicSafe now!";
					LimitationForm lf = new LimitationForm(limit);
					lf.ShowDialog();
					return;
				}
					
				foreach (ListViewItem i in _iPodTrackListView.SelectedItems)
				{
					// The Id in subitem 3 is parsed back to an int and looked up; rows whose track
					// can no longer be found are skipped.
					Track track = Program._iPod.Tracks.FindById(Convert.ToInt32(i.SubItems[3].Text));
					if (track != null)
					{
						_trackList.Add(track);
					}
				}

				SyncStatusForm syncstatus = new SyncStatusForm(this, _trackList, _newTrackList, true);
				syncstatus.ShowDialog();
				
			}
		}
		
		#endregion	
		
		#region Panel Button Handlers
		private void _saveButton_Click(object sender, EventArgs e)
		{
			// Writes the pending changes to the iPod's database.
			Program._iPod.SaveChanges();
		}
		
		/// <summary>
		/// Panel switching: hide everything registered in panels, then show the wanted panel.
		/// </summary>
		private void _backupButton_Click(object sender, EventArgs e)
		{
			HideAllPanels();
			_backupPanel.Show();
		}
		
		/// <summary>
		/// Eject comes before Close, so if eject throws, the form stays open and the error message
		/// is shown.
		/// </summary>
		private void _ejectIpodButton_Click(object sender, EventArgs e)
		{
			DialogResult results = MessageBox.Show("Are you sure you want to eject your iPod and exit?", "Exit Confirmation", MessageBoxButtons.YesNo);
		
			if(results == DialogResult.Yes)
			{
				try
				{
					Program._iPod.Eject();
					this.Close();
				}
				catch(Exception exc)
				{
					MessageBox.Show("The iPod could not be ejected: " + exc.Message, "Eject failed");
				}
				
			}
			
		}
		
		#endregion
		
		/// <summary>
		/// Adds picked audio files to the list of files to copy to the iPod. A path already in the
		/// list is skipped, as is a name that doesn't end in one of the five extensions, and the
		/// list is then sorted.
		/// </summary>
		private void _selectFilesButton_Click(object sender, EventArgs e)
		{
			OpenFileDialog fileRestore = new OpenFileDialog();
			fileRestore.Multiselect = true; //allow multiple file selection
			fileRestore.Title = "Select Files to Restore";
			// CheckFileExists is off, so typed names of files that do not exist can come back from
			// the dialog and get listed.
			fileRestore.CheckFileExists = false;
			fileRestore.CheckPathExists = true;
			fileRestore.AddExtension = true;
			fileRestore.Filter = "Audio Files(.mp3, .m4a, .m4v, .mp4, .wav)|*.mp3;*.m4a;*.m4v;*.mp4;*.wav";

			if (fileRestore.ShowDialog() == DialogResult.Cancel)
				return;
			
			bool exists = false;
					
			//make sure there are no files already added to the list
			foreach (String s in fileRestore.FileNames)
			{
				// Duplicates are found by exact string match of the full path against each row's
				// text.
				foreach (ListViewItem i in _filesToAddListView.Items)
				{
					if (s == i.Text)
					{
						exists = true;
						break;
					}
				}
				if(!exists)
				{
					// Only names ending in one of the dialog filter's extensions are listed, in any case.
					string lower = s.ToLower();
					if(lower.EndsWith("mp3") || lower.EndsWith("m4a") || lower.EndsWith("m4v") || lower.EndsWith("mp4") || lower.EndsWith("wav"))
					{
						ListViewItem item = new ListViewItem(s);
						_filesToAddListView.Items.Add(item);
					}
				}

				// The flag is reset for each picked file so one duplicate does not block the files
				// after it.
				exists = false;
			}
			
			_filesToAddListView.Sort();
		}
	}
}
