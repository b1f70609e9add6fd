/*
 * Shows an encrypted storage directory as a browsable folder window. Each folder and file on disk
 * carries a generated hex name, and mCryptoSafe maps each such name to a record holding the
 * visible name, size and write time. RefreshCryptoView lists the directory named by ParentFolder,
 * a backslash-joined chain of stored names under ezCryptoStorageDirPath; the drop, paste, delete,
 * navigation and view-change handlers end by calling it again. Outside files come in through
 * AddFiles, which encrypts them in, while items copied inside the window leave as a DataObjectEx
 * and come back through AddInternalFiles, which reads the shared SelectedDataObjectItems array.
 * Double-clicking a file decrypts it to the temp folder and launches it, and the exit handler
 * offers to store changes before scrubbing the copy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Data;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;

using EZCrypto;
using Utilities;

namespace AlreNor
{
    /// <summary>
    /// The Virtual Folder Form
    /// </summary>
    public class VirtualFolder : System.Windows.Forms.Form
    {
        /// <summary>
        /// Builds the controls only. Image lists, Up-button state and translated texts are set in
        /// VirtualFolder_Load, and mCryptoSafe and the storage paths are public fields that must be
        /// assigned before RefreshCryptoView or any file action runs, since those dereference them.
        /// </summary>
        public VirtualFolder()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Flags for SHGetFileInfo. SHGFI_ICON asks for an icon handle in hIcon and SHGFI_SMALLICON
        /// picks the small size; SHGFI_LARGEICON is zero, so combining it only documents the choice
        /// of the default large size.
        /// </summary>
        public const uint SHGFI_ICON = 0x000000100;     // get icon
        public const uint SHGFI_LARGEICON = 0x000000000;    // get large icon
        public const uint SHGFI_SMALLICON = 0x000000001;    // get small icon
        /// <summary>
        /// Besides its Win32 role of making SHGetFileInfo answer from the passed attributes without
        /// touching the disk, this value doubles as the folder marker in
        /// DataObjectItem.FileAttributes. Files carry FILE_ATTRIBUTE_NORMAL instead, and the
        /// record-level folder tests in this form compare against SHGFI_USEFILEATTRIBUTES.
        /// </summary>
        public const uint SHGFI_USEFILEATTRIBUTES = 0x000000010;  //use passed dwFileAttribute
        /// <summary>
        /// Passed as dwFileAttributes so the shell describes the name as an ordinary file, chosen
        /// by its extension alone.
        /// </summary>
        public const uint FILE_ATTRIBUTE_NORMAL = 0x00000080;
        /// <summary>
        /// Makes SHGetFileInfo fill szTypeName with the shell's type description for the extension.
        /// </summary>
        public const uint SHGFI_TYPENAME = 0x000000400;

        /// <summary>
        /// Managed mirror of the Win32 SHFILEINFO structure; field order and the fixed string sizes
        /// (260 for the display name, 80 for the type name) must match, and Marshal.SizeOf of it is
        /// passed as cbSizeFileInfo.
        /// </summary>
        public struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        };


        /// <summary>
        /// Returns nonzero on success, which GetFileInfo checks before reading the structure; with
        /// SHGFI_ICON the icon handle placed in hIcon belongs to the caller.
        /// </summary>
        [DllImport("shell32.dll")]
        public static extern uint SHGetFileInfo(
            string pszPath,
            uint dwFileAttributes,
            ref SHFILEINFO psfi,
            uint cbSizeFileInfo,
            uint uFlags);

        /// <summary>
        /// user32 window imports; SetLastError on these lets Marshal.GetLastWin32Error read the
        /// failure code after a call.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr SetFocus(IntPtr hWnd);


        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
        [DllImport("user32.dll")]
        static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

        /// <summary>
        /// components owns MyContextMenu, created with it in InitializeComponent; the list view and
        /// menu strip are in Controls and are disposed with the form by base.Dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Designer layout. The context menu items reuse the main menu's handlers for Copy, Delete,
        /// Rename, Up and the four views, and both Paste items go to pasteToolStripMenuItem_Click,
        /// so the two menus act alike. The list view accepts drops, allows label editing for
        /// rename, and shows Type before Size through the column DisplayIndex values. Thumbnails
        /// starts checked, matching the list view's default LargeIcon view, and Load, FormClosing
        /// and Resize are hooked to the form handlers below.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VirtualFolder));
            this.MyContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.viewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.thumbnailsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.iconsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.listToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.detailsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.copyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pasteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.deleteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.renameToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.upToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.MainMenu = new System.Windows.Forms.MenuStrip();
            this.MainMenuFileItem = new System.Windows.Forms.ToolStripMenuItem();
            this.MainMenuFileDeleteItem = new System.Windows.Forms.ToolStripMenuItem();
            this.MainMenuFileRenameItem = new System.Windows.Forms.ToolStripMenuItem();
            this.MainMenuEditItem = new System.Windows.Forms.ToolStripMenuItem();
            this.MainMenuEditCopyItem = new System.Windows.Forms.ToolStripMenuItem();
            this.MainMenuEditPasteItem = new System.Windows.Forms.ToolStripMenuItem();
            this.MainMenuViewItem = new System.Windows.Forms.ToolStripMenuItem();
            this.MainMenuViewThumbnailsItem = new System.Windows.Forms.ToolStripMenuItem();
            this.MainMenuViewIconsItem = new System.Windows.Forms.ToolStripMenuItem();
            this.MainMenuViewListItem = new System.Windows.Forms.ToolStripMenuItem();
            this.MainMenuViewDetailsItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.MainMenuViewUpItem = new System.Windows.Forms.ToolStripMenuItem();
            this.MainMenuPathText = new System.Windows.Forms.ToolStripTextBox();
            this.CryptoStorageViewList = new System.Windows.Forms.ListView();
            this.NameColumn = new System.Windows.Forms.ColumnHeader();
            this.SizeColumn = new System.Windows.Forms.ColumnHeader();
            this.TypeColumn = new System.Windows.Forms.ColumnHeader();
            this.MyContextMenu.SuspendLayout();
            this.MainMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // MyContextMenu
            // 
            this.MyContextMenu.Font = new System.Drawing.Font("Tahoma", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.MyContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.viewToolStripMenuItem,
            this.toolStripSeparator3,
            this.copyToolStripMenuItem,
            this.pasteToolStripMenuItem,
            this.toolStripSeparator2,
            this.deleteToolStripMenuItem,
            this.renameToolStripMenuItem,
            this.toolStripSeparator4,
            this.upToolStripMenuItem});
            this.MyContextMenu.Name = "MyContextMenu";
            this.MyContextMenu.Size = new System.Drawing.Size(153, 176);
            this.MyContextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.MyContextMenu_Opening);
            // 
            // viewToolStripMenuItem
            // 
            this.viewToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.thumbnailsToolStripMenuItem,
            this.iconsToolStripMenuItem,
            this.listToolStripMenuItem,
            this.detailsToolStripMenuItem});
            this.viewToolStripMenuItem.Name = "viewToolStripMenuItem";
            this.viewToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.viewToolStripMenuItem.Text = "View";
            this.viewToolStripMenuItem.DropDownOpening += new System.EventHandler(this.viewToolStripMenuItem_DropDownOpening);
            // 
            // thumbnailsToolStripMenuItem
            // 
            this.thumbnailsToolStripMenuItem.Name = "thumbnailsToolStripMenuItem";
            this.thumbnailsToolStripMenuItem.Size = new System.Drawing.Size(165, 22);
            this.thumbnailsToolStripMenuItem.Text = "Thumbnails";
            this.thumbnailsToolStripMenuItem.Click += new System.EventHandler(this.MainMenuViewThumbnailsItem_Click);
            // 
            // iconsToolStripMenuItem
            // 
            this.iconsToolStripMenuItem.Name = "iconsToolStripMenuItem";
            this.iconsToolStripMenuItem.Size = new System.Drawing.Size(165, 22);
            this.iconsToolStripMenuItem.Text = "Icons";
            this.iconsToolStripMenuItem.Click += new System.EventHandler(this.MainMenuViewIconsItem_Click);
            // 
            // listToolStripMenuItem
            // 
            this.listToolStripMenuItem.Name = "listToolStripMenuItem";
            this.listToolStripMenuItem.Size = new System.Drawing.Size(165, 22);
            this.listToolStripMenuItem.Text = "List";
            this.listToolStripMenuItem.Click += new System.EventHandler(this.MainMenuViewListItem_Click);
            // 
            // detailsToolStripMenuItem
            // 
            this.detailsToolStripMenuItem.Name = "detailsToolStripMenuItem";
            this.detailsToolStripMenuItem.Size = new System.Drawing.Size(165, 22);
            this.detailsToolStripMenuItem.Text = "Details";
            this.detailsToolStripMenuItem.Click += new System.EventHandler(this.MainMenuViewDetailsItem_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(149, 6);
            // 
            // copyToolStripMenuItem
            // 
            this.copyToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("copyToolStripMenuItem.Image")));
            this.copyToolStripMenuItem.Name = "copyToolStripMenuItem";
            this.copyToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.copyToolStripMenuItem.Text = "Copy";
            this.copyToolStripMenuItem.Click += new System.EventHandler(this.MainMenuEditCopyItem_Click);
            // 
            // pasteToolStripMenuItem
            // 
            this.pasteToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("pasteToolStripMenuItem.Image")));
            this.pasteToolStripMenuItem.Name = "pasteToolStripMenuItem";
            this.pasteToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.pasteToolStripMenuItem.Text = "Paste";
            this.pasteToolStripMenuItem.Click += new System.EventHandler(this.pasteToolStripMenuItem_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(149, 6);
            // 
            // deleteToolStripMenuItem
            // 
            this.deleteToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("deleteToolStripMenuItem.Image")));
            this.deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
            this.deleteToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.deleteToolStripMenuItem.Text = "Delete";
            this.deleteToolStripMenuItem.Click += new System.EventHandler(this.MainMenuFileDeleteItem_Click);
            // 
            // renameToolStripMenuItem
            // 
            this.renameToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("renameToolStripMenuItem.Image")));
            this.renameToolStripMenuItem.Name = "renameToolStripMenuItem";
            this.renameToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.renameToolStripMenuItem.Text = "Rename";
            this.renameToolStripMenuItem.Click += new System.EventHandler(this.MainMenuFileRenameItem_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(149, 6);
            // 
            // upToolStripMenuItem
            // 
            this.upToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("upToolStripMenuItem.Image")));
            this.upToolStripMenuItem.Name = "upToolStripMenuItem";
            this.upToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.upToolStripMenuItem.Text = "Up";
            this.upToolStripMenuItem.Click += new System.EventHandler(this.MainMenuViewUpItem_Click);
            // 
            // MainMenu
            // 
            this.MainMenu.AutoSize = false;
            this.MainMenu.BackColor = System.Drawing.Color.LightSteelBlue;
            this.MainMenu.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.MainMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.MainMenuFileItem,
            this.MainMenuEditItem,
            this.MainMenuViewItem,
            this.MainMenuPathText});
            this.MainMenu.Location = new System.Drawing.Point(0, 0);
            this.MainMenu.Name = "MainMenu";
            this.MainMenu.Size = new System.Drawing.Size(606, 27);
            this.MainMenu.Stretch = false;
            this.MainMenu.TabIndex = 2;
            this.MainMenu.Text = "menuStrip1";
            // 
            // MainMenuFileItem
            // 
            this.MainMenuFileItem.BackColor = System.Drawing.Color.LightSteelBlue;
            this.MainMenuFileItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.MainMenuFileDeleteItem,
            this.MainMenuFileRenameItem});
            this.MainMenuFileItem.Name = "MainMenuFileItem";
            this.MainMenuFileItem.Size = new System.Drawing.Size(45, 23);
            this.MainMenuFileItem.Text = "File";
            this.MainMenuFileItem.DropDownOpening += new System.EventHandler(this.MainMenuFileItem_DropDownOpening);
            // 
            // MainMenuFileDeleteItem
            // 
            this.MainMenuFileDeleteItem.Image = ((System.Drawing.Image)(resources.GetObject("MainMenuFileDeleteItem.Image")));
            this.MainMenuFileDeleteItem.Name = "MainMenuFileDeleteItem";
            this.MainMenuFileDeleteItem.Size = new System.Drawing.Size(151, 24);
            this.MainMenuFileDeleteItem.Text = "Delete";
            this.MainMenuFileDeleteItem.ToolTipText = "Delete the selected item(s).";
            this.MainMenuFileDeleteItem.Click += new System.EventHandler(this.MainMenuFileDeleteItem_Click);
            // 
            // MainMenuFileRenameItem
            // 
            this.MainMenuFileRenameItem.Image = ((System.Drawing.Image)(resources.GetObject("MainMenuFileRenameItem.Image")));
            this.MainMenuFileRenameItem.Name = "MainMenuFileRenameItem";
            this.MainMenuFileRenameItem.Size = new System.Drawing.Size(151, 24);
            this.MainMenuFileRenameItem.Text = "Rename";
            this.MainMenuFileRenameItem.ToolTipText = "Rename the selected item";
            this.MainMenuFileRenameItem.Click += new System.EventHandler(this.MainMenuFileRenameItem_Click);
            // 
            // MainMenuEditItem
            // 
            this.MainMenuEditItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.MainMenuEditCopyItem,
            this.MainMenuEditPasteItem});
            this.MainMenuEditItem.Name = "MainMenuEditItem";
            this.MainMenuEditItem.Size = new System.Drawing.Size(48, 23);
            this.MainMenuEditItem.Text = "Edit";
            this.MainMenuEditItem.DropDownOpening += new System.EventHandler(this.MainMenuEditItem_DropDownOpening);
            // 
            // MainMenuEditCopyItem
            // 
            this.MainMenuEditCopyItem.Image = ((System.Drawing.Image)(resources.GetObject("MainMenuEditCopyItem.Image")));
            this.MainMenuEditCopyItem.Name = "MainMenuEditCopyItem";
            this.MainMenuEditCopyItem.Size = new System.Drawing.Size(131, 24);
            this.MainMenuEditCopyItem.Text = "Copy";
            this.MainMenuEditCopyItem.ToolTipText = "Copy selected item(s) to the clipboard";
            this.MainMenuEditCopyItem.Click += new System.EventHandler(this.MainMenuEditCopyItem_Click);
            // 
            // MainMenuEditPasteItem
            // 
            this.MainMenuEditPasteItem.Image = ((System.Drawing.Image)(resources.GetObject("MainMenuEditPasteItem.Image")));
            this.MainMenuEditPasteItem.Name = "MainMenuEditPasteItem";
            this.MainMenuEditPasteItem.Size = new System.Drawing.Size(152, 24);
            this.MainMenuEditPasteItem.Text = "Paste";
            this.MainMenuEditPasteItem.ToolTipText = "Paste item(s) from the clipboard";
            this.MainMenuEditPasteItem.Click += new System.EventHandler(this.pasteToolStripMenuItem_Click);
            // 
            // MainMenuViewItem
            // 
            this.MainMenuViewItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.MainMenuViewThumbnailsItem,
            this.MainMenuViewIconsItem,
            this.MainMenuViewListItem,
            this.MainMenuViewDetailsItem,
            this.toolStripSeparator1,
            this.MainMenuViewUpItem});
            this.MainMenuViewItem.Name = "MainMenuViewItem";
            this.MainMenuViewItem.Size = new System.Drawing.Size(55, 23);
            this.MainMenuViewItem.Text = "View";
            this.MainMenuViewItem.DropDownOpening += new System.EventHandler(this.viewToolStripMenuItem_DropDownOpening);
            // 
            // MainMenuViewThumbnailsItem
            // 
            this.MainMenuViewThumbnailsItem.Checked = true;
            this.MainMenuViewThumbnailsItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.MainMenuViewThumbnailsItem.Name = "MainMenuViewThumbnailsItem";
            this.MainMenuViewThumbnailsItem.Size = new System.Drawing.Size(177, 24);
            this.MainMenuViewThumbnailsItem.Text = "Thumbnails";
            this.MainMenuViewThumbnailsItem.Click += new System.EventHandler(this.MainMenuViewThumbnailsItem_Click);
            // 
            // MainMenuViewIconsItem
            // 
            this.MainMenuViewIconsItem.Name = "MainMenuViewIconsItem";
            this.MainMenuViewIconsItem.Size = new System.Drawing.Size(177, 24);
            this.MainMenuViewIconsItem.Text = "Icons";
            this.MainMenuViewIconsItem.Click += new System.EventHandler(this.MainMenuViewIconsItem_Click);
            // 
            // MainMenuViewListItem
            // 
            this.MainMenuViewListItem.Name = "MainMenuViewListItem";
            this.MainMenuViewListItem.Size = new System.Drawing.Size(177, 24);
            this.MainMenuViewListItem.Text = "List";
            this.MainMenuViewListItem.Click += new System.EventHandler(this.MainMenuViewListItem_Click);
            // 
            // MainMenuViewDetailsItem
            // 
            this.MainMenuViewDetailsItem.Name = "MainMenuViewDetailsItem";
            this.MainMenuViewDetailsItem.Size = new System.Drawing.Size(177, 24);
            this.MainMenuViewDetailsItem.Text = "Details";
            this.MainMenuViewDetailsItem.Click += new System.EventHandler(this.MainMenuViewDetailsItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(174, 6);
            // 
            // MainMenuViewUpItem
            // 
            this.MainMenuViewUpItem.Image = ((System.Drawing.Image)(resources.GetObject("MainMenuViewUpItem.Image")));
            this.MainMenuViewUpItem.Name = "MainMenuViewUpItem";
            this.MainMenuViewUpItem.Size = new System.Drawing.Size(177, 24);
            this.MainMenuViewUpItem.Text = "Up";
            this.MainMenuViewUpItem.Click += new System.EventHandler(this.MainMenuViewUpItem_Click);
            // 
            // MainMenuPathText
            // 
            this.MainMenuPathText.Name = "MainMenuPathText";
            this.MainMenuPathText.Size = new System.Drawing.Size(400, 23);
            // 
            // CryptoStorageViewList
            // 
            this.CryptoStorageViewList.AllowDrop = true;
            this.CryptoStorageViewList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.NameColumn,
            this.SizeColumn,
            this.TypeColumn});
            this.CryptoStorageViewList.ContextMenuStrip = this.MyContextMenu;
            this.CryptoStorageViewList.Font = new System.Drawing.Font("Tahoma", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.CryptoStorageViewList.GridLines = true;
            this.CryptoStorageViewList.LabelEdit = true;
            this.CryptoStorageViewList.Location = new System.Drawing.Point(0, 30);
            this.CryptoStorageViewList.Name = "CryptoStorageViewList";
            this.CryptoStorageViewList.Size = new System.Drawing.Size(605, 397);
            this.CryptoStorageViewList.TabIndex = 3;
            this.CryptoStorageViewList.UseCompatibleStateImageBehavior = false;
            this.CryptoStorageViewList.AfterLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.CryptoStorageViewList_AfterLabelEdit);
            this.CryptoStorageViewList.DoubleClick += new System.EventHandler(this.CryptoStorageViewList_DoubleClick);
            this.CryptoStorageViewList.MouseUp += new System.Windows.Forms.MouseEventHandler(this.CryptoStorageViewList_MouseUp);
            this.CryptoStorageViewList.DragDrop += new System.Windows.Forms.DragEventHandler(this.CryptoStorageViewList_DragDrop);
            this.CryptoStorageViewList.DragEnter += new System.Windows.Forms.DragEventHandler(this.CryptoStorageViewList_DragEnter);
            this.CryptoStorageViewList.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.CryptoStorageViewList_ItemDrag);
            this.CryptoStorageViewList.DragOver += new System.Windows.Forms.DragEventHandler(this.CryptoStorageViewList_DragOver);
            // 
            // NameColumn
            // 
            this.NameColumn.Text = "Name";
            this.NameColumn.Width = 450;
            // 
            // SizeColumn
            // 
            this.SizeColumn.DisplayIndex = 2;
            this.SizeColumn.Text = "Size";
            // 
            // TypeColumn
            // 
            this.TypeColumn.DisplayIndex = 1;
            this.TypeColumn.Text = "Type";
            this.TypeColumn.Width = 150;
            // 
            // VirtualFolder
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(606, 427);
            this.Controls.Add(this.CryptoStorageViewList);
            this.Controls.Add(this.MainMenu);
            this.MinimumSize = new System.Drawing.Size(614, 461);
            this.Name = "VirtualFolder";
            this.Text = "ZenroLia Virtual Folder";
            this.Load += new System.EventHandler(this.VirtualFolder_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.VirtualFolder_FormClosing);
            this.Resize += new System.EventHandler(this.VirtualFolder_Resize);
            this.MyContextMenu.ResumeLayout(false);
            this.MainMenu.ResumeLayout(false);
            this.MainMenu.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        /// <summary>
        /// Container owning the context menu; disposed in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ContextMenuStrip MyContextMenu;
        private System.Windows.Forms.ToolStripMenuItem viewToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem thumbnailsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem iconsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem listToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem detailsToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripMenuItem copyToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem pasteToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem deleteToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem renameToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripMenuItem upToolStripMenuItem;
        private System.Windows.Forms.MenuStrip MainMenu;
        private System.Windows.Forms.ToolStripMenuItem MainMenuFileItem;
        private System.Windows.Forms.ToolStripMenuItem MainMenuFileDeleteItem;
        private System.Windows.Forms.ToolStripMenuItem MainMenuFileRenameItem;
        private System.Windows.Forms.ToolStripMenuItem MainMenuEditItem;
        private System.Windows.Forms.ToolStripMenuItem MainMenuEditCopyItem;
        private System.Windows.Forms.ToolStripMenuItem MainMenuEditPasteItem;
        private System.Windows.Forms.ToolStripMenuItem MainMenuViewItem;
        private System.Windows.Forms.ToolStripMenuItem MainMenuViewThumbnailsItem;
        private System.Windows.Forms.ToolStripMenuItem MainMenuViewIconsItem;
        private System.Windows.Forms.ToolStripMenuItem MainMenuViewListItem;
        private System.Windows.Forms.ToolStripMenuItem MainMenuViewDetailsItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem MainMenuViewUpItem;
        private System.Windows.Forms.ToolStripTextBox MainMenuPathText;
        /// <summary>
        /// Each item's Tag holds the DataObjectItem of the entry it shows, set by
        /// RefreshCryptoView; handlers read the stored name, parent folder and folder marker from
        /// the tag rather than from the item text.
        /// </summary>
        private System.Windows.Forms.ListView CryptoStorageViewList;
        private System.Windows.Forms.ColumnHeader NameColumn;
        private System.Windows.Forms.ColumnHeader SizeColumn;
        private System.Windows.Forms.ColumnHeader TypeColumn;

        /// <summary>
        /// Record store and crypto helper for the storage. Listing, adding, renaming, deleting and
        /// opening all call into it, so it has to be set before the form shows data.
        /// </summary>
        public CryptoSafeData mCryptoSafe;

        /// <summary>
        /// Folder in view as stored names joined by backslashes, relative to
        /// ezCryptoStorageDirPath, e.g. "h1\h2" for a folder two levels down; empty means the
        /// storage root. Double-clicking a folder appends a segment and Up removes the last one.
        /// </summary>
        private string ParentFolder = "";
        /// <summary>
        /// Root directory of the storage. Disk paths in this form are built as this root, then "\"
        /// and the ParentFolder segments when there are any, then "\" and the entry's stored name.
        /// </summary>
        public string ezCryptoStorageDirPath = "";
        /// <summary>
        /// File the record set is written to by RefreshCryptoView whenever mCryptoSafe reports
        /// unsaved changes.
        /// </summary>
        public string ezCryptoStorageFileNamePath = "";
        public string ezCryptoSafePath = "";
        public string ezApplicationPath = "";
        /// <summary>
        /// Folder holding the encrypted icon of each stored .exe file, each icon file named by the
        /// stored name of its program.
        /// </summary>
        public string ezCryptoExecIconsFolderPath = "";
        /// <summary>
        /// Folder where opened files are decrypted; each copy is named by its stored name plus the
        /// visible name's extension.
        /// </summary>
        public string ezCryptoTempFolderPath = "";
        /// <summary>
        /// Source of control captions and message texts. Each message lookup in this form falls
        /// back to a built-in English text when the key yields null or empty.
        /// </summary>
        public MultiLanguage MultiLanguageData = new MultiLanguage();

        SortedList TabImageIndexMap = new SortedList();
        SortedList TabDisabledImageIndexMap = new SortedList();
        /// <summary>
        /// Caches keyed by extension including the dot, or by the lowercased full name for .exe
        /// files: shell type names, and indices into the small and large image lists. Each index is
        /// the image count just before the Add, so it stays valid because images are only ever
        /// appended.
        /// </summary>
        SortedList TypeNameCacheMap = new SortedList();
        SortedList LargeIconCacheMap = new SortedList();
        SortedList SmallIconCacheMap = new SortedList();
        /// <summary>
        /// Maps the temp path of each launched file to its MyProcessInfo. An entry blocks a second
        /// open of the same file and is removed in myProcess_Exited when the program ends.
        /// </summary>
        public SortedList TempOpenFileProcessMap = new SortedList();

        /// <summary>
        /// Last mouse-up point in list client coordinates; the context Rename and both Paste
        /// handlers hit-test it to find the item the user pointed at.
        /// </summary>
        private System.Drawing.Point ContextMenuMouseClicked = new System.Drawing.Point(0, 0);

        /// <summary>
        /// Read only by VirtualFolder_FormClosing; set it to true before Close for the form to
        /// really close.
        /// </summary>
        public bool bExit = false;// Exit the app: otherwise, just hide the Form

        /// <summary>
        /// Fills the client area below the menu strip. The strip has AutoSize off, so its designer
        /// height is the offset used for both the list's height and its top.
        /// </summary>
        private void VirtualFolder_Resize(object sender, EventArgs e)
        {
            Rectangle r = this.ClientRectangle;
            CryptoStorageViewList.Size = new Size(r.Width, r.Height - MainMenu.Height);
            CryptoStorageViewList.Location = new Point(r.X, r.Y + MainMenu.Height);
        }

        /// <summary>
        /// Finds an embedded resource by a case-insensitive suffix match over the manifest names
        /// and returns the first match, or null when none ends with the given text; the caller owns
        /// the returned stream.
        /// </summary>
        private System.IO.Stream GetResourceStream(string resource)
        {
            System.Reflection.Assembly thisExe = System.Reflection.Assembly.GetExecutingAssembly();
            foreach (string res in thisExe.GetManifestResourceNames())
            {
                if (res.ToUpper().EndsWith(resource.ToUpper()))
                {
                    return thisExe.GetManifestResourceStream(res);
                }
            }
            return null;
        }

        /// <summary>
        /// Sets the Text value from the XML Lang file, for the specified language
        /// </summary>
        /// <param name="ctrl">The Control</param>
        /// <param name="language">The Language</param>
        private void SetMultiLanguageText(Control ctrl, string language)
        {
            // Controls without a Name have no key in the language data, so they are skipped
            // together with all their children, since the return comes before the recursion.
            if(ctrl == null || ctrl.Name == null || ctrl.Name == string.Empty)
            {
                return;
            }
            // The text is looked up by control Name through MultiLanguageData's indexer; language
            // is only handed on to the child calls.
            string ctrlTxt = MultiLanguageData[ctrl.Name];

            if(ctrlTxt == null || ctrlTxt == string.Empty)
            {
                // With UpdateLanguageDataFile on, a missing entry is filled with the control's
                // current designer text under the current language, so later runs find a value;
                // the control keeps its text in that case.
                if(MultiLanguageData.UpdateLanguageDataFile)
                {
                    MultiLanguageData.UpdateLanguage(ctrl.Name,MultiLanguageData.CurrentLanguage,ctrl.Text);
                }
            }
            else
            {
                ctrl.Text = ctrlTxt;
            }
            // Recursing through child controls lets one call on the form reach every nested
            // control.
            for (int i = 0; i < ctrl.Controls.Count; i++)
            {
                SetMultiLanguageText(ctrl.Controls[i], language);
            }
        }

        /// <summary>
        /// Sets the Text value from the XML Lang file, for the specified language
        /// </summary>
        /// <param name="ctrl">The Control</param>
        /// <param name="language">The Language</param>
        private void SetMultiLanguageText(ToolStripMenuItem ctrl, string language)
        {
            // Same as the Control overload, for menu items, which are not controls and have no
            // Controls collection.
            if (ctrl == null || ctrl.Name == null || ctrl.Name == string.Empty)
            {
                return;
            }
            string ctrlTxt = MultiLanguageData[ctrl.Name];

            if (ctrlTxt == null || ctrlTxt == string.Empty)
            {
                if (MultiLanguageData.UpdateLanguageDataFile)
                {
                    MultiLanguageData.UpdateLanguage(ctrl.Name, MultiLanguageData.CurrentLanguage, ctrl.Text);
                }
            }
            else
            {
                ctrl.Text = ctrlTxt;
            }
            // Drop-down items are walked here instead. Separators are recognized only by a
            // designer name containing "toolStripSeparator", so every other drop-down item must be
            // a ToolStripMenuItem or the cast below throws.
            for (int i = 0; i < ctrl.DropDownItems.Count; i++)
            {
                ctrlTxt = ctrl.DropDownItems[i].Name;
                if (ctrlTxt.IndexOf("toolStripSeparator") < 0) //do not process separator
                    SetMultiLanguageText((ToolStripMenuItem)ctrl.DropDownItems[i], language);
            }
        }

        private void SetMultiLanguageText(string language)
        {
            // Each top-level control is walked, then the form itself, whose own Name keys the
            // window caption and whose walk reaches the same controls again.
            Control ctrl = null;
            for (int i = 0; i < this.Controls.Count; i++)
            {
                ctrl = this.Controls[i];
                SetMultiLanguageText(ctrl, language);
            }
            SetMultiLanguageText(this, language);

            // The menu strip's items are not child controls, so the three top menu items and their
            // drop-downs go through the ToolStripMenuItem overload; MyContextMenu is a Control and
            // takes the Control overload.
            SetMultiLanguageText(MainMenuFileItem, language);
            SetMultiLanguageText(MainMenuEditItem, language);
            SetMultiLanguageText(MainMenuViewItem, language);
            SetMultiLanguageText(MyContextMenu, language);
        }

        private void VirtualFolder_Load(object sender, EventArgs e)
        {
            // Both image lists start with the folder icon at index 0, which RefreshCryptoView
            // gives every folder item; file icons are appended after it. If the resource is not
            // found, index 0 goes to the first file icon added instead.
            ImageList largeImageList = new ImageList();
            largeImageList.ImageSize = new Size(32, 32);
            CryptoStorageViewList.LargeImageList = largeImageList;
            System.IO.Stream imgStream = GetResourceStream("folder.ico");
            if (imgStream != null)
            {
                largeImageList.Images.Add(new Icon(imgStream));
            }

            ImageList smallImageList = new ImageList();
            smallImageList.ImageSize = new Size(16, 16);
            CryptoStorageViewList.SmallImageList = smallImageList;
            // Each Icon is built from its own resource stream, one per image list.
            imgStream = GetResourceStream("folder.ico");
            if (imgStream != null)
            {
                smallImageList.Images.Add(new Icon(imgStream));
            }


            // The view opens at the storage root, so Up stays off in both menus until a folder is
            // entered.
            MainMenuViewUpItem.Enabled = false;
            upToolStripMenuItem.Enabled = false;

            // Texts are applied after the image lists exist and the controls are fully built.
            SetMultiLanguageText(MultiLanguageData.CurrentLanguage);
        }

        private void MyContextMenu_Opening(object sender, CancelEventArgs e)
        {
            // All actions start disabled and are re-enabled from the current selection and
            // clipboard each time the menu opens.
            copyToolStripMenuItem.Enabled = false;
            pasteToolStripMenuItem.Enabled = false;
            deleteToolStripMenuItem.Enabled = false;
            renameToolStripMenuItem.Enabled = false;          
            int i = 0;

            if (CryptoStorageViewList.SelectedItems.Count > 0)
            {
                deleteToolStripMenuItem.Enabled = true;
                copyToolStripMenuItem.Enabled = true;
                // The selection is copied into ViewListSelectedItemsList at opening time, so the
                // context Copy and Delete handlers act on what was selected when the menu
                // appeared; the list is null when nothing is selected.
                ViewListSelectedItemsList = new ArrayList();
                for (i = 0; i < CryptoStorageViewList.SelectedItems.Count; i++)
                {
                    ViewListSelectedItemsList.Add(CryptoStorageViewList.SelectedItems[i]);
                }
            }
            else
            {
                ViewListSelectedItemsList = null;
            }

            // Rename only for exactly one selected item, since label editing works on a single
            // item.
            if (CryptoStorageViewList.SelectedItems.Count == 1)
            {
                renameToolStripMenuItem.Enabled = true;
            }

            System.Windows.Forms.DataObject itemDataObject = (DataObject)Clipboard.GetDataObject();
            // An empty clipboard gives no data object, and so no format to paste.
            string[] formats = itemDataObject == null ? new string[0] : itemDataObject.GetFormats();
            for (i = 0; i < formats.Length; i++)
            {
                // Paste is offered for outside files (FileDrop) or for the virtual file format
                // this form puts on the clipboard; PasteItemsFromClipboard then checks FileDrop
                // before PrivateClipboardFormat.
                if (formats[i] == DataFormats.FileDrop || formats[i] == "FileGroupDescriptorW")
                {
                    pasteToolStripMenuItem.Enabled = true;
                }
            }
        }

        public void RefreshCryptoView()
        {
            // Pending record changes are written to ezCryptoStorageFileNamePath before the
            // listing, so each refresh also persists what earlier handlers changed.
            if (mCryptoSafe.CryptoStorageDataSetChanged)
            {
                mCryptoSafe.SaveCryptoStorageDataSet(ezCryptoStorageFileNamePath);
            }

            // Redrawing is suspended while the list is cleared and rebuilt from disk. Because
            // every item is recreated, ListViewItem references kept elsewhere do not survive a
            // refresh.
            CryptoStorageViewList.BeginUpdate();
            CryptoStorageViewList.Items.Clear();

            // Disk path of the folder in view: the root alone when ParentFolder is empty, else
            // root + "\" + ParentFolder, e.g. root\h1\h2.
            string parentFolderPath = ezCryptoStorageDirPath;
            parentFolderPath += (ParentFolder == null || ParentFolder == string.Empty) ? "" : "\\" + ParentFolder;

            string fileName = "";
            int index = 0;

            string[] folders = System.IO.Directory.GetDirectories(parentFolderPath, "*.*");
            ListViewItem lvItem = null;
            DataObjectEx.DataObjectItem dataObjItem;

            // Folders are listed first, then files, in the order the directory calls return them.
            foreach (string folder in folders)
            {
                fileName = folder;
                // The last segment of the disk path is the stored name; both separator kinds are
                // accepted.
                index = folder.LastIndexOfAny(new char[] { '\\', '/' });
                if (index >= 0)
                {
                    fileName = folder.Substring(index + 1);
                }

                // The temp and exec-icon folders live among the stored entries and are hidden from
                // the view; the TEMP name is matched without regard to case, the EXECICONS name
                // exactly.
                if (fileName.ToUpper() == "~~~TEMP~~~" || fileName == "~~~EXECICONS~~~")
                    continue;

                // A folder row shows the record's visible name, a blank size and "File Folder",
                // and uses image 0, the folder icon added in VirtualFolder_Load.
                dataObjItem = mCryptoSafe.GetCryptoFileProperty(fileName);
                string[] strArray = new string[3];
                strArray[0] = dataObjItem.FileName;
                strArray[1] = "";
                strArray[2] = "File Folder";
                lvItem = new ListViewItem(strArray, 0);

                dataObjItem.SourceFileName = folder; //Used in the drag'n'drop only from the explorer tree to the Virtual folder
                // Marks the record as a folder; double-click, drop, drag-over and paste tell
                // folders from files by this value.
                dataObjItem.FileAttributes = SHGFI_USEFILEATTRIBUTES;
                // The folder in view is stored on the record so navigation, drop and paste targets
                // can be rebuilt as ParentFolder + "\" + HashName.
                dataObjItem.ParentFolder = ParentFolder;
                lvItem.Tag = dataObjItem;
                CryptoStorageViewList.Items.Add(lvItem);
            }

            string[] files = Directory.GetFiles(parentFolderPath);

            foreach (string file in files)
            {
                fileName = file;
                index = file.LastIndexOfAny(new char[] { '\\', '/' });
                if (index >= 0)
                {
                    fileName = file.Substring(index + 1);
                }

                dataObjItem = mCryptoSafe.GetCryptoFileProperty(fileName);
                // A file whose record lacks a visible or stored name is not listed.
                if (dataObjItem.FileName == null || dataObjItem.FileName == string.Empty ||
                    dataObjItem.HashName == null || dataObjItem.HashName == string.Empty)
                    continue;

                // Fills the type-name and icon caches for this extension before GetTypeNameString
                // and GetImageIndex read them below.
                GetFileInfo(dataObjItem.FileName);

                // Size in KB rounded up: 1500 bytes gives 1 + 1 = 2 KB, 2048 bytes exactly 2 KB,
                // and an empty file 0 KB.
                long size = dataObjItem.FileSize / 1024; //KB
                size += (dataObjItem.FileSize % 1024) > 0 ? 1 : 0; //Round up
                {
                    string[] strArray = new string[3];
                    strArray[0] = dataObjItem.FileName;
                    strArray[1] = size.ToString() + " KB";
                    strArray[2] = GetTypeNameString(dataObjItem.FileName);
                    // The image index is taken from the large or the small cache according to the
                    // current view, which is why changing the view rebuilds the list.
                    lvItem = new ListViewItem(strArray, GetImageIndex(dataObjItem, CryptoStorageViewList.View == View.LargeIcon));

                    // For files this is the entry's disk path in storage, which myProcess_Exited
                    // later uses as the target when writing changes back.
                    dataObjItem.SourceFileName = file; //Used in the drag'n'drop only from the explorer tree to the Virtual folder
                    // Marks the record as a file rather than a folder.
                    dataObjItem.FileAttributes = FILE_ATTRIBUTE_NORMAL;
                    dataObjItem.ParentFolder = ParentFolder;
                    lvItem.Tag = dataObjItem;
                    CryptoStorageViewList.Items.Add(lvItem);
                }
            }
            CryptoStorageViewList.EndUpdate();
        }

        private void upToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // MainMenuViewUpItem_Click reads neither argument, so nulls are passed.
            MainMenuViewUpItem_Click(null, null);
        }

        /// <summary>
        /// Get all DataObjectItem from the Virtual File Storage
        /// </summary>
        /// <returns>an array of DataObjectItem</returns>
        public ArrayList GetAllDataObjectItem()
        {
            // Walks the whole storage from the root, skipping the temp and exec-icon folders, and
            // returns records in the order GetSelectedItemsList adds them, each folder before its
            // contents. With an empty parent, GenerateRootFilePath returns the disk directory of
            // each entry, so every FileName here is prefixed with the disk directory holding it
            // rather than with visible names.
            ArrayList itemLists = new ArrayList();
            string parentFolderPath = ezCryptoStorageDirPath;
            string fileName = "";
            int index = 0;
            
            string[] folders = System.IO.Directory.GetDirectories(parentFolderPath, "*.*");
            foreach (string folder in folders)
            {
                fileName = folder;
                index = folder.LastIndexOfAny(new char[] { '\\', '/' });
                if (index >= 0)
                {
                    fileName = folder.Substring(index + 1);
                }

                if (fileName.ToUpper() == "~~~TEMP~~~" || fileName == "~~~EXECICONS~~~")
                    continue;

                GetSelectedItemsList(folder, "", ref itemLists);
            }

            string[] files = Directory.GetFiles(parentFolderPath);
            foreach (string file in files)
            {
                GetSelectedItemsList(file, "", ref itemLists);
            }

            return itemLists;
        }

        
        private void MainMenuViewUpItem_Click(object sender, EventArgs e)
        {
            // Drops the last stored-name segment: "h1\h2" becomes "h1", and "h1", having no
            // separator, becomes empty, the root.
            int i = ParentFolder.LastIndexOfAny(new char[] { '\\', '/' });
            if (i >= 0)
            {
                ParentFolder = ParentFolder.Substring(0, i);
            }
            else
            {
                ParentFolder = "";
            }
            // At the root there is nothing above, so Up is disabled in both menus; double-clicking
            // a folder enables it again.
            if (ParentFolder == string.Empty)
            {
                MainMenuViewUpItem.Enabled = false;
                upToolStripMenuItem.Enabled = false;
            }
            // The path box shows visible names, not the stored names kept in ParentFolder.
            MainMenuPathText.Text = GetDisplayPath(ParentFolder);

            RefreshCryptoView();
        }

        private string GetDisplayPath(string parent)
        {
            // Maps each stored-name segment to its visible name through mCryptoSafe and rejoins
            // them with backslashes, e.g. "h1\h2" becomes "Docs\Work" when those are the two
            // records' names. Only '\' splits here, matching how ParentFolder is built.
            if (parent == string.Empty) return parent;
            string innerpath = "";
            string[] innerstr = parent.Split(new char[] { '\\' });
            foreach (string child in innerstr)
            {
                if (innerpath != string.Empty)
                    innerpath += "\\";
                innerpath += mCryptoSafe.GetCryptoStorageFileName(child);
            }
            return innerpath;
        }

        
        private void CryptoStorageViewList_DoubleClick(object sender, EventArgs e)
        {
            // Nothing selected, nothing to open.
            if (CryptoStorageViewList.SelectedIndices.Count <= 0)
                return;

            // Only the first selected item is opened.
            int intselectedindex = CryptoStorageViewList.SelectedIndices[0];
            if (intselectedindex >= 0)
            {
                //Since user can select only one item, get the item
                ListViewItem lvi = CryptoStorageViewList.SelectedItems[0];
                DataObjectEx.DataObjectItem item = (DataObjectEx.DataObjectItem)lvi.Tag;
                // A folder is entered rather than opened: its own ParentFolder plus its stored
                // name becomes the new folder in view, e.g. "h1" + "h2" gives "h1\h2", or just
                // "h2" at the root.
                if (item.FileAttributes == SHGFI_USEFILEATTRIBUTES)
                {
                    MainMenuViewUpItem.Enabled = true;
                    upToolStripMenuItem.Enabled = true;
                    ParentFolder = ((item.ParentFolder == string.Empty) ? "" : (item.ParentFolder + "\\"));
                    ParentFolder += item.HashName;
                    MainMenuPathText.Text = GetDisplayPath(ParentFolder);
                    RefreshCryptoView();
                    return;
                }

                // Disk path of the encrypted file: root, then the item's parent segments, then its
                // stored name.
                string filePath = ezCryptoStorageDirPath;
                filePath += ((item.ParentFolder == null || item.ParentFolder == string.Empty) ? "" : ("\\" + item.ParentFolder));
                filePath = filePath + "\\" + item.HashName;

                if (!Directory.Exists(ezCryptoTempFolderPath))
                    Directory.CreateDirectory(ezCryptoTempFolderPath);

                // The visible name's extension, taken from the item text, is kept on the temp copy
                // so the shell starts the program associated with it, e.g. "report.pdf" stored as
                // h5 is decrypted to temp\h5.pdf.
                string ext = "";
                int pos = lvi.Text.LastIndexOf('.');
                if (pos >= 0)
                {
                    ext = lvi.Text.Substring(pos);
                }
              
                string filepath = ezCryptoTempFolderPath + "\\" + item.HashName + ext;

                // One launch per temp path: a file that is already open is reported instead of
                // being decrypted and started again.
                if(TempOpenFileProcessMap.Contains(filepath))
                {
                    string msg = MultiLanguageData["EZ_Message_22"];
                    if (msg == null || msg == string.Empty) msg = "The selected file is already openned.";

                    ShowMessageDlg(msg, "ZenroLia", MyMessageMode.mode_ok);
                    return;
                }

                // The item is decrypted into the temp folder before launch, and the copy stays
                // there until its program exits. An item that does not decrypt is not launched.
                if (!mCryptoSafe.DecryptFileToTempFolder(filePath, filepath))
                    return;
                // FileInfo is read after decryption; its LastWriteTime becomes the baseline that
                // myProcess_Exited compares against.
                System.IO.FileInfo fi = new System.IO.FileInfo(filepath);

                Process myProcess = new Process();
                myProcess.StartInfo.FileName = filepath;
                // Without EnableRaisingEvents the Exited event is never raised, and the temp copy
                // would not be checked or scrubbed.
                myProcess.EnableRaisingEvents = true;
                // Exited is raised on this window's thread, after the map entry below is set.
                myProcess.SynchronizingObject = this;
                myProcess.Exited += new EventHandler(myProcess_Exited);
                myProcess.Start();
                // The record travels with the process so the exit handler knows which stored entry
                // the temp file belongs to.
                MyProcessInfo myProcessInfo = new MyProcessInfo();
                myProcessInfo.item = item;
                myProcessInfo.item.WriteTime = fi.LastWriteTime;
                myProcessInfo.process = myProcess;
                TempOpenFileProcessMap[filepath] = myProcessInfo;
            }
           
        }

        /// <summary>
        /// Scrub the temp file by replacing the data with random value
        /// </summary>
        /// <param name="dstfile">The file to scrub</param>
        public void ScrubTempFile(string dstfile)
        {
            // Overwrites the file in place byte by byte with random bytes, cycling through the
            // first 1024 bytes of the buffer through pos % 1024; a 3000-byte file gets buffer
            // bytes 0..1023, 0..1023 and then 0..951. The file is deleted afterwards.
            byte[] ScrubBytes = EZCryptoAPI.GenerateCryptoRandomBuffer(1024 * 2); //Use 1024 * 2 = 2KB buffer
            FileStream outstream = null;

            try
            {
                outstream = new FileStream(dstfile, FileMode.Open, FileAccess.ReadWrite);
                outstream.Seek(0, SeekOrigin.Begin);

                long length = outstream.Length;
                for (int pos = 0; pos < length; pos++)
                {
                    outstream.WriteByte(ScrubBytes[pos % 1024]);
                }
            }
            catch (Exception)
            {
            }
            // Write failures are swallowed so the stream is still closed and the delete still
            // attempted; File.Delete sits outside the try, so its own failure reaches the caller.
            if (outstream != null)
            {
                outstream.Close();
            }

            System.IO.File.Delete(dstfile);
        }

        /// <summary>
        /// The event to handle the user response for the source file update.
        /// if update the source file, encrypt the temp file into current location
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The event</param>
        private void myProcess_Exited(object sender, EventArgs e)
        {
            // Runs on the form's thread through SynchronizingObject. The map is keyed by the temp
            // path, which is also StartInfo.FileName, so the entry is found and removed first,
            // which lets the file be opened again.
            Process myProcess = (Process)sender;
            MyProcessInfo myProcessInfo = (MyProcessInfo)TempOpenFileProcessMap[myProcess.StartInfo.FileName];
            TempOpenFileProcessMap.Remove(myProcess.StartInfo.FileName);
           
            System.IO.FileInfo fi = new System.IO.FileInfo(myProcess.StartInfo.FileName);
            // The copy counts as changed when it was written after the launch baseline or its
            // length differs from the record's stored size; either case asks the user.
            if(System.DateTime.Compare(fi.LastWriteTime,myProcessInfo.item.WriteTime) > 0 ||
                fi.Length != myProcessInfo.item.FileSize)
            {
                string msg = MultiLanguageData["EZ_Message_23"];
                if (msg == null || msg == string.Empty) msg = "The file: %1 has changed. Update the source file?";
                msg = msg.Replace("%1", myProcessInfo.item.FileName);

                System.Windows.Forms.DialogResult dlgResult = ShowMessageDlg(msg,"ZenroLia", MyMessageMode.mode_yesno);
                if(dlgResult == DialogResult.Yes)
                {
                    // On Yes the record takes the new write time and size and is re-added under
                    // the same stored name, and the temp file is encrypted back to SourceFileName,
                    // the item's disk path in storage as set by RefreshCryptoView.
                    myProcessInfo.item.WriteTime = fi.LastWriteTime;
                    myProcessInfo.item.FileSize = fi.Length;
                    mCryptoSafe.RemoveCryptoStorageFileName(myProcessInfo.item.HashName);
                    mCryptoSafe.AddCryptoStorageFileName(myProcessInfo.item);
                    mCryptoSafe.AddFileToCryptoStorage(myProcess.StartInfo.FileName,myProcessInfo.item.SourceFileName);
                }
            }

            // The temp copy is scrubbed and deleted whatever the user answered.
            ScrubTempFile(myProcess.StartInfo.FileName);
        }

        /// <summary>
        /// Gets the file info when the LISTVIEW first starts
        /// </summary>
        /// <param name="filename">The file name</param>
        private void GetFileInfo(string filename)
        {
            try
            {
                // The key is the extension including the dot, or the whole name when it has no
                // dot, e.g. "a.txt" gives ".txt". With SHGFI_USEFILEATTRIBUTES and
                // FILE_ATTRIBUTE_NORMAL the shell answers from the name alone, so no real file is
                // needed.
                string ikey = filename;
                int pos = filename.LastIndexOf('.');
                if (pos >= 0)
                {
                    ikey = filename.Substring(pos);
                }

                SHFILEINFO shfi = new SHFILEINFO();
                System.Drawing.Icon fileIcon = null;
                uint shResult = 0;

                //Prepare the Type Name cache
                if (!TypeNameCacheMap.Contains(ikey))
                {
                    // Each cache is filled once per key; a call that returns zero leaves that key
                    // out, so it is tried again on the next refresh.
                    shResult = SHGetFileInfo(ikey, FILE_ATTRIBUTE_NORMAL, ref shfi, (uint)Marshal.SizeOf(shfi), SHGFI_USEFILEATTRIBUTES | SHGFI_TYPENAME);
                    if (shResult != 0)
                    {
                        TypeNameCacheMap[ikey] = shfi.szTypeName;
                    }
                }

                //Prepare the Small Icon cache
                if (!SmallIconCacheMap.Contains(ikey))
                {
                    shResult = SHGetFileInfo(ikey, FILE_ATTRIBUTE_NORMAL, ref shfi, (uint)Marshal.SizeOf(shfi), SHGFI_ICON | SHGFI_USEFILEATTRIBUTES | SHGFI_SMALLICON);
                    if (shResult != 0)
                    {
                        // The cached index is the image count before the Add, i.e. the position
                        // the new icon takes, e.g. 1 when only the folder icon is present.
                        fileIcon = System.Drawing.Icon.FromHandle(shfi.hIcon);
                        SmallIconCacheMap[ikey] = CryptoStorageViewList.SmallImageList.Images.Count;
                        CryptoStorageViewList.SmallImageList.Images.Add(fileIcon); //Add the next index
                    }
                }

                //Prepare the Large Icon cache
                if (!LargeIconCacheMap.Contains(ikey))
                {
                    // The large icon is fetched and cached separately from the small one, so one
                    // can be present without the other.
                    shResult = SHGetFileInfo(ikey, FILE_ATTRIBUTE_NORMAL, ref shfi, (uint)Marshal.SizeOf(shfi), SHGFI_ICON | SHGFI_USEFILEATTRIBUTES | SHGFI_LARGEICON);
                    if (shResult != 0)
                    {
                        fileIcon = System.Drawing.Icon.FromHandle(shfi.hIcon);
                        LargeIconCacheMap[ikey] = CryptoStorageViewList.LargeImageList.Images.Count;
                        CryptoStorageViewList.LargeImageList.Images.Add(fileIcon); //Add the next index
                    }
                }

            }
            catch (Exception)
            {
            }
        }

        private int GetImageIndex(DataObjectEx.DataObjectItem lvitag, bool islarge)
        {
            // -1 is returned when no icon is known, which a ListViewItem takes as no image.
            int imgIndex = -1;
            string fileext = "";
            int pos = lvitag.FileName.LastIndexOf('.');
            if (pos >= 0)
            {
                fileext = lvitag.FileName.Substring(pos);
            }

            // Programs get per-file icons keyed by the lowercased full name, e.g. "Setup.EXE"
            // becomes "setup.exe", so two programs with different icons keep separate entries.
            if (fileext.ToUpper() == (".exe").ToUpper())
            {
                fileext = lvitag.FileName.ToLower();

                //Get the cached index
                if (LargeIconCacheMap.Contains(fileext))
                {
                    imgIndex = (int)LargeIconCacheMap[fileext];
                    return imgIndex;
                }
                //*****************************************************************
                //not found in the cache: open the file from thee executable icons
                //folder
                if (!System.IO.Directory.Exists(ezCryptoExecIconsFolderPath))
                    return imgIndex;

                //Look for the file name from its hash value
                if (!System.IO.File.Exists(ezCryptoExecIconsFolderPath + "\\" + lvitag.HashName))
                    return imgIndex;

                // Not cached yet: the encrypted icon that AddFiles saved under the program's
                // stored name is decrypted, added to both image lists under the same key, and then
                // picked below for the current view. Without the folder or the icon file the
                // result stays -1.
                byte[] iconBytes = mCryptoSafe.DecryptExecIconFromDisk(ezCryptoExecIconsFolderPath + "\\" + lvitag.HashName);
                MemoryStream ms = new MemoryStream(iconBytes);
                Icon fileIcon = new Icon(ms);
                LargeIconCacheMap[fileext] = CryptoStorageViewList.LargeImageList.Images.Count;
                CryptoStorageViewList.LargeImageList.Images.Add(fileIcon); //Add the next index
                SmallIconCacheMap[fileext] = CryptoStorageViewList.SmallImageList.Images.Count;
                CryptoStorageViewList.SmallImageList.Images.Add(fileIcon); //Add the next index
            }

            // Other keys are the extension in its original case, the same key GetFileInfo stored.
            if (islarge)
            {
                if (LargeIconCacheMap.Contains(fileext))
                {
                    imgIndex = (int)LargeIconCacheMap[fileext];
                }
            }
            else
            {
                if (SmallIconCacheMap.Contains(fileext))
                {
                    imgIndex = (int)SmallIconCacheMap[fileext];
                }
            }
            return imgIndex;

         }

        /// <summary>
        /// Shows the error/confirm message
        /// </summary>
        /// <param name="msg">The confirm but unicode supported  message</param>
        /// <returns>The result of user response as in: Yes, No, OK</returns>
        protected DialogResult ShowMessageDlg(string msg)
        {
            // Shorthand for a single-button message under the application title.
            return ShowMessageDlg(msg, "ZenroLia", MyMessageMode.mode_ok);
        }

        /// <summary>
        /// Shows the error/confirm message
        /// </summary>
        /// <param name="msg">The confirm but unicode supported  message</param>
        /// <returns>The result of user response as in: Yes, No, OK</returns>
        protected DialogResult ShowMessageDlg(string msg, string title, MyMessageMode mode)
        {
            // Button captions come from the language data when an entry exists; otherwise
            // EZMessageBox keeps its own. The result is passed back as returned, and callers in
            // this form read DialogResult.Ignore as the yes-to-all answer.
            EZMessageBox ezMsgBox = new EZMessageBox();

            string textmsg = MultiLanguageData["EZ_Message_YesText"];
            if (textmsg != null && textmsg != string.Empty)
            {
                ezMsgBox.YesText = textmsg;
            }

            textmsg = MultiLanguageData["EZ_Message_NoText"];
            if (textmsg != null && textmsg != string.Empty)
            {
                ezMsgBox.NoText = textmsg;
            }

            textmsg = MultiLanguageData["EZ_Message_OkText"];
            if (textmsg != null && textmsg != string.Empty)
            {
                ezMsgBox.OkText = textmsg;
            }

            textmsg = MultiLanguageData["EZ_Message_CancelText"];
            if (textmsg != null && textmsg != string.Empty)
            {
                ezMsgBox.CancelText = textmsg;
            }

            textmsg = MultiLanguageData["EZ_Message_YesToAllText"];
            if (textmsg != null && textmsg != string.Empty)
            {
                ezMsgBox.YesToAllText = textmsg;
            }

            ezMsgBox.AppLabelText = title;
            ezMsgBox.Message = msg;
            ezMsgBox.MessageMode = mode;
            DialogResult dlgResult = ezMsgBox.ShowDialog();
            return dlgResult;
        }

        /// <summary>
        /// Gets the type name of the file from the cache only
        /// </summary>
        /// <param name="filename">The path of file</param>
        private string GetTypeNameString(string filename)
        {
            // Reads the type-name cache only, so GetFileInfo must have run for the name first; a
            // key that is not cached gives null.
            string ikey = "";
            int pos = filename.LastIndexOf('.');
            if (pos >= 0)
            {
                ikey = filename.Substring(pos);
            }
            return ((string)TypeNameCacheMap[ikey]);
        }



        /// <summary>
        /// Adds one ore more files in the Virtual File Storage
        /// </summary>
        /// <param name="filePaths">An array of file or folders path</param>
        private DialogResult AddFiles(string[] filePaths, string parentPath, DragDropEffects effect)
        {
            // Returns OK, or the No or Cancel that stopped it. No ends only this call's list, so a
            // recursive caller moves on to its next entry, while Cancel is checked after each
            // recursion and passed all the way up.
            DialogResult dlgResult = DialogResult.OK;

            foreach (string file in filePaths)
            {
                // The visible name is the last path segment of the source, e.g. "C:\in\Notes.txt"
                // gives "Notes.txt".
                string vfilename = file;
                int pos = file.LastIndexOfAny(new char[] { '\\', '/' });
                if (pos >= 0)
                {
                    vfilename = file.Substring(pos + 1);
                }

                // The stored name is the hex of an HMAC over the current tick count with the parent
                // path, and the lowercased visible name. Adding the same name twice therefore gives
                // two different stored names, and the name on disk does not show the visible one.
                // mCryptoSafe keeps the mapping from stored name back to the record.
                byte[] hash = EZCryptoAPI.SHA1HMAC(DateTime.Now.Ticks.ToString() + parentPath, vfilename.ToLower());
                string filename = EZCryptoAPI.HashToHexString(hash);

                //compute the folder path
                string cryptoFolderPath = ezCryptoStorageDirPath;
                // Disk path for a new entry: root, then the parent segments, then the freshly
                // generated stored name.
                cryptoFolderPath += (parentPath == null || parentPath == string.Empty) ? "" : "\\" + parentPath;
                cryptoFolderPath = cryptoFolderPath + "\\" + filename;

                DataObjectEx.DataObjectItem dataObjItem = new DataObjectEx.DataObjectItem();
                string msg = "";
                if (System.IO.Directory.Exists(file))
                {
                    // The name test is an exact, case-sensitive match against visible names of
                    // entries directly in the target folder.
                    bool folderExists = FileExists(vfilename, parentPath);
                    if (!YesToAll && folderExists)
                    {
                        msg = MultiLanguageData["EZ_Message_24"];
                        if (msg == null || msg == string.Empty) msg = "A folder with the same name [%1] already exists. Replace?";
                        msg = msg.Replace("%1", vfilename);

                        dlgResult = ShowMessageDlg(msg, "ZenroLia", MyMessageMode.mode_yesyesallnocancel);
                        if (dlgResult == DialogResult.No || dlgResult == DialogResult.Cancel)
                        {
                            return dlgResult;
                        }
                        // The four-button box's Ignore is read as yes to all; the flag then skips
                        // every later question until the next drop, paste or delete resets it.
                        YesToAll = (dlgResult == DialogResult.Ignore);
                    }
                    if (folderExists)
                    {
                        // Replacing keeps the existing folder's hash name, so its contents go into it.
                        filename = GetFileDataObjectItem(vfilename, parentPath).HashName;
                    }
                    else
                    {
                        // New folder: the directory is created under its stored name, and a record
                        // with size 0, the folder marker and the current time is added;
                        // SourceFileName holds the new disk path.
                        System.IO.Directory.CreateDirectory(cryptoFolderPath);

                        dataObjItem.HashName = filename;
                        dataObjItem.FileName = vfilename;
                        dataObjItem.SourceFileName = cryptoFolderPath; //Dummy
                        dataObjItem.ParentFolder = parentPath;
                        dataObjItem.FileSize = 0;
                        dataObjItem.FileAttributes = SHGFI_USEFILEATTRIBUTES;
                        dataObjItem.WriteTime = System.DateTime.Now;
                        mCryptoSafe.AddCryptoStorageFileName(dataObjItem);
                    }

                    // Children go one level deeper: the parent path plus this folder's stored
                    // name, e.g. "h1" and "h9" give "h1\h9". Files are added before subfolders.
                    string innerpath = (parentPath == null || parentPath == string.Empty) ? filename : parentPath + "\\" + filename;
                    //Add all files of this directory path
                    string[] files = System.IO.Directory.GetFiles(file, "*.*");
                    if (files != null && files.Length != 0)
                    {
                        dlgResult = AddFiles(files, innerpath, effect);
                        if (dlgResult == DialogResult.Cancel)
                            return dlgResult;
                    }

                    //Add all subdirectories under this directory path
                    string[] directories = System.IO.Directory.GetDirectories(file);
                    if (directories != null && directories.Length > 0)
                    {
                        dlgResult = AddFiles(directories, innerpath, effect);
                        if (dlgResult == DialogResult.Cancel)
                            return dlgResult;
                    }
                    continue;
                }


                //This is a file
                //Process the file
                FileInfo fi = new FileInfo(file);
                
                //If filename already in storage, open a dialog box to ask the user
                if (FileExists(vfilename, parentPath))
                {
                    if (!YesToAll)
                    {
                        msg = MultiLanguageData["EZ_Message_25"];
                        if (msg == null || msg == string.Empty) msg = "A file with the same name [%1] already exists. Replace?";
                        msg = msg.Replace("%1", vfilename);

                        dlgResult = ShowMessageDlg(msg, "ZenroLia", MyMessageMode.mode_yesyesallnocancel);
                        if (dlgResult == DialogResult.No || dlgResult == DialogResult.Cancel)
                        {
                            return dlgResult;
                        }
                        YesToAll = (dlgResult == DialogResult.Ignore);
                    }

                    // Replacing a file keeps its existing stored name and record; only size and
                    // write time come from the new source, and the encrypted content at the
                    // existing disk path is written again.
                    dataObjItem = GetFileDataObjectItem(vfilename, parentPath);
                    dataObjItem.FileSize = fi.Length;
                    dataObjItem.WriteTime = fi.LastWriteTime;

                    // The path is rebuilt from the existing stored name, since the name generated
                    // at the top of the loop is not used for a replacement.
                    cryptoFolderPath = ezCryptoStorageDirPath;
                    cryptoFolderPath += (parentPath == null || parentPath == string.Empty) ? "" : "\\" + parentPath;
                    cryptoFolderPath = cryptoFolderPath + "\\" + dataObjItem.HashName;

                    mCryptoSafe.RemoveCryptoStorageFileName(dataObjItem.HashName);
                    mCryptoSafe.AddCryptoStorageFileName(dataObjItem);
                    mCryptoSafe.AddFileToCryptoStorage(file, cryptoFolderPath);
                    continue;
                }

                //if the file is an exe, cache its icon
                //File name cache
                string ikey = vfilename;
                // For a new program the icon is read from the source before it is stored, saved
                // encrypted in the exec-icon folder under the new stored name, and appended to
                // both image lists under the lowercased full name that GetImageIndex looks up.
                pos = vfilename.LastIndexOf('.');
                if (pos >= 0)
                {
                    ikey = vfilename.Substring(pos);
                }
                if (ikey.ToUpper() == (".exe").ToUpper())
                {
                    ikey = vfilename.ToLower();
                    Icon iconForFile = System.Drawing.Icon.ExtractAssociatedIcon(file);

                    if (!System.IO.Directory.Exists(ezCryptoExecIconsFolderPath))
                    {
                        System.IO.Directory.CreateDirectory(ezCryptoExecIconsFolderPath);
                    }
                    //Look for the file name from its hash value
                    if (!System.IO.File.Exists(ezCryptoExecIconsFolderPath + "\\" + filename))
                    {
                        MemoryStream ms = new MemoryStream();
                        iconForFile.Save(ms);
                        mCryptoSafe.EncryptExecIconToDisk(ms, ezCryptoExecIconsFolderPath + "\\" + filename);
                    }
                    LargeIconCacheMap[ikey] = CryptoStorageViewList.LargeImageList.Images.Count;
                    CryptoStorageViewList.LargeImageList.Images.Add(iconForFile); //Add the next index
                    SmallIconCacheMap[ikey] = CryptoStorageViewList.SmallImageList.Images.Count;
                    CryptoStorageViewList.SmallImageList.Images.Add(iconForFile); //Add the next index
                }

                // The record is added before the content is encrypted into place, so a failed
                // store has to remove it again below.
                dataObjItem.HashName = filename;
                dataObjItem.FileName = vfilename;
                dataObjItem.SourceFileName = cryptoFolderPath;
                dataObjItem.ParentFolder = parentPath;
                dataObjItem.FileSize = fi.Length;
                dataObjItem.FileAttributes = FILE_ATTRIBUTE_NORMAL;
                dataObjItem.WriteTime = fi.LastWriteTime;
                mCryptoSafe.AddCryptoStorageFileName(dataObjItem);

                // A file that could not be stored is not listed.
                if (!mCryptoSafe.AddFileToCryptoStorage(file, cryptoFolderPath))
                    mCryptoSafe.RemoveCryptoStorageFileName(filename);
            }
            return dlgResult;
        }
       
        /// <summary>
        /// The drag drop implementation
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The event</param>
        private void CryptoStorageViewList_DragDrop(object sender, DragEventArgs e)
        {
            //Use the target pointer position to compute the 'cut or paste' path
            string parent = ParentFolder;
            // Dropping onto a folder item targets that folder, and dropping anywhere else
            // targets the folder in view. The drop point arrives in screen coordinates and is
            // converted to the list's coordinates first.
            Point p = CryptoStorageViewList.PointToClient(new Point(e.X, e.Y));
            ListViewItem lvi = CryptoStorageViewList.GetItemAt(p.X, p.Y);
            if (lvi != null)
            {
                DataObjectEx.DataObjectItem lvitag = (DataObjectEx.DataObjectItem)lvi.Tag;
                if (lvitag.FileAttributes == SHGFI_USEFILEATTRIBUTES)
                {
                    parent = ((lvitag.ParentFolder == string.Empty) ? "" : (lvitag.ParentFolder + "\\"));
                    parent += lvitag.HashName;
                }
            }
            else
            {
                parent = ParentFolder;
            }

            // Reset per drop so a yes to all from an earlier operation does not carry over.
            YesToAll = false;
            // Outside files arrive as a FileDrop list of source paths and are encrypted in by
            // AddFiles.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] filePaths = (string[])e.Data.GetData(DataFormats.FileDrop);
                AddFiles(filePaths, parent, e.Effect);
            }
            else if (e.Data.GetDataPresent(DataObjectEx.PrivateClipboardFormat))
            {
                // For an internal drop the items are taken from SelectedDataObjectItems, filled by
                // GetSelectedItemsDataObject when the drag began; the descriptor stream is only
                // checked for presence.
                MemoryStream ms = (MemoryStream)e.Data.GetData("FileGroupDescriptorW");
                if (ms == null)
                {
                    RefreshCryptoView();
                    return;
                }

                DataObjectEx.DataObjectItem dataObjItem;
                int pos = 0;
                ArrayList plist = new System.Collections.ArrayList();
                // That array lists each folder before its contents, and nested entries carry a
                // path prefix in FileName, so keeping names without a separator keeps only the
                // top-level selections; AddInternalFiles copies their contents on its own.
                for (int i = 0; i < SelectedDataObjectItems.Length; i++)
                {
                    dataObjItem = SelectedDataObjectItems[i];
                    if (dataObjItem.FileAttributes == SHGFI_USEFILEATTRIBUTES)
                    {
                        // A nested folder is copied when AddInternalFiles recurses through its parent.
                        if (dataObjItem.FileName.IndexOfAny(new char[] { '\\', '/' }) < 0)
                            plist.Add(dataObjItem.SourceFileName);
                    }
                    else
                    {
                        pos = dataObjItem.FileName.LastIndexOfAny(new char[] { '\\', '/' });
                        if (pos < 0)
                        {
                            plist.Add(dataObjItem.SourceFileName);
                        }
                    }
                }
                string[] paths = (string[])plist.ToArray(typeof(string));
                // Each path is the disk path of a selected entry in storage, as stored in
                // SourceFileName by GetSelectedItemsList.
                AddInternalFiles(paths, parent, DragDropEffects.None);
            }
            RefreshCryptoView();
        }

        /// <summary>
        /// File exists in the Virtual File Storm with the specified filename
        /// </summary>
        /// <param name="filename">the file name</param>
        /// <returns>Flag indicating the result</returns>
        private bool FileExists(string filename, string parentpath)
        {
            // Scans the directories and then the files directly in the target folder, comparing
            // each visible name exactly with filename; the temp and exec-icon folders are skipped
            // by comparing full paths.
            bool flagfilename = false;
            string parentFolderPath = ezCryptoStorageDirPath;
            parentFolderPath += (parentpath == null || parentpath == string.Empty) ? "" : "\\" + parentpath;

            string hashName = "";
            string innerFileName = "";
            int index = 0;

            string[] directories = System.IO.Directory.GetDirectories(parentFolderPath);
            foreach (string folder in directories)
            {
                if(folder == ezCryptoExecIconsFolderPath || folder == ezCryptoTempFolderPath)
                    continue;
                hashName = folder;
                index = folder.LastIndexOfAny(new char[] { '\\', '/' });
                if (index >= 0)
                {
                    hashName = folder.Substring(index + 1);
                }
                innerFileName = mCryptoSafe.GetCryptoStorageFileName(hashName);
                if (innerFileName == filename)
                {
                    return true;
                }
            }

            string[] files = Directory.GetFiles(parentFolderPath);

            foreach (string file in files)
            {
                hashName = file;
                index = file.LastIndexOfAny(new char[] { '\\', '/' });
                if (index >= 0)
                {
                    hashName = file.Substring(index + 1);
                }
                innerFileName = mCryptoSafe.GetCryptoStorageFileName(hashName);
                if (innerFileName == filename)
                {
                    return true;
                }
            }

            return flagfilename;
        }

        /// <summary>
        /// Get the object info associated with the filename and parent path
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="parentpath"></param>
        /// <returns></returns>
        private DataObjectEx.DataObjectItem GetFileDataObjectItem(string filename, string parentpath)
        {
            // Same scan as FileExists, but returns the matching record. With no match it returns
            // the record from the last lookup made, or a new empty one when the folder is empty,
            // so callers test FileExists first.
            DataObjectEx.DataObjectItem dataObjItem = new DataObjectEx.DataObjectItem();

            string parentFolderPath = ezCryptoStorageDirPath;
            parentFolderPath += (parentpath == null || parentpath == string.Empty) ? "" : "\\" + parentpath;

            string hashName = "";
            int index = 0;

            string[] directories = System.IO.Directory.GetDirectories(parentFolderPath);
            foreach (string folder in directories)
            {
                if (folder == ezCryptoExecIconsFolderPath || folder == ezCryptoTempFolderPath)
                    continue;
                hashName = folder;
                index = folder.LastIndexOfAny(new char[] { '\\', '/' });
                if (index >= 0)
                {
                    hashName = folder.Substring(index + 1);
                }
                dataObjItem = mCryptoSafe.GetCryptoFileProperty(hashName);
                if (dataObjItem.FileName == filename)
                {
                    return dataObjItem;
                }
            }

            string[] files = Directory.GetFiles(parentFolderPath);

            foreach (string file in files)
            {
                hashName = file;
                index = file.LastIndexOfAny(new char[] { '\\', '/' });
                if (index >= 0)
                {
                    hashName = file.Substring(index + 1);
                }
                dataObjItem = mCryptoSafe.GetCryptoFileProperty(hashName);
                if (dataObjItem.FileName == filename)
                {
                    return dataObjItem;
                }
            }

            return dataObjItem;
        }

        /// <summary>
        /// Determines if the filename input is already in use in the top most level
        /// of the Virtual File Storage
        /// </summary>
        /// <param name="filename">The input file name</param>
        /// <returns>Whether the file exists</returns>
        private bool FileExists(string filename)
        {
            // Case-insensitive match against the items in the current list only, e.g. "Notes.TXT"
            // matches an item shown as "notes.txt"; rename uses it because label editing happens
            // in the folder in view.
            ListViewItem lvi = null;
            DataObjectEx.DataObjectItem dataObjItem;
            bool flagfilename = false;
            for (int i = 0; i < CryptoStorageViewList.Items.Count; i++)
            {
                lvi = CryptoStorageViewList.Items[i];
                dataObjItem = (DataObjectEx.DataObjectItem)lvi.Tag;
                if (dataObjItem.FileName.ToUpper() == filename.ToUpper())
                {
                    flagfilename = true;
                    break;
                }
            }
            return flagfilename;
        }

        /// <summary>
        /// Renames the file in the current view
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The event</param>
        private void CryptoStorageViewList_AfterLabelEdit(object sender, LabelEditEventArgs e)
        {
            // Label is null when the edit was cancelled; an empty name is refused as well.
            if (e.Label == null || e.Label == string.Empty)
                return;
            try
            {
                string msg = "";
                if (FileExists(e.Label))
                {
                    msg = MultiLanguageData["EZ_Message_26"];
                    if (msg == null || msg == string.Empty) msg = "Error: a file with the name you specified already exists.\r\nSpecify antoher name.";
                    ShowMessageDlg(msg);
                    // Cancelling the edit puts the old text back on the item.
                    e.CancelEdit = true;
                    return;
                }

                ListViewItem lvi = CryptoStorageViewList.Items[e.Item];
                DataObjectEx.DataObjectItem dataObjItem = (DataObjectEx.DataObjectItem)lvi.Tag;

                // Only the record is renamed, to the lowercased label; the stored name and disk
                // path stay the same, and the list item keeps the label as typed.
                mCryptoSafe.RenameCryptoStorageItem(e.Label.ToLower(), dataObjItem.HashName);
            }
            catch (Exception)
            {
                // Any failure cancels the edit, so the item keeps its old text.
                e.CancelEdit = true;
            }
        }

        /// <summary>
        /// Finds 'hotspot', e.g., row window in the LISTVIEW and changes its color
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The event</param>
        private void CryptoStorageViewList_DragOver(object sender, DragEventArgs e)
        {
            // Drag coordinates arrive in screen space and are converted to list coordinates before
            // the hit test.
            Point p = CryptoStorageViewList.PointToClient(new Point(e.X, e.Y));
            ListViewItem lvi = CryptoStorageViewList.GetItemAt(p.X, p.Y);

            if (lvi == null)
            {
                // Over empty space, an internal drag gets no effect, since such a drop would land
                // in the folder it came from; the last highlighted folder is reset to white.
                if (InternalDragDrop == true)
                    e.Effect = DragDropEffects.None;

                if (LviHotSpot != null)
                {
                    LviHotSpot.BackColor = System.Drawing.Color.White;
                }
                return;
            }

            // Over a folder the drop is allowed as a copy and the row is highlighted; LviHotSpot
            // remembers it so the color can be reset later.
            if (((DataObjectEx.DataObjectItem)lvi.Tag).FileAttributes == SHGFI_USEFILEATTRIBUTES)
            {
                e.Effect = DragDropEffects.Copy;
                LviHotSpot = lvi;
                LviHotSpot.BackColor = System.Drawing.Color.LightSalmon;
            }
        }

        /// <summary>
        /// Checks the drag'n'drop input data object type. Allowed: explorer tree
        /// and our internal LISTVIEW
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The event</param>
        private void CryptoStorageViewList_DragEnter(object sender, DragEventArgs e)
        {
            // KeyState 9 is the left button (1) plus Ctrl (8), which gives Copy; any other state,
            // e.g. a plain left drag (1), gives Move.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                if (e.KeyState == 9)
                {
                    e.Effect = DragDropEffects.Copy;
                }
                else
                {
                    e.Effect = DragDropEffects.Move;
                }
            }
            else if (e.Data.GetDataPresent(DataObjectEx.PrivateClipboardFormat))
            {
            }
            else
            {
                // Data that is neither outside files nor this form's private format cannot be
                // dropped.
                e.Effect = DragDropEffects.None;
            }
        }

        private void UncheckMainMenuViewItems()
        {
            // The four view items act as one choice; each view handler clears them all before
            // checking its own.
            MainMenuViewThumbnailsItem.Checked = false;
            MainMenuViewDetailsItem.Checked = false;
            MainMenuViewListItem.Checked = false;
            MainMenuViewIconsItem.Checked = false;
        }


        /// <summary>
        /// Change the current window view to the small icon representation
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The event</param>
        private void MainMenuViewIconsItem_Click(object sender, EventArgs e)
        {
            // Icons maps to SmallIcon. The list is rebuilt because image indices are picked for
            // the view when items are created.
            UncheckMainMenuViewItems();
            MainMenuViewIconsItem.Checked = true;
            CryptoStorageViewList.View = View.SmallIcon;
            RefreshCryptoView();
        }

        /// <summary>
        /// Change the current window view to the list representation
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The event</param>
        private void MainMenuViewListItem_Click(object sender, EventArgs e)
        {
            // List view; rebuilt so each item gets the small-list image index.
            UncheckMainMenuViewItems();
            MainMenuViewListItem.Checked = true;
            CryptoStorageViewList.View = View.List;
            RefreshCryptoView();
        }

        /// <summary>
        /// Change the current window view to the details representation
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The event</param>
        private void MainMenuViewDetailsItem_Click(object sender, EventArgs e)
        {
            // Details view shows the Name, Type and Size columns; rebuilt to pick small-list image
            // indices.
            UncheckMainMenuViewItems();
            MainMenuViewDetailsItem.Checked = true;
            CryptoStorageViewList.View = View.Details;
            RefreshCryptoView();
        }

        /// <summary>
        /// The Menu file about to expand so it enables the hidden subitems
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The event</param>
        private void MainMenuFileItem_DropDownOpening(object sender, EventArgs e)
        {
            // Delete needs at least one selected item and Rename exactly one, checked each time
            // the menu opens.
            MainMenuFileDeleteItem.Enabled = false;
            MainMenuFileRenameItem.Enabled = false;
            if (CryptoStorageViewList.SelectedItems.Count > 0)
            {
                MainMenuFileDeleteItem.Enabled = true;
            }
            if (CryptoStorageViewList.SelectedItems.Count == 1)
            {
                MainMenuFileRenameItem.Enabled = true;
            }
        }


        /// <summary>
        /// The Menu Edit about to expand so it enables the hidden subitems
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The event</param>
        private void MainMenuEditItem_DropDownOpening(object sender, EventArgs e)
        {
            // Copy needs a selection; Paste is offered when the clipboard lists outside files or
            // this form's virtual file format.
            MainMenuEditCopyItem.Enabled = false;
            MainMenuEditPasteItem.Enabled = false;
            if (CryptoStorageViewList.SelectedItems.Count > 0)
            {
                MainMenuEditCopyItem.Enabled = true;
            }
            System.Windows.Forms.DataObject itemDataObject = (DataObject)Clipboard.GetDataObject();
            // An empty clipboard gives no data object, and so no format to paste.
            string[] formats = itemDataObject == null ? new string[0] : itemDataObject.GetFormats();
            for (int i = 0; i < formats.Length; i++)
            {
                if (formats[i] == DataFormats.FileDrop || formats[i] == "FileGroupDescriptorW")
                {
                    MainMenuEditPasteItem.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Deletes a file or a folder with all its content
        /// </summary>
        /// <param name="innerpath">The file or folder path</param>
        private DialogResult DeleteCryptoStorageItems(string innerpath)
        {
            // innerpath is a disk path inside storage; its last segment is the stored name, used
            // for the record and for the matching exec-icon file.
            string filename = innerpath;
            int pos = innerpath.LastIndexOfAny(new char[] { '\\', '/' });
            if(pos >= 0)
            {
                filename = innerpath.Substring(pos+1);
            }

            string realName = mCryptoSafe.GetCryptoStorageFileName(filename);
            DialogResult dlgResult;
            string msg;

            if (System.IO.Directory.Exists(innerpath)) //The path is a folder
            {
                string[] directories = System.IO.Directory.GetDirectories(innerpath);
                string[] files = System.IO.Directory.GetFiles(innerpath);
                // Only non-empty folders ask for confirmation, and not at all once yes to all was
                // given.
                if (!YesToAll)
                {
                    if ((directories != null && directories.Length > 0) || (files != null && files.Length > 0))
                    {
                        msg = MultiLanguageData["EZ_Message_27"];
                        if (msg == null || msg == string.Empty) msg = "The folder '%1' is not empty. Delete anyways?";
                        msg = msg.Replace("%1", realName);

                        dlgResult = ShowMessageDlg(msg, "ZenroLia", MyMessageMode.mode_yesyesallnocancel);
                        if (dlgResult == DialogResult.No || dlgResult == DialogResult.Cancel)
                        {
                            return dlgResult;
                        }
                        YesToAll = (dlgResult == DialogResult.Ignore);
                    }
                }

                // Files go first; a file deletion always returns OK, so only a Cancel coming back
                // from a question can stop the loop.
                foreach (string file in files)
                {
                    dlgResult = DeleteCryptoStorageItems(file);
                    if (dlgResult == DialogResult.Cancel)
                        return dlgResult;
                }

                //Delete all subdirectories of this directory path
                DialogResult kept = DialogResult.OK;
                // A subfolder answered No stays, and so does this folder: for folder A holding a
                // non-empty folder B, answering Yes on A and No on B deletes A's files, keeps B,
                // and A returns No.
                foreach (string directory in directories)
                {
                    dlgResult = DeleteCryptoStorageItems(directory);
                    if (dlgResult == DialogResult.Cancel)
                        return dlgResult;
                    if (dlgResult == DialogResult.No)
                        kept = dlgResult;
                }
                // A subfolder the user kept keeps this folder as well.
                if (kept == DialogResult.No)
                    return kept;

                // The non-recursive delete works here because all files and subfolders were
                // removed above.
                System.IO.Directory.Delete(innerpath);
                mCryptoSafe.RemoveCryptoStorageFileName(filename);
                return DialogResult.OK;
            }

            //else the path is a file
            System.IO.File.Delete(innerpath);
            // The record goes with the file, and so does an exec icon stored under the same name,
            // if any.
            mCryptoSafe.RemoveCryptoStorageFileName(filename);
            if (System.IO.File.Exists(ezCryptoExecIconsFolderPath + "\\" + filename))
            {
                System.IO.File.Delete(ezCryptoExecIconsFolderPath + "\\" + filename);
            }

            return DialogResult.OK;
        }

        private void MainMenuFileDeleteItem_Click(object sender, EventArgs e)
        {
            // Each delete starts with the yes-to-all answer cleared.
            YesToAll = false;
            string parentFolderPath = "";
            DataObjectEx.DataObjectItem dataObjItem;
            DialogResult dlgResult;
            string msg = "";

            // One confirmation for the whole selection, worded for one or for %1 items.
            if (CryptoStorageViewList.SelectedItems.Count == 1)
            {
                msg = MultiLanguageData["EZ_Message_28"];
                if (msg == null || msg == string.Empty) msg = "Are you sure you want to delete this item?";
                dlgResult = ShowMessageDlg(msg, "ZenroLia", MyMessageMode.mode_yesno);
            }
            else
            {
                msg = MultiLanguageData["EZ_Message_29"];
                if (msg == null || msg == string.Empty) msg = "Are you sure you want to delete these %1 items?";
                msg = msg.Replace("%1", CryptoStorageViewList.SelectedItems.Count.ToString());
                dlgResult = ShowMessageDlg(msg, "ZenroLia", MyMessageMode.mode_yesno);
            }

            // Only No stops here; any other answer goes on to delete.
            if (dlgResult == DialogResult.No)
            {
                return;
            }

            // The list is rebuilt only by RefreshCryptoView at the end, so SelectedItems stays
            // stable while entries are deleted; each path is the folder in view plus the item's
            // stored name.
            for (int i = 0; i < CryptoStorageViewList.SelectedItems.Count; i++)
            {
                dataObjItem = (DataObjectEx.DataObjectItem)CryptoStorageViewList.SelectedItems[i].Tag;

                parentFolderPath = ezCryptoStorageDirPath;
                parentFolderPath += (ParentFolder == null || ParentFolder == string.Empty) ? "" : "\\" + ParentFolder;
                parentFolderPath = parentFolderPath + "\\" + dataObjItem.HashName;
               
                dlgResult = DeleteCryptoStorageItems(parentFolderPath);
                // Cancel stops the remaining items; No on one folder moves on to the next item.
                if (dlgResult == DialogResult.Cancel)
                    break;
            }
            RefreshCryptoView();
        }

        
        /// <summary>
        /// Gets the mouse clicked coordinates for context menu action
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The event</param>
        private void CryptoStorageViewList_MouseUp(object sender, MouseEventArgs e)
        {
            // The point is kept for the context menu's hit tests. A mouse-up in the list also ends
            // any internal drag state.
            ContextMenuMouseClicked = e.Location;
            InternalDragDrop = false;
        }

       
        /// <summary>
        /// Renames the file using the context menu paste item
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The event</param>
        private void renameToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Puts the item under the last mouse-up point into label edit;
            // CryptoStorageViewList_AfterLabelEdit then performs the rename.
            ListViewHitTestInfo LVlvi = CryptoStorageViewList.HitTest(ContextMenuMouseClicked);
            if (LVlvi != null)
            {
                ListViewItem lvi = LVlvi.Item;
                lvi.BeginEdit();
            }
        }


        /// <summary>
        /// Renames the file using the menu File|Rename option
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The event</param>
        private void MainMenuFileRenameItem_Click(object sender, EventArgs e)
        {
            // The File menu enables Rename only when exactly one item is selected, so index 0 is
            // that item.
            CryptoStorageViewList.SelectedItems[0].BeginEdit();
        }

        /// <summary>
        /// Pastes the file using the context menu paste item
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The event</param>
        private void pasteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ListViewItem lvi = null;
            // The target is the folder item under the last mouse-up point, else the folder in
            // view. Edit > Paste also lands here, so it too uses the last mouse-up point in the
            // list.
            string destpath = ParentFolder;
            ListViewHitTestInfo LVlvi = CryptoStorageViewList.HitTest(ContextMenuMouseClicked);
            if (LVlvi != null)
            {
                lvi = LVlvi.Item;
            }

            if (lvi != null)
            {
                DataObjectEx.DataObjectItem lvitag = (DataObjectEx.DataObjectItem)lvi.Tag;
                if (lvitag.FileAttributes == SHGFI_USEFILEATTRIBUTES)
                {
                    destpath = ((lvitag.ParentFolder == string.Empty) ? "" : (lvitag.ParentFolder + "\\"));
                    destpath += lvitag.HashName;
                }
            }
            else
            {
                destpath = ParentFolder;
            }

            PasteItemsFromClipboard(destpath);
        }
        private void MainMenuEditPasteItem_Click(object sender, EventArgs e)
        {
        }


        /// <summary>
        /// Takes the input path and get clipboard data and adds it
        /// </summary>
        /// <param name="parent">The input path</param>
        private void PasteItemsFromClipboard(string parent)
        {
            // As for a drop, a "Yes to all" from an earlier operation does not carry over.
            YesToAll = false;
            // Paste is enabled only when the clipboard lists FileDrop or FileGroupDescriptorW, so
            // a data object is expected here.
            System.Windows.Forms.DataObject itemDataObject = (DataObject)Clipboard.GetDataObject();
            if (itemDataObject.GetDataPresent(DataFormats.FileDrop))
            {
                string[] filePaths = (string[])itemDataObject.GetData(DataFormats.FileDrop);
                AddFiles(filePaths, parent, DragDropEffects.None);
            }
            else if (itemDataObject.GetDataPresent(DataObjectEx.PrivateClipboardFormat))
            {
                // As for an internal drop, the items come from SelectedDataObjectItems, filled by
                // the last copy made in this form; the descriptor is only checked for presence.
                MemoryStream ms = (MemoryStream)itemDataObject.GetData("FileGroupDescriptorW");
                if (ms == null)
                {
                    RefreshCryptoView();
                    return;
                }

                DataObjectEx.DataObjectItem dataObjItem;
                int pos = 0;
                ArrayList plist = new System.Collections.ArrayList();
                // Keeps only top-level selections, whose FileName has no separator;
                // AddInternalFiles copies their contents itself.
                for (int i = 0; i < SelectedDataObjectItems.Length; i++)
                {
                    dataObjItem = SelectedDataObjectItems[i];
                    if (dataObjItem.FileAttributes == SHGFI_USEFILEATTRIBUTES)
                    {
                        // A nested folder is copied when AddInternalFiles recurses through its parent.
                        if (dataObjItem.FileName.IndexOfAny(new char[] { '\\', '/' }) < 0)
                            plist.Add(dataObjItem.SourceFileName);
                    }
                    else
                    {
                        pos = dataObjItem.FileName.LastIndexOfAny(new char[] { '\\', '/' });
                        if (pos < 0)
                        {
                            plist.Add(dataObjItem.SourceFileName);
                        }
                    }
                }
                string[] paths = (string[])plist.ToArray(typeof(string));
                AddInternalFiles(paths, parent, DragDropEffects.None);
            }
            RefreshCryptoView();
        }

        private DialogResult AddInternalFiles(string[] filePaths, string parentPath, DragDropEffects effect)
        {
            // Copies entries already in storage, given by disk path, into parentPath. Each copy
            // gets a new stored name and record, and file content is copied as stored bytes with
            // File.Copy, without being decrypted. Returns Cancel when a folder is pasted into
            // itself, otherwise OK.
            DialogResult dlgResult = DialogResult.OK;

            foreach (string file in filePaths)
            {
                string vfilename = file;
                int pos = file.LastIndexOfAny(new char[] { '\\', '/' });
                if (pos >= 0)
                {
                    vfilename = file.Substring(pos + 1);
                }
                //Get the real cryptostorage filename
                DataObjectEx.DataObjectItem dataObjItem = mCryptoSafe.GetCryptoFileProperty(vfilename);

                // The new stored name is derived from the current tick count and the lowercased
                // source stored name, without the parent path.
                byte[] hash = EZCryptoAPI.SHA1HMAC(DateTime.Now.Ticks.ToString(), vfilename.ToLower());
                string filename = EZCryptoAPI.HashToHexString(hash);
               

                string destCryptoFolderPath = ezCryptoStorageDirPath;
                destCryptoFolderPath += (parentPath == null || parentPath == string.Empty) ? "" : "\\" + parentPath;

                // Despite its name, this is the disk path the copy will get: target folder plus
                // the new stored name.
                string sourceFilePath = ezCryptoStorageDirPath;
                sourceFilePath += (parentPath == null || parentPath == string.Empty) ? "" : "\\" + parentPath;
                sourceFilePath = sourceFilePath + "\\" + filename;

                string dataObjectFileName = dataObjItem.FileName;
                // A name already in the target folder gets a copy name: "Notes.txt" becomes "Copy
                // of Notes.txt", and if that is taken too, "Copy (1) of Notes.txt", then "Copy (2)
                // of Notes.txt" and so on.
                if (FileExists(dataObjectFileName, parentPath))
                {
                    pos = 0;
                    while (true)
                    {
                        //Make up new name
                        if (pos == 0)
                        {
                            dataObjectFileName = "Copy of " + dataObjItem.FileName;
                        }
                        else
                        {
                            dataObjectFileName = "Copy (" + pos.ToString() + ") of " + dataObjItem.FileName;
                        }
                        if (!FileExists(dataObjectFileName, parentPath))
                            break;

                        pos++;
                    }
                }

                if (System.IO.Directory.Exists(file))
                {
                    // The target folder's disk path equals the source folder's own path when a
                    // folder is dropped or pasted into itself, which would copy it into its own
                    // contents.
                    if (destCryptoFolderPath == file)
                    {
                        string msg = MultiLanguageData["EZ_Message_30"];
                        if (msg == null || msg == string.Empty) msg = "Cannot copy %1: The destination folder is the same as the source folder.";
                        msg = msg.Replace("%1", dataObjItem.FileName);
                        ShowMessageDlg(msg, "ZenroLia", MyMessageMode.mode_ok);
                        return DialogResult.Cancel;
                    }

                    // The copied folder gets a new directory and a record with the copy name, size
                    // 0, the folder marker and the current time.
                    System.IO.Directory.CreateDirectory(sourceFilePath);

                    dataObjItem.HashName = filename;
                    dataObjItem.FileName = dataObjectFileName;
                    dataObjItem.SourceFileName = sourceFilePath; //Dummy
                    dataObjItem.ParentFolder = parentPath;
                    dataObjItem.FileSize = 0;
                    dataObjItem.FileAttributes = SHGFI_USEFILEATTRIBUTES;
                    dataObjItem.WriteTime = System.DateTime.Now;
                    mCryptoSafe.AddCryptoStorageFileName(dataObjItem);

                    // Contents go one level deeper, under the new folder's stored name, files
                    // before subfolders.
                    string innerpath = (parentPath == null || parentPath == string.Empty) ? filename : parentPath + "\\" + filename;
                    //Add all files of this directory path
                    string[] files = System.IO.Directory.GetFiles(file, "*.*");
                    if (files != null && files.Length != 0)
                    {
                        dlgResult = AddInternalFiles(files, innerpath, effect);
                        if (dlgResult == DialogResult.Cancel)
                            return dlgResult;
                    }

                    //Add all subdirectories under this directory path
                    string[] directories = System.IO.Directory.GetDirectories(file);
                    if (directories != null && directories.Length > 0)
                    {
                        dlgResult = AddInternalFiles(directories, innerpath, effect);
                        if (dlgResult == DialogResult.Cancel)
                            return dlgResult;
                    }
                    continue;
                }

                // A copied file keeps the size and write time of the source record; only the
                // names, path and parent change.
                dataObjItem.HashName = filename;
                dataObjItem.FileName = dataObjectFileName;
                dataObjItem.SourceFileName = sourceFilePath;
                dataObjItem.ParentFolder = parentPath;

                mCryptoSafe.AddCryptoStorageFileName(dataObjItem);

                destCryptoFolderPath = ezCryptoStorageDirPath;
                destCryptoFolderPath += (parentPath == null || parentPath == string.Empty) ? "" : "\\" + parentPath;
                destCryptoFolderPath = destCryptoFolderPath + "\\" + dataObjItem.HashName;

                // The encrypted bytes are copied unchanged to the new stored name.
                System.IO.File.Copy(file, destCryptoFolderPath);

                // A program's encrypted icon is duplicated under the new stored name, so
                // GetImageIndex finds it for the copy.
                if (System.IO.File.Exists(ezCryptoExecIconsFolderPath + "\\" + vfilename))
                {
                    System.IO.File.Copy(ezCryptoExecIconsFolderPath + "\\" + vfilename, ezCryptoExecIconsFolderPath + "\\" + dataObjItem.HashName);
                }
            }
            return dlgResult;
        }

        /// <summary>
        /// Removes the first file name in the path
        /// used only by SelectedItemsList where the list contains the first path item!
        /// </summary>
        /// <param name="innerpath">The file path</param>
        /// <returns>The file path with the first filename removed</returns>
        private string GenerateRootFilePath(string innerpath, string parent)
        {
            // Drops the entry's own segment, removes the parent path from the front and maps each
            // remaining stored name to its visible name. With parent "S\h1" and path "S\h1\h2\h3",
            // the rest is "h2", giving the visible name of h2, e.g. "Docs".
            string path = "";
            int index = innerpath.LastIndexOfAny(new char[] { '\\', '/' });
            if (index >= 0)
            {
                innerpath = innerpath.Substring(0, index);
            }

            // With an empty parent the disk directory of the entry is returned as it is, without
            // visible names.
            if (parent == string.Empty)
                return innerpath;

            // When parent occurs in the path, its length is cut from the front, followed by a
            // leading separator if present.
            int pos = innerpath.IndexOf(parent);
            if (pos >= 0)
            {
                innerpath = innerpath.Substring(parent.Length);
            }
            if (innerpath.Length > 0)
            {
                if (innerpath[0] == '\\' || innerpath[0] == '/')
                    innerpath = innerpath.Substring(1);
            }
            string[] innerstr = innerpath.Split(new char[] { '\\', '/' });
            string innerfilename = "";
            for (int i = 0; i < innerstr.Length; i++)
            {
                innerfilename = innerstr[i];
                if (path != string.Empty)
                    path += "\\";
                path += mCryptoSafe.GetCryptoStorageFileName(innerfilename);
            }

            return path;
        }

        /// <summary>
        /// Saves the input path and the parent parent in a list and returns
        /// the desired list
        /// </summary>
        /// <param name="innerpath">the input path</param>
        /// <param name="parent">The parent path</param>
        /// <param name="selectedList">The selected items list</param>
        private void GetSelectedItemsList(string innerpath, string parent, ref ArrayList selectedList)
        {
            // The list is created when the caller passes null; it is passed by ref, so the caller
            // sees it.
            if (selectedList == null)
                selectedList = new ArrayList();
 
            DataObjectEx.DataObjectItem dataObjItem;
            string filename = innerpath;
            int index = innerpath.LastIndexOfAny(new char[] { '\\', '/' });
            if (index >= 0)
            {
                filename = innerpath.Substring(index + 1);
            }
            // Visible path from the folder in view down to this entry's directory; it is prefixed
            // to FileName so nested entries read like "Docs\a.txt".
            string root = GenerateRootFilePath(innerpath, parent);

            // A folder adds its own record first, with size 0 and the folder marker, then its
            // files and then its subfolders, so every folder comes before its contents.
            if (System.IO.Directory.Exists(innerpath)) //The path is a folder
            {  
                dataObjItem = mCryptoSafe.GetCryptoFileProperty(filename);
                dataObjItem.FileName = ((root == string.Empty) ? "" : (root + "\\")) + dataObjItem.FileName;
                dataObjItem.SourceFileName = innerpath;
                dataObjItem.FileSize = 0;
                dataObjItem.FileAttributes = SHGFI_USEFILEATTRIBUTES;
                selectedList.Add(dataObjItem);

                //Get files of this directory path
                string[] directories = System.IO.Directory.GetDirectories(innerpath);
                string[] files = System.IO.Directory.GetFiles(innerpath);
                
                foreach (string file in files)
                {
                    GetSelectedItemsList(file, parent, ref selectedList);
                }

                //Explore all subdirectories under this directory path
                foreach (string directory in directories)
                {
                    GetSelectedItemsList(directory, parent, ref selectedList);
                }

                return;
            }
   
            //The path is a file
            dataObjItem = mCryptoSafe.GetCryptoFileProperty(filename);
            // A file record takes the same prefix, and SourceFileName its disk path in storage,
            // which AddInternalFiles copies from.
            dataObjItem.FileName = ((root == string.Empty) ? "" : (root + "\\")) + dataObjItem.FileName;
            dataObjItem.SourceFileName = innerpath;
            dataObjItem.FileAttributes = FILE_ATTRIBUTE_NORMAL;
            selectedList.Add(dataObjItem);
        }


        /// <summary>
        /// Sets the selected items in the clipboard
        /// </summary>
        /// <param name="cut">The input flag for whether to cut the item from the clibboard</param>
        private void CutCopyToClipboard(bool cut)
        {
            // Copy is enabled only with a selection, so the data object is built from at least one
            // item before it is placed on the clipboard.
            DataObjectEx ezDragDrop = GetSelectedItemsDataObject();
            Clipboard.SetDataObject(ezDragDrop);
        }

        private DataObjectEx GetSelectedItemsDataObject()
        {
            DataObjectEx ezDragDrop = null;

            // Without a selection there is nothing to drag or copy, and null is returned.
            if (CryptoStorageViewList.SelectedItems.Count == 0)
            {
                return null;
            }

            string parent = "";
            string parentFolderPath = "";

            DataObjectEx.DataObjectItem dataObjItem;
            
            ArrayList selectedList = new ArrayList();
            for(int i= 0;i < CryptoStorageViewList.SelectedItems.Count; i++)
            {
                dataObjItem = (DataObjectEx.DataObjectItem)CryptoStorageViewList.SelectedItems[i].Tag;

                parentFolderPath = ezCryptoStorageDirPath;
                parentFolderPath += (ParentFolder == null || ParentFolder == string.Empty) ? "" : "\\" + ParentFolder;
                // parent is the disk path of the folder in view, so GenerateRootFilePath strips
                // it: a file h3 inside selected folder h2 named "Docs" becomes "Docs\a.txt" when
                // its own visible name is "a.txt".
                parent = parentFolderPath;
                parentFolderPath = parentFolderPath + "\\" + dataObjItem.HashName;

                GetSelectedItemsList(parentFolderPath, parent, ref selectedList);
            }
            
            if (selectedList.Count == 0)
            {
                return null;
            }

            // Stored in a form field: private-format drops and pastes read this array, not the
            // data object's content.
            SelectedDataObjectItems = new DataObjectEx.DataObjectItem[selectedList.Count];
            for (int i = 0; i < selectedList.Count; i++)
            {
                SelectedDataObjectItems[i] = (DataObjectEx.DataObjectItem)selectedList[i];
            }

            // The data object gets the records together with mCryptoSafe.
            ezDragDrop = new DataObjectEx(SelectedDataObjectItems, mCryptoSafe);

            // These format names are announced on the data object. PrivateClipboardFormat
            // marks an internal source for drop and paste, while "FileGroupDescriptorW",
            // "FileContents" and "Performed DropEffect" are the shell's names for virtual file
            // transfers.
            ezDragDrop.SetData(DataObjectEx.PrivateClipboardFormat, null);
            ezDragDrop.SetData("FileGroupDescriptorW", null);
            ezDragDrop.SetData("FileContents", null);
            ezDragDrop.SetData("Performed DropEffect", null);

            return ezDragDrop;
        }

        /// <summary>
        /// Checks if the left mouse button down - then its Drag'n'Drop
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The event</param>
        private void CryptoStorageViewList_ItemDrag(object sender, ItemDragEventArgs e)
        {
            // Tells DragOver that the drag started in this list, so a drop on empty space is
            // refused.
            InternalDragDrop = true;

            // Builds the object from the current selection and fills SelectedDataObjectItems,
            // which the drop handler reads; Copy is the only effect offered.
            DataObjectEx ezDragDrop = GetSelectedItemsDataObject();
            
            // Initiate drag drop
            CryptoStorageViewList.DoDragDrop(ezDragDrop, DragDropEffects.Copy);
            // The drag loop takes the mouse up, so the flag is cleared when the drag ends.
            InternalDragDrop = false;
        }

        /// <summary>
        /// Copies the file using the context menu
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The event</param>
        private void copyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Works on the selection captured when the context menu opened.
            if (ViewListSelectedItemsList == null || ViewListSelectedItemsList.Count == 0)
            {
                return;
            }

            CutCopyToClipboard(ViewListSelectedItemsList);
        }

        /// <summary>
        /// Deletes the file using the context menu
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The event</param>
        private void deleteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Works on the selection captured when the context menu opened.
            if (ViewListSelectedItemsList == null || ViewListSelectedItemsList.Count == 0)
            {
                return;
            }

            ToolStripMenuDeleteItem(ViewListSelectedItemsList);
        }

        private void ToolStripMenuDeleteItem(ArrayList listitemslist)
        {
            // Same flow as MainMenuFileDeleteItem_Click, over list items captured earlier rather
            // than the live selection.
            YesToAll = false;
            string parentFolderPath = "";
            DataObjectEx.DataObjectItem dataObjItem;
            DialogResult dlgResult;

            string msg = "";
            if (listitemslist.Count == 1)
            {
                msg = MultiLanguageData["EZ_Message_28"];
                if (msg == null || msg == string.Empty) msg = "Are you sure you want to delete this item?";
                dlgResult = ShowMessageDlg(msg, "ZenroLia", MyMessageMode.mode_yesno);
            }
            else
            {
                msg = MultiLanguageData["EZ_Message_29"];
                if (msg == null || msg == string.Empty) msg = "Are you sure you want to delete these %1 items?";
                msg = msg.Replace("%1", listitemslist.Count.ToString());
                dlgResult = ShowMessageDlg(msg, "ZenroLia", MyMessageMode.mode_yesno);
            }

            if (dlgResult == DialogResult.No)
            {
                return;
            }

            for (int i = 0; i < listitemslist.Count; i++)
            {
                // Entries are ListViewItems, as captured by MyContextMenu_Opening; the tag gives
                // the stored name.
                dataObjItem = (DataObjectEx.DataObjectItem)((ListViewItem)listitemslist[i]).Tag;

                parentFolderPath = ezCryptoStorageDirPath;
                parentFolderPath += (ParentFolder == null || ParentFolder == string.Empty) ? "" : "\\" + ParentFolder;
                parentFolderPath = parentFolderPath + "\\" + dataObjItem.HashName;

                dlgResult = DeleteCryptoStorageItems(parentFolderPath);
                if (dlgResult == DialogResult.Cancel)
                    break;
            }
            RefreshCryptoView();
        }

        /// <summary>
        /// Sets the given list view items in the clipboard
        /// </summary>
        /// <param name="listitemslist">The list view items to copy</param>
        private void CutCopyToClipboard(ArrayList listitemslist)
        {
            //Bail out if the list of selected items is null or empty
            if (listitemslist == null || listitemslist.Count == 0)
            {
                return;
            }
 
            // Same build as GetSelectedItemsDataObject, over the captured items, ending with the
            // object on the clipboard.
            string parent = "";
            string parentFolderPath = "";
            DataObjectEx.DataObjectItem dataObjItem;

            ArrayList selectedList = new ArrayList();
            for (int i = 0; i < listitemslist.Count; i++)
            {
                dataObjItem = (DataObjectEx.DataObjectItem)((ListViewItem)listitemslist[i]).Tag;

                parentFolderPath = ezCryptoStorageDirPath;
                parentFolderPath += (ParentFolder == null || ParentFolder == string.Empty) ? "" : "\\" + ParentFolder;
                parent = parentFolderPath;
                parentFolderPath = parentFolderPath + "\\" + dataObjItem.HashName;

                GetSelectedItemsList(parentFolderPath, parent, ref selectedList);
            }

            if (selectedList.Count == 0)
            {
                return;
            }

            // Fills the shared array that private-format pastes and drops read.
            SelectedDataObjectItems = new DataObjectEx.DataObjectItem[selectedList.Count];
            for (int i = 0; i < selectedList.Count; i++)
            {
                SelectedDataObjectItems[i] = (DataObjectEx.DataObjectItem)selectedList[i];
            }

            DataObjectEx ezDragDrop = new DataObjectEx(SelectedDataObjectItems, mCryptoSafe);

            ezDragDrop.SetData(DataObjectEx.PrivateClipboardFormat, null);
            ezDragDrop.SetData("FileGroupDescriptorW", null);
            ezDragDrop.SetData("FileContents", null);
            ezDragDrop.SetData("Performed DropEffect", null);

            Clipboard.SetDataObject(ezDragDrop);
        }

        /// <summary>
        /// Copies the file using the Edit menu
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The event</param>
        private void MainMenuEditCopyItem_Click(object sender, EventArgs e)
        {
            // Also the Click handler of the context menu's Copy item.
            CutCopyToClipboard(false);
        }

        /// <summary>
        /// Cuts the file using the Edit menu
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The event</param>
        private void MainMenuEditCutItem_Click(object sender, EventArgs e)
        {
            // Goes through the same copy path, with the flag set.
            CutCopyToClipboard(true);
        }

        /// <summary>
        /// Uncheks the CONTEXT MENU VIEW subitems
        /// </summary>
        private void uncheckListViewMenu()
        {
            // Clears the context menu's view checks before the current one is set.
            thumbnailsToolStripMenuItem.Checked = false;
            iconsToolStripMenuItem.Checked = false;
            listToolStripMenuItem.Checked = false;
            detailsToolStripMenuItem.Checked = false;
        }

        /// <summary>
        /// When the context menu is initialized this function gets the latest 
        /// active view
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The event</param>
        private void viewToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            // Wired to both View menus, it sets only the context menu's checks from the list's
            // current view; the main View items are checked by their click handlers. Thumbnails
            // stands for LargeIcon and Icons for SmallIcon.
            uncheckListViewMenu();

            switch (CryptoStorageViewList.View)
            {
                case View.LargeIcon:
                    thumbnailsToolStripMenuItem.Checked = true;
                    break;
                case View.List:
                    listToolStripMenuItem.Checked = true;
                    break;
                case View.SmallIcon:
                    iconsToolStripMenuItem.Checked = true;
                    break;
                case View.Details:
                    detailsToolStripMenuItem.Checked = true;
                    break;
            }
        }

        /// <summary>
        /// Selection captured when the context menu opens; null when nothing was selected.
        /// </summary>
        private ArrayList ViewListSelectedItemsList = null;
        /// <summary>
        /// Folder row currently highlighted during a drag, so its color can be reset.
        /// </summary>
        private System.Windows.Forms.ListViewItem LviHotSpot = null;

        /// <summary>
        /// Records of the last copy or drag built in this form, each folder before its contents;
        /// private-format drops and pastes read them.
        /// </summary>
        private DataObjectEx.DataObjectItem[] SelectedDataObjectItems = null;

        /// <summary>
        /// Yes-to-all answer shared by AddFiles and DeleteCryptoStorageItems; drop, paste and
        /// delete reset it first.
        /// </summary>
        private bool YesToAll = false;
        /// <summary>
        /// Set while a drag started in this list is in progress; cleared after DoDragDrop returns
        /// and on mouse-up.
        /// </summary>
        private bool InternalDragDrop = false;

        private void VirtualFolder_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Unless bExit is set, closing only hides the form and cancels the close, so the form
            // and its state stay alive for the next show.
            if (bExit == true) return;
            this.Visible = false;
            e.Cancel = true;
        }

        /// <summary>
        /// Thumbnails maps to LargeIcon; the list is rebuilt so items take large-list image
        /// indices.
        /// </summary>
        private void MainMenuViewThumbnailsItem_Click(object sender, EventArgs e)
        {
            this.UncheckMainMenuViewItems();
            MainMenuViewThumbnailsItem.Checked = true;

            CryptoStorageViewList.View = View.LargeIcon;
            RefreshCryptoView();
        }


    }//EOC
}//EON
