/*
 * Tests the encrypted folder window from end to end. For each test, xUnit builds a fresh instance,
 * which creates the window through Program's CreateVirtualFolder over a new safe and drops a
 * temporary source tree into it by calling the drop handler directly. Prompts are answered by
 * Answer, which is armed before the action and read afterwards for the messages it saw. Item, Tag,
 * Rows and Stored read the list view and decrypt stored contents through mCryptoSafe, and Dispose
 * closes the window.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using AlreNor;
using Utilities;
using Xunit;
using static Security.Tests.TestHelpers;

namespace Security.Tests
{
    public class VirtualFolderTests : IDisposable
    {
        VirtualFolder folder;
        ListView list;
        string source;

        /// <summary>The window as Program sets it up, with a.txt, c.txt and docs\b.txt dropped in.</summary>
        public VirtualFolderTests()
        {
            string safePath;
            CryptoSafeData safe = SafeTests.NewSafe(out safePath);
            folder = (VirtualFolder)CallStatic(SafeTests.Program, "CreateVirtualFolder", safe, new MultiLanguage(), safePath);
            folder.Show();
            folder.RefreshCryptoView();
            // The list view is read from the window's private field, so the tests see exactly the
            // rows it shows.
            list = Get<ListView>(folder, "CryptoStorageViewList");

            source = TempDir();
            File.WriteAllText(Path.Combine(source, "a.txt"), new string('a', 1500));
            File.WriteAllText(Path.Combine(source, "c.txt"), "c");
            Directory.CreateDirectory(Path.Combine(source, "docs"));
            File.WriteAllText(Path.Combine(source, "docs", "b.txt"), "b");
            // A null target drops onto empty space, so the items land in the current folder, which
            // is the root here.
            Drop(Files("a.txt", "c.txt", "docs"), null);
        }

        public void Dispose()
        {
            folder.bExit = true;
            folder.Close();
        }

        DataObject Files(params string[] names)
        {
            DataObject data = new DataObject();
            // FileDrop carries full paths, so each name is joined to the source folder.
            data.SetData(DataFormats.FileDrop, names.Select(n => Path.Combine(source, n)).ToArray());
            return data;
        }

        /// <summary>Drops onto the item, or onto empty space in the list when it is null.</summary>
        void Drop(IDataObject data, ListViewItem target)
        {
            // Empty space is taken 10 pixels in from the list's bottom-right corner; an item is
            // hit 5 pixels inside its top-left corner.
            Point p = target == null ? new Point(list.Width - 10, list.Height - 10) : target.Bounds.Location + new Size(5, 5);
            // DragEventArgs carries screen coordinates, so the point is converted from list
            // coordinates.
            p = list.PointToScreen(p);
            Call(folder, "CryptoStorageViewList_DragDrop", list, new DragEventArgs(data, 0, p.X, p.Y, DragDropEffects.Copy, DragDropEffects.Copy));
        }

        /// <summary>Drops tree, which holds sub\x.txt.</summary>
        void DropTree()
        {
            // Nesting sub inside tree makes deleting tree ask once for each non-empty folder.
            Directory.CreateDirectory(Path.Combine(source, "tree", "sub"));
            File.WriteAllText(Path.Combine(source, "tree", "sub", "x.txt"), "x");
            Drop(Files("tree"), null);
        }

        ListViewItem Item(string name)
        {
            // First throws when no row has that text, so a missing item fails the test at that
            // point.
            return list.Items.Cast<ListViewItem>().First(i => i.Text == name);
        }

        DataObjectEx.DataObjectItem Tag(string name)
        {
            // The row's Tag holds the stored item, whose SourceFileName is the path of the
            // encrypted file and whose HashName is its storage key.
            return (DataObjectEx.DataObjectItem)Item(name).Tag;
        }

        string[] Rows()
        {
            // Rows are "name;size;type" and are sorted with the culture comparer, so "b.txt" comes
            // before "Copy of a.txt" and "docs" comes before "new.txt".
            return list.Items.Cast<ListViewItem>().Select(i => i.Text + ";" + i.SubItems[1].Text + ";" + i.SubItems[2].Text).OrderBy(r => r).ToArray();
        }

        string Stored(string name)
        {
            return Encoding.UTF8.GetString(folder.mCryptoSafe.DecryptFromDisk(Tag(name).SourceFileName).ToArray());
        }

        void Select(string name)
        {
            // Clearing first means only the named item is selected, whatever earlier steps left
            // selected.
            list.SelectedItems.Clear();
            Item(name).Selected = true;
        }

        [Fact]
        public void DroppedFilesAreStoredEncryptedAndListedAndAskBeforeReplacing()
        {
            // Sizes round up to whole kilobytes, and a folder has no size and the type "File
            // Folder".
            Assert.Equal(new[] { "a.txt;2 KB;", "c.txt;1 KB;", "docs;;File Folder" }, Rows());
            string stored = Tag("a.txt").SourceFileName;
            // The encrypted file is stored under a 40-character name, not under a.txt.
            Assert.Equal(40, Path.GetFileName(stored).Length);
            // The bytes on disk differ from the plain text, yet decrypting them gives the original
            // back.
            Assert.NotEqual(new string('a', 1500), File.ReadAllText(stored));
            Assert.Equal(new string('a', 1500), Stored("a.txt"));

            File.WriteAllText(Path.Combine(source, "a.txt"), "new a");
            File.WriteAllText(Path.Combine(source, "c.txt"), "new c");
            // Button3 declines the replacement, so the stored a.txt keeps its 1500 a's.
            Func<string> asked = Answer("Button3");
            Drop(Files("a.txt"), null);
            Assert.Equal("A file with the same name [a.txt] already exists. Replace?", asked());
            Assert.Equal(new string('a', 1500), Stored("a.txt"));

            // Button2 is the "Yes to all" answer: only a.txt prompts, c.txt is then replaced
            // without a second message, and no rows are added.
            asked = Answer("Button2");
            Drop(Files("a.txt", "c.txt"), null);
            Assert.Equal("A file with the same name [a.txt] already exists. Replace?", asked());
            Assert.Equal("new a", Stored("a.txt"));
            Assert.Equal("new c", Stored("c.txt"));
            Assert.Equal(3, list.Items.Count);

            // A file held open by another program is not stored, and not listed.
            File.WriteAllText(Path.Combine(source, "held.txt"), "held");
            // FileShare.None keeps the folder from reading the file during the drop.
            using (File.Open(Path.Combine(source, "held.txt"), FileMode.Open, FileAccess.Read, FileShare.None))
            {
                Drop(Files("held.txt"), null);
            }
            Assert.Equal(3, list.Items.Count);

            // A paste asks again after that "Yes to all".
            File.WriteAllText(Path.Combine(source, "a.txt"), "pasted a");
            Clipboard.SetDataObject(Files("a.txt"));
            asked = Answer("Button3");
            // No prompt from the earlier "Yes to all" carries over to the paste, so a.txt is asked
            // about again, and Button3 keeps "new a".
            Call(folder, "PasteItemsFromClipboard", "");
            Assert.Equal("A file with the same name [a.txt] already exists. Replace?", asked());
            Assert.Equal("new a", Stored("a.txt"));
        }

        [Fact]
        public void DoubleClickEntersAFolderAndUpReturns()
        {
            Select("docs");
            // Double-clicking a selected folder enters it: the path box shows its name, Up is
            // enabled, and only its contents are listed.
            Call(folder, "CryptoStorageViewList_DoubleClick", list, EventArgs.Empty);
            Assert.Equal("docs", Get<ToolStripTextBox>(folder, "MainMenuPathText").Text);
            Assert.True(Get<ToolStripMenuItem>(folder, "MainMenuViewUpItem").Enabled);
            Assert.Equal(new[] { "b.txt;1 KB;" }, Rows());
            Assert.Equal("b", Stored("b.txt"));
            File.WriteAllText(Path.Combine(source, "e.txt"), "e");
            // A drop onto a file row stores into the current folder docs, next to b.txt.
            Drop(Files("e.txt"), Item("b.txt"));
            Assert.Equal(new[] { "b.txt;1 KB;", "e.txt;1 KB;" }, Rows());

            // Up goes back to the root, which clears the path and disables Up; e.txt is not in the
            // root, so there are still 3 rows.
            Call(folder, "MainMenuViewUpItem_Click", null, null);
            Assert.Equal("", Get<ToolStripTextBox>(folder, "MainMenuPathText").Text);
            Assert.False(Get<ToolStripMenuItem>(folder, "MainMenuViewUpItem").Enabled);
            Assert.Equal(3, list.Items.Count);
        }

        [Fact]
        public void OpenedFileIsDecryptedToTempAndStoredBackWhenChanged()
        {
            Select("c.txt");
            DataObjectEx.DataObjectItem item = Tag("c.txt");
            // The temporary copy is named by the item's HashName plus the original extension.
            string temp = Path.Combine(folder.ezCryptoTempFolderPath, item.HashName + ".txt");
            // Mono cannot shell-open a document, so the launch after decrypting fails here.
            Assert.ThrowsAny<Exception>(() => Call(folder, "CryptoStorageViewList_DoubleClick", list, EventArgs.Empty));
            // Decryption finishes before the launch fails, so the temporary file already holds the
            // plain text.
            Assert.Equal("c", File.ReadAllText(temp));

            // The process is never started; together with the item it forms the entry the exit
            // handler looks up by the temporary path.
            Process process = new Process();
            process.StartInfo.FileName = temp;
            item.WriteTime = new FileInfo(temp).LastWriteTime;
            folder.TempOpenFileProcessMap[temp] = new MyProcessInfo { item = item, process = process };
            File.WriteAllText(temp, "changed c");
            // Moving the write time a minute past the recorded WriteTime makes the file count as
            // changed when the process exits.
            File.SetLastWriteTime(temp, DateTime.Now.AddMinutes(1));

            // Button1 accepts the update, so the edited text is encrypted back over the source
            // file.
            Func<string> asked = Answer("Button1");
            Call(folder, "myProcess_Exited", process, EventArgs.Empty);
            Assert.Equal("The file: c.txt has changed. Update the source file?", asked());
            Assert.Equal("changed c", Encoding.UTF8.GetString(folder.mCryptoSafe.DecryptFromDisk(item.SourceFileName).ToArray()));
            // After the exit handling, the temporary copy is deleted and its entry is removed from
            // the map.
            Assert.False(File.Exists(temp));
            Assert.Empty(folder.TempOpenFileProcessMap);
        }

        [Fact]
        public void RenameTakesANewNameAndRefusesOneInUse()
        {
            Func<string> asked = Answer("Button1");
            // "A.TXT" is refused because a.txt exists, so the name check ignores case.
            Call(folder, "CryptoStorageViewList_AfterLabelEdit", list, new LabelEditEventArgs(Item("c.txt").Index, "A.TXT"));
            Assert.StartsWith("Error: a file with the name you specified already exists.", asked());

            Call(folder, "CryptoStorageViewList_AfterLabelEdit", list, new LabelEditEventArgs(Item("c.txt").Index, "New.txt"));
            // The refresh is needed to see the renamed row, which is listed in lower case as
            // "new.txt".
            folder.RefreshCryptoView();
            Assert.Equal(new[] { "a.txt;2 KB;", "docs;;File Folder", "new.txt;1 KB;" }, Rows());
            Assert.Equal("c", Stored("new.txt"));
        }

        [Fact]
        public void DeleteRemovesAFileAndAfterItsPromptAFolder()
        {
            // The path is read before the delete, because the row and its Tag go away with it.
            string file = Tag("a.txt").SourceFileName;
            Select("a.txt");
            Func<string> asked = Answer("Button1");
            Call(folder, "MainMenuFileDeleteItem_Click", null, null);
            Assert.Equal("Are you sure you want to delete this item?", asked());
            Assert.False(File.Exists(file));
            // The storage list is keyed by the stored file's name, and it returns "" once the
            // entry is gone.
            Assert.Equal("", folder.mCryptoSafe.GetCryptoStorageFileName(Path.GetFileName(file)));

            DataObjectEx.DataObjectItem docs = Tag("docs");
            Select("docs");
            // A non-empty folder asks a second time, after the general confirmation.
            asked = Answer("Button1", "Button1");
            Call(folder, "MainMenuFileDeleteItem_Click", null, null);
            Assert.Equal("Are you sure you want to delete this item?|The folder 'docs' is not empty. Delete anyways?", asked());
            Assert.False(Directory.Exists(docs.SourceFileName));
            Assert.Equal("", folder.mCryptoSafe.GetCryptoStorageFileName(docs.HashName));
            Assert.Equal(new[] { "c.txt;1 KB;" }, Rows());

            // No for a subfolder keeps it and the folder that holds it.
            DropTree();
            Select("tree");
            // The answers are to confirm, yes for tree, then Button3 for sub, so sub stays and
            // tree stays with it.
            asked = Answer("Button1", "Button1", "Button3");
            Call(folder, "MainMenuFileDeleteItem_Click", null, null);
            Assert.Equal("Are you sure you want to delete this item?|The folder 'tree' is not empty. Delete anyways?|The folder 'sub' is not empty. Delete anyways?", asked());
            Assert.Equal(new[] { "c.txt;1 KB;", "tree;;File Folder" }, Rows());
        }

        [Fact]
        public void InternalDropCopiesIntoAFolderAndNamesACopyOfAnExistingName()
        {
            Select("a.txt");
            // GetSelectedItemsDataObject builds the same data object a drag out of the list would
            // carry, and dropping it on docs copies into docs.
            DataObjectEx dragged = (DataObjectEx)Call(folder, "GetSelectedItemsDataObject");
            Drop(dragged, Item("docs"));
            Select("a.txt");
            // A second copy of a.txt into docs is named "Copy of a.txt"; no Answer is armed here,
            // so no prompt is expected.
            Drop((DataObjectEx)Call(folder, "GetSelectedItemsDataObject"), Item("docs"));
            DropTree();
            Select("tree");
            Drop((DataObjectEx)Call(folder, "GetSelectedItemsDataObject"), Item("docs"));

            Select("docs");
            Call(folder, "CryptoStorageViewList_DoubleClick", list, EventArgs.Empty);
            Assert.Equal(new[] { "a.txt;2 KB;", "b.txt;1 KB;", "Copy of a.txt;2 KB;", "tree;;File Folder" }, Rows());
            Assert.Equal(new string('a', 1500), Stored("Copy of a.txt"));
        }

        [Fact]
        public void DataObjectGivesDescriptorsAndDecryptedContents()
        {
            Select("a.txt");
            DataObjectEx data = (DataObjectEx)Call(folder, "GetSelectedItemsDataObject");
            // The descriptor stream begins with a 4-byte count, followed by the descriptors.
            MemoryStream descriptors = (MemoryStream)data.GetData("FileGroupDescriptorW");
            descriptors.Position = 0;
            byte[] count = new byte[4];
            descriptors.Read(count, 0, 4);
            Assert.Equal(1, BitConverter.ToInt32(count, 0));
            DataObjectEx.FILEDESCRIPTOR fd = DataObjectEx.RetrieveFileDescriptor(descriptors);
            Assert.Equal("a.txt", fd.cFileName);
            // The size given is that of the plain text, 1500 bytes, not of the encrypted file.
            Assert.Equal(1500u, fd.nFileSizeLow);
            Assert.Equal(VirtualFolder.FILE_ATTRIBUTE_NORMAL, fd.dwFileAttributes);

            MemoryStream contents = (MemoryStream)data.GetData("FileContents");
            Assert.Equal(new string('a', 1500), Encoding.UTF8.GetString(contents.ToArray()));

            // The second descriptor of a group starts where the first one ends.
            Item("c.txt").Selected = true;
            descriptors = (MemoryStream)((DataObjectEx)Call(folder, "GetSelectedItemsDataObject")).GetData("FileGroupDescriptorW");
            // Position 4 skips the count, and each RetrieveFileDescriptor call leaves the stream
            // at the next descriptor; the order of the two is not fixed, so the names are sorted.
            descriptors.Position = 4;
            string first = DataObjectEx.RetrieveFileDescriptor(descriptors).cFileName;
            Assert.Equal(new[] { "a.txt", "c.txt" }, new[] { first, DataObjectEx.RetrieveFileDescriptor(descriptors).cFileName }.OrderBy(n => n));
        }

        [Fact]
        public void StorageListSurvivesSaveAndLoad()
        {
            string hash = Tag("a.txt").HashName;
            CryptoSafeData safe = folder.mCryptoSafe;
            safe.SaveCryptoStorageDataSet(folder.ezCryptoStorageFileNamePath);
            // The entry is removed only in memory, so loading the saved file has to bring it back
            // with its size.
            safe.RemoveCryptoStorageFileName(hash);
            safe.LoadCryptoStorageDataSet(folder.ezCryptoStorageFileNamePath);
            Assert.Equal("a.txt", safe.GetCryptoStorageFileName(hash));
            Assert.Equal(1500, safe.GetCryptoFileProperty(hash).FileSize);

            // A failed save leaves the list marked as changed.
            safe.RemoveCryptoStorageFileName(hash);
            // The target path runs through the list file as if it were a folder, so the save
            // fails.
            safe.SaveCryptoStorageDataSet(Path.Combine(folder.ezCryptoStorageFileNamePath, "not a folder", "CryptoStorage.xml"));
            Assert.True(safe.CryptoStorageDataSetChanged);

            // A list file that does not load is not overwritten.
            File.WriteAllText(folder.ezCryptoStorageFileNamePath, "damaged");
            safe.LoadCryptoStorageDataSet(folder.ezCryptoStorageFileNamePath);
            safe.SaveCryptoStorageDataSet(folder.ezCryptoStorageFileNamePath);
            Assert.Equal("damaged", File.ReadAllText(folder.ezCryptoStorageFileNamePath));
        }

        [Fact]
        public void DropAfterAnEmptyStorageListWasSavedAndLoaded()
        {
            CryptoSafeData safe = folder.mCryptoSafe;
            // The path is in a fresh temporary folder, so the first load finds no file there.
            string path = Path.Combine(TempDir(), "CryptoStorage.xml");
            safe.LoadCryptoStorageDataSet(path);
            safe.SaveCryptoStorageDataSet(path);
            safe.LoadCryptoStorageDataSet(path);

            File.WriteAllText(Path.Combine(source, "e.txt"), "e");
            Drop(Files("e.txt"), null);
            // After the empty list has been saved and reloaded, a dropped file is still recorded
            // under its hash.
            Assert.Equal("e.txt", safe.GetCryptoStorageFileName(Tag("e.txt").HashName));
        }

        [Fact]
        public void ReplacingAFolderAddsItsNewFileToTheExistingFolder()
        {
            File.WriteAllText(Path.Combine(source, "docs", "d.txt"), "d");
            // Button1 replaces the folder and then b.txt, while the new d.txt is added without a
            // prompt.
            Func<string> asked = Answer("Button1", "Button1");
            Drop(Files("docs"), null);
            Assert.Equal("A folder with the same name [docs] already exists. Replace?|A file with the same name [b.txt] already exists. Replace?", asked());
            // Replacing a folder doesn't add a second docs row at the root.
            Assert.Equal(new[] { "a.txt;2 KB;", "c.txt;1 KB;", "docs;;File Folder" }, Rows());

            Select("docs");
            Call(folder, "CryptoStorageViewList_DoubleClick", list, EventArgs.Empty);
            Assert.Equal(new[] { "b.txt;1 KB;", "d.txt;1 KB;" }, Rows());
            Assert.Equal("d", Stored("d.txt"));
        }

        [Fact]
        public void MenusOpenWithAnEmptyClipboardAndLeavePasteDisabled()
        {
            // With the clipboard empty, both menu handlers have to open without failing and leave
            // Paste disabled.
            Clipboard.Clear();
            Select("a.txt");
            Call(folder, "MyContextMenu_Opening", null, new CancelEventArgs());
            Assert.True(Get<ToolStripMenuItem>(folder, "copyToolStripMenuItem").Enabled);
            Assert.True(Get<ToolStripMenuItem>(folder, "deleteToolStripMenuItem").Enabled);
            Assert.False(Get<ToolStripMenuItem>(folder, "pasteToolStripMenuItem").Enabled);

            Call(folder, "MainMenuEditItem_DropDownOpening", null, EventArgs.Empty);
            Assert.True(Get<ToolStripMenuItem>(folder, "MainMenuEditCopyItem").Enabled);
            Assert.False(Get<ToolStripMenuItem>(folder, "MainMenuEditPasteItem").Enabled);
        }
    }
}
