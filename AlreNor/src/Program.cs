/*
 * Startup runs in a fixed order: the data folder is made, the language file is loaded if present,
 * and the safe is opened before anything else is built. If the safe does not open, Main returns
 * before any tray icon exists. Once it opens, one VirtualFolder object is built and the safe,
 * language and safe path are captured by every tray menu handler, so all wizards work on that same
 * in-memory safe. Each wizard that ends with OK writes the safe file at once. Only the Exit item
 * ends the message loop.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Utilities;

namespace AlreNor
{
    /// <summary>
    /// Starts the program: the five-hint setup on the first run or the hint login on later runs,
    /// then a tray icon whose menu opens the password wizard, the hint wizard and the virtual
    /// folder. The data folder is the first argument, else AlreNor in the application data folder.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();

            string dataPath = (args.Length > 0) ? args[0] : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AlreNor");
            Directory.CreateDirectory(dataPath);
            string safePath = Path.Combine(dataPath, "CryptoSafe.xml");
            string languagePath = Path.Combine(dataPath, "Language.xml");

            // A missing Language.xml leaves the MultiLanguage empty, and the program still starts.
            MultiLanguage language = new MultiLanguage();
            if (File.Exists(languagePath))
            {
                language.LoadXml(languagePath);
            }

            CryptoSafeData safe = new CryptoSafeData();
            safe.MultiLanguageData = language;
            // OpenSafe either creates the safe file or fills safe from it. False covers a
            // cancelled wizard, a cancelled login and a wrong password.
            if (!OpenSafe(safe, language, safePath))
            {
                return;
            }

            // This runs only after the safe is open, because it loads the storage list into that
            // safe.
            VirtualFolder folder = CreateVirtualFolder(safe, language, safePath);

            NotifyIcon trayIcon = new NotifyIcon();
            // The manifest name is the assembly's default namespace plus the folder path of the
            // embedded icon, so moving or renaming the file changes the string needed here.
            trayIcon.Icon = new Icon(typeof(Program).Assembly.GetManifestResourceStream("AlreNor.src.Resources.blank.ico"));
            trayIcon.Text = "AlreNor";
            trayIcon.ContextMenuStrip = new ContextMenuStrip();
            // Each click builds a fresh wizard. All of them share the captured safe.
            trayIcon.ContextMenuStrip.Items.Add("Passwords", null, (s, e) => PasswordWizard(safe, language, safePath));
            trayIcon.ContextMenuStrip.Items.Add("Hints", null, (s, e) => HintWizard(safe, language, safePath));
            trayIcon.ContextMenuStrip.Items.Add("Virtual Folder", null, (s, e) =>
            {
                // The folder is created once and shown again on every click, so its view is
                // refreshed each time it reappears.
                folder.Show();
                folder.RefreshCryptoView();
            });
            trayIcon.ContextMenuStrip.Items.Add("Exit", null, (s, e) =>
            {
                // The steps run in order: the folder is closed, the storage list and the safe are
                // saved, and the icon is hidden before the loop ends so no stale tray icon is left
                // behind.
                folder.bExit = true;
                folder.Close();
                safe.SaveCryptoStorageDataSet(folder.ezCryptoStorageFileNamePath);
                SaveSafe(safe, safePath);
                trayIcon.Visible = false;
                Application.Exit();
            });
            trayIcon.Visible = true;

            // No form is passed, so the loop runs until Application.Exit in the Exit handler.
            Application.Run();
        }

        /// <summary>
        /// Creates the safe with the hint wizard when it does not exist yet, else opens it with the
        /// passwords of the hints it shows. False means the program ends.
        /// </summary>
        static bool OpenSafe(CryptoSafeData safe, MultiLanguage language, string safePath)
        {
            if (!File.Exists(safePath))
            {
                // On a first run there is nothing to log in to, so the init-hints wizard fills the
                // empty safe in memory.
                EZWizard wizard = CreateWizard(safe, language, EZWizard.EZWizardType.EZWizardType_Init_Hints);
                if (wizard.ShowDialog() != DialogResult.OK)
                {
                    return false;
                }
                // Writing the file here means the next start takes the login branch below.
                SaveSafe(safe, safePath);
                return true;
            }

            ZenroLiaLogin login = new ZenroLiaLogin();
            // The challenge is read from the file before any password is given, and the login
            // shows it.
            login.Hints = safe.GetCryptoSafePasswordHints(safePath);
            if (login.ShowDialog() != DialogResult.OK)
            {
                return false;
            }
            // On a wrong password, LoadCurrentDataSet leaves CurrentDataSet null and does not
            // throw, so the null check below is the only test.
            safe.LoadCurrentDataSet(safePath, login.Password);
            if (safe.CurrentDataSet == null)
            {
                EZMessageBox.ShowMessage("The password does not match the hints.", "ZenroLia");
                return false;
            }
            return true;
        }

        /// <summary>
        /// The storage directory and its list file sit beside the safe file; the temp and icons
        /// folders inside the storage directory are created when missing.
        /// </summary>
        static VirtualFolder CreateVirtualFolder(CryptoSafeData safe, MultiLanguage language, string safePath)
        {
            // For a safe at C:\d\CryptoSafe.xml, this gives C:\d\CryptoStorage.xml,
            // C:\d\CryptoStorage\~~~TEMP~~~ and C:\d\CryptoStorage\~~~EXECICONS~~~.
            string dataPath = Path.GetDirectoryName(safePath);
            VirtualFolder folder = new VirtualFolder();
            folder.mCryptoSafe = safe;
            folder.MultiLanguageData = language;
            folder.ezApplicationPath = Application.StartupPath;
            folder.ezCryptoSafePath = safePath;
            folder.ezCryptoStorageFileNamePath = Path.Combine(dataPath, "CryptoStorage.xml");
            folder.ezCryptoStorageDirPath = Path.Combine(dataPath, "CryptoStorage");
            folder.ezCryptoTempFolderPath = Path.Combine(folder.ezCryptoStorageDirPath, "~~~TEMP~~~");
            folder.ezCryptoExecIconsFolderPath = Path.Combine(folder.ezCryptoStorageDirPath, "~~~EXECICONS~~~");
            Directory.CreateDirectory(folder.ezCryptoTempFolderPath);
            Directory.CreateDirectory(folder.ezCryptoExecIconsFolderPath);

            // The storage list is loaded only after all paths are set, and it uses the same file
            // name that the Exit handler saves to.
            safe.LoadCryptoStorageDataSet(folder.ezCryptoStorageFileNamePath);
            return folder;
        }

        static void SaveSafe(CryptoSafeData safe, string safePath)
        {
            // A failed save returns false instead of throwing, as with a path under a file. The
            // user is told, and the caller goes on with the safe still in memory.
            if (!safe.SaveDataSet(safePath))
            {
                EZMessageBox.ShowMessage("The safe could not be saved.", "ZenroLia");
            }
        }

        /// <summary>
        /// These are the settings every wizard type needs. Callers set any extras, such as
        /// LocationListItemMap, before ShowDialog.
        /// </summary>
        static EZWizard CreateWizard(CryptoSafeData safe, MultiLanguage language, EZWizard.EZWizardType type)
        {
            EZWizard wizard = new EZWizard();
            wizard.MultiLanguageData = language;
            wizard.mCryptoSafe = safe;
            wizard.WizardType = type;
            return wizard;
        }

        static void PasswordWizard(CryptoSafeData safe, MultiLanguage language, string safePath)
        {
            EZWizard wizard = CreateWizard(safe, language, EZWizard.EZWizardType.EZWizardType_Password);
            // The map is keyed by location name, and the wizard lists and edits its items.
            wizard.LocationListItemMap = safe.LocationPasswordList();
            if (wizard.ShowDialog() != DialogResult.OK)
            {
                return;
            }

            // An id with no case here changes nothing, but the safe is still saved below.
            switch (wizard.SelectedFunctionId)
            {
                case "AddNewPassword":
                    safe.AddLocation(wizard.theLocationName, wizard.theLocationPassword, wizard.theLocationId,
                        wizard.theLocationNote1, wizard.theLocationNote2, wizard.theLocationRemarks);
                    break;
                case "ModifyPassword":
                    // The wizard edits the map's item in place.
                    LocationListItem item = (LocationListItem)wizard.LocationListItemMap[wizard.theLocationName];
                    // The fields are read from the edited item, not from the wizard's theLocation
                    // fields. Only the name is used to find the item.
                    safe.ModifyLocation(item.Location, item.Password, item.Id, item.Note1, item.Note2, item.Remarks);
                    break;
                case "RemovePassword":
                    safe.RemoveLocation(wizard.theLocationName);
                    break;
            }
            // Any wizard that ends with OK leads to a save, whatever function was chosen.
            SaveSafe(safe, safePath);
        }

        static void HintWizard(CryptoSafeData safe, MultiLanguage language, string safePath)
        {
            // The wizard adds and removes hints in the safe itself.
            EZWizard wizard = CreateWizard(safe, language, EZWizard.EZWizardType.EZWizardType_Hint);
            // A save happens only when the wizard ends with OK.
            if (wizard.ShowDialog() == DialogResult.OK)
            {
                SaveSafe(safe, safePath);
            }
        }
    }
}
