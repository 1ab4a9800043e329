/*
 * A two-pane window: the player side uses SA260Driver, the computer side DiskDriver, and each pane
 * has a drive combo, a folder tree and a song list. Each list's Tag holds the tree node it
 * currently shows; player nodes carry an int folder id and computer nodes a DirectoryInfo, and
 * drops and deletes read their source folder from those Tags. Starting a drag from a list sets
 * m_bDragDropRunning and remembers both selected nodes; while it is set, tree selection only
 * updates the remembered drop node instead of reloading lists. Player operations return an
 * ActionReport that ApplyKeyReport applies to the player list, while computer drops reload the
 * computer list.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace GoGearManager
{
	/// <summary>
	/// Main form of application
	/// </summary>
	public partial class MainForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.SplitContainer sptKeyDisk;
		private System.Windows.Forms.Panel pnlKeyBrowser;
		private System.Windows.Forms.ComboBox cmbKeyDrives;
		/// <summary>
		/// Key Drive Treeview
		/// </summary>
		private System.Windows.Forms.SplitContainer sptKeyTreeList;
		private System.Windows.Forms.TreeView tvKeyTree;
		private System.Windows.Forms.ListView lvKeyList;
		private System.Windows.Forms.ColumnHeader KeyFile;
		private System.Windows.Forms.ColumnHeader KeyTrackNum;
		private System.Windows.Forms.ColumnHeader KeyArtist;
		private System.Windows.Forms.ColumnHeader KeyTitle;
		private System.Windows.Forms.ColumnHeader KeyAlbum;
		private System.Windows.Forms.ColumnHeader KeyTime;
		private System.Windows.Forms.ColumnHeader KeyYear;
		private System.Windows.Forms.ColumnHeader KeyBitRate;
		private System.Windows.Forms.ColumnHeader KeySampingRate;
		private System.Windows.Forms.ColumnHeader KeyEncoding;
		private System.Windows.Forms.ColumnHeader KeyGenre;
		private System.Windows.Forms.SplitContainer sptDiskTreeList;
		/// <summary>
		/// Disk Drive Treeview
		/// </summary>


		private System.Windows.Forms.TreeView tvDiskTree;
		private System.Windows.Forms.ListView lvDiskList;
		private System.Windows.Forms.ColumnHeader File;
		private System.Windows.Forms.ColumnHeader TrackNum;
		private System.Windows.Forms.ColumnHeader Artist;
		private System.Windows.Forms.ColumnHeader Title;
		private System.Windows.Forms.ColumnHeader Album;
		private System.Windows.Forms.ColumnHeader Time;
		private System.Windows.Forms.ColumnHeader Year;
		private System.Windows.Forms.ColumnHeader BitRate;
		private System.Windows.Forms.ColumnHeader SampingRate;
		private System.Windows.Forms.ColumnHeader Encoding;
		private System.Windows.Forms.ColumnHeader Genre;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ImageList Folder;
		private System.Windows.Forms.ComboBox cmdDiskDrives;
		/// <summary>
		/// Replaced, and the old one disposed, each time a player drive is picked; also disposed
		/// with the form.
		/// </summary>
		private SA260Driver m_keyDriver;
		private DiskDriver m_diskDriver;
		/// <summary>
		/// True only while DoDragDrop runs inside one of the ItemDrag handlers.
		/// </summary>
		private bool m_bDragDropRunning;
		/// <summary>
		/// Contextnode of treeview
		/// </summary>
		private TreeNode m_currentKeyDropNode;
		/// <summary>
		/// Null outside a drag started here, so the drag handlers refuse data dragged in from
		/// elsewhere.
		/// </summary>
		private TreeNode m_currentDiskDropNode;
		private System.Resources.ResourceManager m_Resources;
		public MainForm()
		{
			try
			{
				//
				// Required for Windows Form Designer support
				//
				InitializeComponent();
				InitCombos();
				m_bDragDropRunning = false;
			}
			catch
			{
				// Releases what InitializeComponent already created before the exception leaves
				// the constructor.
				base.Dispose(true);
				throw;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		private void DisposeMembers()
		{
			if (components != null)
			{
				components.Dispose();
			}
			if (m_keyDriver != null)
			{
				m_keyDriver.Dispose();
			}
			if (m_diskDriver != null)
			{
				(m_diskDriver as IDisposable).Dispose();
			}
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
			this.sptKeyDisk = new System.Windows.Forms.SplitContainer();
			this.pnlKeyBrowser = new System.Windows.Forms.Panel();
			this.sptKeyTreeList = new System.Windows.Forms.SplitContainer();
			this.tvKeyTree = new System.Windows.Forms.TreeView();
			this.Folder = new System.Windows.Forms.ImageList(this.components);
			this.lvKeyList = new System.Windows.Forms.ListView();
			this.KeyFile = new System.Windows.Forms.ColumnHeader();
			this.KeyTrackNum = new System.Windows.Forms.ColumnHeader();
			this.KeyArtist = new System.Windows.Forms.ColumnHeader();
			this.KeyTitle = new System.Windows.Forms.ColumnHeader();
			this.KeyAlbum = new System.Windows.Forms.ColumnHeader();
			this.KeyTime = new System.Windows.Forms.ColumnHeader();
			this.KeyYear = new System.Windows.Forms.ColumnHeader();
			this.KeyBitRate = new System.Windows.Forms.ColumnHeader();
			this.KeySampingRate = new System.Windows.Forms.ColumnHeader();
			this.KeyEncoding = new System.Windows.Forms.ColumnHeader();
			this.KeyGenre = new System.Windows.Forms.ColumnHeader();
			this.cmbKeyDrives = new System.Windows.Forms.ComboBox();
			this.cmdDiskDrives = new System.Windows.Forms.ComboBox();
			this.sptDiskTreeList = new System.Windows.Forms.SplitContainer();
			this.tvDiskTree = new System.Windows.Forms.TreeView();
			this.lvDiskList = new System.Windows.Forms.ListView();
			this.File = new System.Windows.Forms.ColumnHeader();
			this.TrackNum = new System.Windows.Forms.ColumnHeader();
			this.Artist = new System.Windows.Forms.ColumnHeader();
			this.Title = new System.Windows.Forms.ColumnHeader();
			this.Album = new System.Windows.Forms.ColumnHeader();
			this.Time = new System.Windows.Forms.ColumnHeader();
			this.Year = new System.Windows.Forms.ColumnHeader();
			this.BitRate = new System.Windows.Forms.ColumnHeader();
			this.SampingRate = new System.Windows.Forms.ColumnHeader();
			this.Encoding = new System.Windows.Forms.ColumnHeader();
			this.Genre = new System.Windows.Forms.ColumnHeader();
			this.sptKeyDisk.Panel1.SuspendLayout();
			this.sptKeyDisk.Panel2.SuspendLayout();
			this.sptKeyDisk.SuspendLayout();
			this.pnlKeyBrowser.SuspendLayout();
			this.sptKeyTreeList.Panel1.SuspendLayout();
			this.sptKeyTreeList.Panel2.SuspendLayout();
			this.sptKeyTreeList.SuspendLayout();
			this.sptDiskTreeList.Panel1.SuspendLayout();
			this.sptDiskTreeList.Panel2.SuspendLayout();
			this.sptDiskTreeList.SuspendLayout();
			this.SuspendLayout();
			// 
			// sptKeyDisk
			// 
			resources.ApplyResources(this.sptKeyDisk, "sptKeyDisk");
			this.sptKeyDisk.Name = "sptKeyDisk";
			// 
			// sptKeyDisk.Panel1
			// 
			this.sptKeyDisk.Panel1.Controls.Add(this.pnlKeyBrowser);
			// 
			// sptKeyDisk.Panel2
			// 
			this.sptKeyDisk.Panel2.Controls.Add(this.cmdDiskDrives);
			this.sptKeyDisk.Panel2.Controls.Add(this.sptDiskTreeList);
			// 
			// pnlKeyBrowser
			// 
			resources.ApplyResources(this.pnlKeyBrowser, "pnlKeyBrowser");
			this.pnlKeyBrowser.Controls.Add(this.sptKeyTreeList);
			this.pnlKeyBrowser.Controls.Add(this.cmbKeyDrives);
			this.pnlKeyBrowser.Name = "pnlKeyBrowser";
			// 
			// sptKeyTreeList
			// 
			resources.ApplyResources(this.sptKeyTreeList, "sptKeyTreeList");
			this.sptKeyTreeList.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.sptKeyTreeList.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
			this.sptKeyTreeList.Name = "sptKeyTreeList";
			// 
			// sptKeyTreeList.Panel1
			// 
			this.sptKeyTreeList.Panel1.Controls.Add(this.tvKeyTree);
			// 
			// sptKeyTreeList.Panel2
			// 
			this.sptKeyTreeList.Panel2.Controls.Add(this.lvKeyList);
			// 
			// tvKeyTree
			// 
			this.tvKeyTree.AllowDrop = true;
			resources.ApplyResources(this.tvKeyTree, "tvKeyTree");
			this.tvKeyTree.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.tvKeyTree.HideSelection = false;
			this.tvKeyTree.ImageList = this.Folder;
			this.tvKeyTree.Name = "tvKeyTree";
			this.tvKeyTree.DragLeave += new System.EventHandler(this.tvKeyTree_DragLeave);
			this.tvKeyTree.DragDrop += new System.Windows.Forms.DragEventHandler(this.tvKeyTree_DragDrop);
			this.tvKeyTree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvKeyTree_AfterSelect);
			this.tvKeyTree.DragEnter += new System.Windows.Forms.DragEventHandler(this.tvKeyTree_DragEnter);
			this.tvKeyTree.DragOver += new System.Windows.Forms.DragEventHandler(this.tvKeyTree_DragOver);
			// 
			// Folder
			// 
			this.Folder.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("Folder.ImageStream")));
			this.Folder.TransparentColor = System.Drawing.Color.Transparent;
			this.Folder.Images.SetKeyName(0, "Folder.bmp");
			// 
			// lvKeyList
			// 
			this.lvKeyList.AllowDrop = true;
			resources.ApplyResources(this.lvKeyList, "lvKeyList");
			this.lvKeyList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.KeyFile,
            this.KeyTrackNum,
            this.KeyArtist,
            this.KeyTitle,
            this.KeyAlbum,
            this.KeyTime,
            this.KeyYear,
            this.KeyBitRate,
            this.KeySampingRate,
            this.KeyEncoding,
            this.KeyGenre});
			this.lvKeyList.FullRowSelect = true;
			this.lvKeyList.HideSelection = false;
			this.lvKeyList.Name = "lvKeyList";
			this.lvKeyList.UseCompatibleStateImageBehavior = false;
			this.lvKeyList.View = System.Windows.Forms.View.Details;
			this.lvKeyList.DragDrop += new System.Windows.Forms.DragEventHandler(this.lvKeyList_DragDrop);
			this.lvKeyList.DragEnter += new System.Windows.Forms.DragEventHandler(this.lvKeyList_DragEnter);
			this.lvKeyList.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lvKeyList_KeyDown);
			this.lvKeyList.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.lvKeyList_ItemDrag);
			// 
			// KeyFile
			// 
			resources.ApplyResources(this.KeyFile, "KeyFile");
			// 
			// KeyTrackNum
			// 
			resources.ApplyResources(this.KeyTrackNum, "KeyTrackNum");
			// 
			// KeyArtist
			// 
			resources.ApplyResources(this.KeyArtist, "KeyArtist");
			// 
			// KeyTitle
			// 
			resources.ApplyResources(this.KeyTitle, "KeyTitle");
			// 
			// KeyAlbum
			// 
			resources.ApplyResources(this.KeyAlbum, "KeyAlbum");
			// 
			// KeyTime
			// 
			resources.ApplyResources(this.KeyTime, "KeyTime");
			// 
			// KeyYear
			// 
			resources.ApplyResources(this.KeyYear, "KeyYear");
			// 
			// KeyBitRate
			// 
			resources.ApplyResources(this.KeyBitRate, "KeyBitRate");
			// 
			// KeySampingRate
			// 
			resources.ApplyResources(this.KeySampingRate, "KeySampingRate");
			// 
			// KeyEncoding
			// 
			resources.ApplyResources(this.KeyEncoding, "KeyEncoding");
			// 
			// KeyGenre
			// 
			resources.ApplyResources(this.KeyGenre, "KeyGenre");
			// 
			// cmbKeyDrives
			// 
			resources.ApplyResources(this.cmbKeyDrives, "cmbKeyDrives");
			this.cmbKeyDrives.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbKeyDrives.FormattingEnabled = true;
			this.cmbKeyDrives.Name = "cmbKeyDrives";
			this.cmbKeyDrives.SelectedIndexChanged += new System.EventHandler(this.cmbKeyDrives_SelectedIndexChanged);
			// 
			// cmdDiskDrives
			// 
			resources.ApplyResources(this.cmdDiskDrives, "cmdDiskDrives");
			this.cmdDiskDrives.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmdDiskDrives.FormattingEnabled = true;
			this.cmdDiskDrives.Name = "cmdDiskDrives";
			this.cmdDiskDrives.SelectedIndexChanged += new System.EventHandler(this.cmdDiskDrives_SelectedIndexChanged);
			// 
			// sptDiskTreeList
			// 
			resources.ApplyResources(this.sptDiskTreeList, "sptDiskTreeList");
			this.sptDiskTreeList.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.sptDiskTreeList.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
			this.sptDiskTreeList.Name = "sptDiskTreeList";
			// 
			// sptDiskTreeList.Panel1
			// 
			this.sptDiskTreeList.Panel1.Controls.Add(this.tvDiskTree);
			// 
			// sptDiskTreeList.Panel2
			// 
			this.sptDiskTreeList.Panel2.Controls.Add(this.lvDiskList);
			// 
			// tvDiskTree
			// 
			this.tvDiskTree.AllowDrop = true;
			resources.ApplyResources(this.tvDiskTree, "tvDiskTree");
			this.tvDiskTree.HideSelection = false;
			this.tvDiskTree.ImageList = this.Folder;
			this.tvDiskTree.Name = "tvDiskTree";
			this.tvDiskTree.DragLeave += new System.EventHandler(this.tvDiskTree_DragLeave);
			this.tvDiskTree.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.tvDiskTree_BeforeExpand);
			this.tvDiskTree.DragDrop += new System.Windows.Forms.DragEventHandler(this.tvDiskTree_DragDrop);
			this.tvDiskTree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvDiskTree_AfterSelect);
			this.tvDiskTree.DragEnter += new System.Windows.Forms.DragEventHandler(this.tvDiskTree_DragEnter);
			this.tvDiskTree.DragOver += new System.Windows.Forms.DragEventHandler(this.tvDiskTree_DragOver);
			// 
			// lvDiskList
			// 
			this.lvDiskList.AllowDrop = true;
			resources.ApplyResources(this.lvDiskList, "lvDiskList");
			this.lvDiskList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.File,
            this.TrackNum,
            this.Artist,
            this.Title,
            this.Album,
            this.Time,
            this.Year,
            this.BitRate,
            this.SampingRate,
            this.Encoding,
            this.Genre});
			this.lvDiskList.FullRowSelect = true;
			this.lvDiskList.HideSelection = false;
			this.lvDiskList.Name = "lvDiskList";
			this.lvDiskList.UseCompatibleStateImageBehavior = false;
			this.lvDiskList.View = System.Windows.Forms.View.Details;
			this.lvDiskList.DragDrop += new System.Windows.Forms.DragEventHandler(this.lvDiskList_DragDrop);
			this.lvDiskList.DragEnter += new System.Windows.Forms.DragEventHandler(this.lvDiskList_DragEnter);
			this.lvDiskList.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.lvDiskList_ItemDrag);
			// 
			// File
			// 
			resources.ApplyResources(this.File, "File");
			// 
			// TrackNum
			// 
			resources.ApplyResources(this.TrackNum, "TrackNum");
			// 
			// Artist
			// 
			resources.ApplyResources(this.Artist, "Artist");
			// 
			// Title
			// 
			resources.ApplyResources(this.Title, "Title");
			// 
			// Album
			// 
			resources.ApplyResources(this.Album, "Album");
			// 
			// Time
			// 
			resources.ApplyResources(this.Time, "Time");
			// 
			// Year
			// 
			resources.ApplyResources(this.Year, "Year");
			// 
			// BitRate
			// 
			resources.ApplyResources(this.BitRate, "BitRate");
			// 
			// SampingRate
			// 
			resources.ApplyResources(this.SampingRate, "SampingRate");
			// 
			// Encoding
			// 
			resources.ApplyResources(this.Encoding, "Encoding");
			// 
			// Genre
			// 
			resources.ApplyResources(this.Genre, "Genre");
			// 
			// MainForm
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.sptKeyDisk);
			this.Name = "MainForm";
			this.sptKeyDisk.Panel1.ResumeLayout(false);
			this.sptKeyDisk.Panel2.ResumeLayout(false);
			this.sptKeyDisk.ResumeLayout(false);
			this.pnlKeyBrowser.ResumeLayout(false);
			this.sptKeyTreeList.Panel1.ResumeLayout(false);
			this.sptKeyTreeList.Panel2.ResumeLayout(false);
			this.sptKeyTreeList.ResumeLayout(false);
			this.sptDiskTreeList.Panel1.ResumeLayout(false);
			this.sptDiskTreeList.Panel2.ResumeLayout(false);
			this.sptDiskTreeList.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#region My own code

		private void InitCombos()
		{
			// Only the player combo gets a default selection, which at once raises
			// cmbKeyDrives_SelectedIndexChanged and loads the player tree; m_diskDriver stays null
			// until a computer drive is chosen.
			cmdDiskDrives.Items.AddRange(DiskDriver.Drives);
			cmbKeyDrives.Items.AddRange(SA260Driver.AvailableDrives);
			if (cmbKeyDrives.Items.Count != 0)
			{
				cmbKeyDrives.SelectedIndex = 0;
			}
			m_Resources = new System.Resources.ResourceManager("GoGearManager.Globals", typeof(MainForm).Assembly);
		}

		#region Events from InitializedComponent

		private void cmbKeyDrives_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (m_keyDriver != null)
			{
				m_keyDriver.Dispose();
			}
			var cmbItem = cmbKeyDrives.SelectedItem as DriveWrapper;
			m_keyDriver = new SA260Driver(cmbItem.Drive);
			m_keyDriver.LoadTreeview(tvKeyTree);
			// Assumes this folder path exists on the player; selecting it raises AfterSelect,
			// which fills the player list.
			tvKeyTree.SelectedNode = tvKeyTree.Nodes["_system"].Nodes["media"].Nodes["audio"];
		}

		private void cmdDiskDrives_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			DriveInfo diskdrive = null;
			var cmbItem = cmdDiskDrives.SelectedItem as DriveWrapper;
			diskdrive = cmbItem.Drive;
			m_diskDriver = new DiskDriver(diskdrive);
			m_diskDriver.LoadTreeview(tvDiskTree);
			// Clears the shown folder so drops onto the computer list have no target until a
			// folder is selected in the new tree.
			lvDiskList.Tag = null;
		}



		private void tvDiskTree_BeforeExpand(object sender, System.Windows.Forms.TreeViewCancelEventArgs e)
		{
			// Children are loaded only when a node is first expanded.
			m_diskDriver.LoadTreeSubItems(e.Node);
		}

		private void tvDiskTree_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			DirectoryInfo directory = null;
			if (m_bDragDropRunning)
			{
				// Don't allow a selection change during Drag/Drop operation
				m_currentDiskDropNode = e.Node;
			}
			else
			{
				// Computer nodes carry a DirectoryInfo; the list Tag then records which node the
				// list shows.
				directory = e.Node.Tag as DirectoryInfo;
				m_diskDriver.LoadListview(lvDiskList, directory);
				lvDiskList.Tag = e.Node;
			}
		}

		private void tvKeyTree_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			if (m_bDragDropRunning)
			{
				// Don't allow a selection change during Drag/Drop operation
				m_currentKeyDropNode = e.Node;
			}
			else
			{
				// Player nodes carry a boxed int folder id.
				m_keyDriver.LoadListview(lvKeyList, (int)e.Node.Tag);
				lvKeyList.Tag = e.Node;
			}
		}

		private void lvKeyList_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode != Keys.Delete)
			{
				return;
			}
			// Copied first: each removed song leaves the selection
			ListViewItem[] items = new ListViewItem[lvKeyList.SelectedItems.Count];
			lvKeyList.SelectedItems.CopyTo(items, 0);
			foreach (ListViewItem item in items)
			{
				// The report only holds Remove actions, so the folder argument 0 is never
				// compared.
				ApplyKeyReport(m_keyDriver.Remove(item.Tag as KeySong, (int)(lvKeyList.Tag as TreeNode).Tag), 0);
			}
		}

		/// <summary>
		/// Applies a player driver's report to the player list: a Remove takes the song's row out,
		/// an Add into the folder the list shows puts the song in. A failed report changes no list,
		/// the driver has already told the user.
		/// </summary>
		private void ApplyKeyReport(SA260Driver.ActionReport report, int to)
		{
			if (report.result != SA260Driver.DiskResult.Ok)
			{
				return;
			}
			// Adds are matched against this node: copying into folder 5 while the list shows
			// folder 5 adds a row, any other folder adds nothing.
			TreeNode shown = lvKeyList.Tag as TreeNode;
			foreach (SA260Driver.Action act in report.actions)
			{
				if (act.actionType == SA260Driver.ActionType.Remove)
				{
					foreach (ListViewItem item in lvKeyList.Items)
					{
						// Only the first row with the removed song id is taken out.
						if ((item.Tag as KeySong).SongId == act.songId)
						{
							lvKeyList.Items.Remove(item);
							break;
						}
					}
				}
				else if (shown != null && (int)shown.Tag == to)
				{
					m_keyDriver.AddSongToListView(lvKeyList, act.songId);
				}
			}
		}

		#region Key to Disk Copy

		private void lvKeyList_ItemDrag(object sender, ItemDragEventArgs e)
		{
			ListViewItem listItem = e.Item as ListViewItem;
			m_bDragDropRunning = true;
			// Store the current Tree node
			m_currentKeyDropNode = tvKeyTree.SelectedNode;
			m_currentDiskDropNode = tvDiskTree.SelectedNode;
			// Blocks until drop or cancel; the item's Tag object is the drag data, so targets test
			// it by type, and Move is offered only from the player list.
			this.DoDragDrop(listItem.Tag, DragDropEffects.Copy | DragDropEffects.Move);
			// Restore tree node selection
			// Zero out the remembered node
			tvKeyTree.SelectedNode = lvKeyList.Tag as TreeNode;
			tvDiskTree.SelectedNode = lvDiskList.Tag as TreeNode;
			m_currentKeyDropNode = null;
			m_currentDiskDropNode = null;
			m_bDragDropRunning = false;
		}

		private void tvKeyTree_DragEnter(object sender, DragEventArgs e)
		{
			e.Effect = DragDropEffects.None;
			// Effect None refuses drags that did not start in this form.
			if (m_currentKeyDropNode == null)
			{
				return;
			}
			if (tvKeyTree.Focused == false)
			{
				// Select Tree & treenode to enable scroll during DragOver
				tvKeyTree.Focus();
			}
			if (e.Data.GetDataPresent(typeof(Song)))
			{
				// Copy
				e.Effect = DragDropEffects.Copy;
			}
			else if (e.Data.GetDataPresent(typeof(KeySong)))
			{
				// Copy if the CTRL key is pressed
				if ((e.AllowedEffect & DragDropEffects.Copy) != 0 && (e.KeyState & 8) != 0)
				{
					e.Effect = DragDropEffects.Copy;
				}
				// Move
				else if ((e.AllowedEffect & DragDropEffects.Move) != 0 && (e.KeyState & 8) == 0)
				{
					e.Effect = DragDropEffects.Move;
				}
			}
		}

		private void tvKeyTree_DragOver(object sender, DragEventArgs e)
		{
			Point client = default(Point);
			TreeViewHitTestInfo hitTest = null;
			e.Effect = DragDropEffects.None;
			if (m_currentKeyDropNode == null)
			{
				return;
			}
			// Screen co-ords >> Control co-ords
			client = new Point(e.X, e.Y);
			client = tvKeyTree.PointToClient(client);
			hitTest = tvKeyTree.HitTest(client);
			// Selecting the hovered node while the drag flag is set only records it in
			// m_currentKeyDropNode, which DragDrop then uses as the target.
			if (hitTest.Node != null)
			{
				// Highlight the node the cursor is over & expand it
				if (hitTest.Node != tvKeyTree.SelectedNode)
				{
					tvKeyTree.SelectedNode = hitTest.Node;
				}
				// Auto expand
				if (hitTest.Node.Nodes.Count != 0 && !hitTest.Node.IsExpanded)
				{
					hitTest.Node.Expand();
				}
			}
			if (e.Data.GetDataPresent(typeof(Song)))
			{
				// Copy
				e.Effect = DragDropEffects.Copy;
			}
			else if (e.Data.GetDataPresent(typeof(KeySong)))
			{
				// Copy if the CTRL key is pressed
				if ((e.AllowedEffect & DragDropEffects.Copy) != 0 && (e.KeyState & 8) != 0)
				{
					e.Effect = DragDropEffects.Copy;
				}
				// Move
				else if ((e.AllowedEffect & DragDropEffects.Move) != 0 && (e.KeyState & 8) == 0)
				{
					e.Effect = DragDropEffects.Move;
				}
			}
		}

		private void tvKeyTree_DragLeave(object sender, System.EventArgs e)
		{
			// Leaving the tree undoes the hover selection.
			tvKeyTree.SelectedNode = lvKeyList.Tag as TreeNode;
		}

		private void tvKeyTree_DragDrop(object sender, DragEventArgs e)
		{
			DropOnKeyFolder(e, m_currentKeyDropNode);
		}

		private void lvKeyList_DragEnter(object sender, DragEventArgs e)
		{
			if (m_currentKeyDropNode == null)
			{
				return;
			}
			// Copy
			if (e.Data.GetDataPresent(typeof(Song)))
			{
				e.Effect = DragDropEffects.Copy;
			}
		}

		private void lvKeyList_DragDrop(object sender, DragEventArgs e)
		{
			DropOnKeyFolder(e, lvKeyList.Tag as TreeNode);
		}

		/// <summary>
		/// A Song from the computer is copied into player folder "target"; a KeySong from the
		/// folder the player list shows is moved there, or copied with the Copy effect (Ctrl).
		/// </summary>
		private void DropOnKeyFolder(DragEventArgs e, TreeNode target)
		{
			SA260Driver.ActionReport report = null;
			// Tree drops pass the hovered node, list drops the shown node; both carry an int
			// folder id.
			int to = (int)target.Tag;
			if (e.Data.GetDataPresent(typeof(Song)))
			{
				Song song = e.Data.GetData(typeof(Song)) as Song;
				report = m_keyDriver.CopyFromDisk(song, new FileInfo(song.FilePath).Directory, to);
			}
			else if (e.Data.GetDataPresent(typeof(KeySong)))
			{
				KeySong song = e.Data.GetData(typeof(KeySong)) as KeySong;
				// A player song can only be dragged from the player list, so its source folder is
				// the one that list shows.
				int from = (int)(lvKeyList.Tag as TreeNode).Tag;
				if (e.Effect == DragDropEffects.Move)
				{
					report = m_keyDriver.Move(song, from, to);
				}
				else
				{
					// A Ctrl copy within the player reuses CopyFromDisk, reading the song from its
					// current player folder.
					report = m_keyDriver.CopyFromDisk(song, m_keyDriver.GetFolder(from), to);
				}
			}
			// Stays null when the data is neither song type, so nothing is applied.
			if (report != null)
			{
				ApplyKeyReport(report, to);
			}
		}
		#endregion

		#region Disk to Key Copy

		private void lvDiskList_ItemDrag(object sender, ItemDragEventArgs e)
		{
			ListViewItem listItem = e.Item as ListViewItem;
			m_bDragDropRunning = true;
			// Store the current Tree node
			m_currentKeyDropNode = tvKeyTree.SelectedNode;
			m_currentDiskDropNode = tvDiskTree.SelectedNode;
			// Computer songs can only be copied, never moved.
			this.DoDragDrop(listItem.Tag, DragDropEffects.Copy);
			// Restore tree node selection
			// Zero out the remembered node
			tvKeyTree.SelectedNode = lvKeyList.Tag as TreeNode;
			tvDiskTree.SelectedNode = lvDiskList.Tag as TreeNode;
			m_currentKeyDropNode = null;
			m_currentDiskDropNode = null;
			m_bDragDropRunning = false;
		}

		private void lvDiskList_DragEnter(object sender, DragEventArgs e)
		{
			if (m_currentDiskDropNode == null)
			{
				return;
			}
			// Copy
			if (e.Data.GetDataPresent(typeof(KeySong)))
			{
				e.Effect = DragDropEffects.Copy;
			}
		}

		private void tvDiskTree_DragEnter(object sender, DragEventArgs e)
		{
			e.Effect = DragDropEffects.None;
			if (m_currentDiskDropNode == null)
			{
				return;
			}
			// Copy
			if (e.Data.GetDataPresent(typeof(KeySong)))
			{
				if (tvDiskTree.Focused == false)
				{
					// Select Tree & treenode to enable scroll during DragOver
					tvDiskTree.Focus();
				}
				// Computer tree drops accept only player songs.
				e.Effect = DragDropEffects.Copy;
			}
		}

		private void tvDiskTree_DragOver(object sender, DragEventArgs e)
		{
			System.Drawing.Point client = default(System.Drawing.Point);
			TreeViewHitTestInfo hitTest = null;
			e.Effect = DragDropEffects.None;
			if (m_currentDiskDropNode == null)
			{
				return;
			}
			// Copy
			if (e.Data.GetDataPresent(typeof(KeySong)))
			{
				// Screen co-ords >> Control co-ords
				client = new Point(e.X, e.Y);
				client = tvDiskTree.PointToClient(client);
				hitTest = tvDiskTree.HitTest(client);
				if (hitTest.Node != null)
				{
					// Highlight the node the cursor is over & expand it
					if (hitTest.Node != tvDiskTree.SelectedNode)
					{
						tvDiskTree.SelectedNode = hitTest.Node;
					}
					// Auto expand
					if (hitTest.Node.Nodes.Count != 0 && !hitTest.Node.IsExpanded)
					{
						hitTest.Node.Expand();
					}
				}
				// Copy is offered even when the cursor is over no node; the drop then goes to the
				// last hovered node.
				e.Effect = DragDropEffects.Copy;
			}
		}
		private void tvDiskTree_DragLeave(object sender, System.EventArgs e)
		{
			tvDiskTree.SelectedNode = lvDiskList.Tag as TreeNode;
		}

		private void tvDiskTree_DragDrop(object sender, DragEventArgs e)
		{
			DropOnDiskFolder(e, m_currentDiskDropNode);
		}

		private void lvDiskList_DragDrop(object sender, DragEventArgs e)
		{
			DropOnDiskFolder(e, lvDiskList.Tag as TreeNode);
		}

		/// <summary>
		/// Copies a KeySong from the folder the player list shows into computer folder "target";
		/// the computer list is reloaded when it shows that folder.
		/// </summary>
		private void DropOnDiskFolder(DragEventArgs e, TreeNode target)
		{
			KeySong song = e.Data.GetData(typeof(KeySong)) as KeySong;
			DirectoryInfo to = target.Tag as DirectoryInfo;
			// The source folder id again comes from the node the player list shows.
			SA260Driver.ActionReport report = m_keyDriver.CopyToDisk(song, (int)(lvKeyList.Tag as TreeNode).Tag, to);
			TreeNode shown = lvDiskList.Tag as TreeNode;
			// Paths are compared by FullName because the node's DirectoryInfo and the target are
			// separate objects; the list reloads only when it shows the target folder.
			if (report.result == SA260Driver.DiskResult.Ok && shown != null && (shown.Tag as DirectoryInfo).FullName == to.FullName)
			{
				m_diskDriver.LoadListview(lvDiskList, to);
			}
		}

		#endregion


		#endregion

		#endregion

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				try
				{
					// The finally block runs base disposal even if disposing a driver throws.
					DisposeMembers();
				}
				finally
				{
					base.Dispose(true);
				}
			}
			else
			{
				base.Dispose(false);
			}
		}


	}
}
