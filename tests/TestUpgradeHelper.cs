using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NUnit.Framework;
using NUnit;


namespace InstallUpgradeHelper
{
    [TestFixture]
    public class TestUpgradeHelper
    {
        #region Private class variables

        private UpgradeHelper _instance;
        private SqlDatabaseHelperMock _sqlHelperMock;
        private string _oldFolderPath;
        private string _newFolderPath;
        private string _oldSqlBackupPath;
        private string _newSqlBackupPath;
        private string _legacyDBDataFolder;
        private string _newDBDataFolder;

        /// <summary>
        /// Extends SqlDatabaseHelper so we can mock up methods.
        /// </summary>
        private class SqlDatabaseHelperMock: SqlDatabaseHelper
        {
            public string GetSqlBackupFolderParamServerInstance;
            public string GetSqlBackupFolderResult;
            public string GetSqlDataFolderParamServerInstance;
            public string GetSqlDataFolderResult;

            // Override
            public override string GetSQLBackupFolderPath(string serverInstance)
            {
                GetSqlBackupFolderParamServerInstance = serverInstance;
                return GetSqlBackupFolderResult;
            }

            // Override
            public override string GetSqlDataFolder(string serverInstance)
            {
                GetSqlDataFolderParamServerInstance = serverInstance;
                return GetSqlDataFolderResult;
            }
        }

        #endregion   // Private class variables
        
        #region Unit Tests

        /// <summary>
        /// Sets up everything before each test method.
        /// </summary>
        [SetUp]
        public void SetUp()
        {
            // Get temp directory
            _oldFolderPath = Path.Combine(Path.GetTempPath(), "TestOldIniFileFolder");
            _newFolderPath = Path.Combine(Path.GetTempPath(), "TestNewIniFileFolder");
            _oldSqlBackupPath = Path.Combine(Path.GetTempPath(), "TestOldBackupSqlFolder");
            _newSqlBackupPath = Path.Combine(Path.GetTempPath(), "TestNewBackupSqlFolder");
            _legacyDBDataFolder = Path.Combine(Path.GetTempPath(), "TestLegacyDBDataFolder");
            _newDBDataFolder = Path.Combine(Path.GetTempPath(), "TestNewDBDataFolder");

            // Print temp paths to console
            Console.Out.WriteLine(_oldFolderPath);
            Console.Out.WriteLine(_newFolderPath);
            Console.Out.WriteLine(_oldSqlBackupPath);
            Console.Out.WriteLine(_newSqlBackupPath);
            Console.Out.WriteLine(_legacyDBDataFolder);
            Console.Out.WriteLine(_newDBDataFolder);

            // Create temp folders
            if (Directory.Exists(_oldFolderPath))
            {
                Directory.Delete(_oldFolderPath, true);
            }
            if (Directory.Exists(_newFolderPath))
            {
                Directory.Delete(_newFolderPath, true);
            }
            if (Directory.Exists(_oldSqlBackupPath))
            {
                Directory.Delete(_oldSqlBackupPath, true);
            }
            if (Directory.Exists(_newSqlBackupPath))
            {
                Directory.Delete(_newSqlBackupPath, true);
            }
            if (Directory.Exists(_legacyDBDataFolder))
            {
                Directory.Delete(_legacyDBDataFolder, true);
            }
            if (Directory.Exists(_newDBDataFolder))
            {
                Directory.Delete(_newDBDataFolder, true);
            }
            Directory.CreateDirectory(_oldFolderPath);
            Directory.CreateDirectory(_newFolderPath);
            Directory.CreateDirectory(_oldSqlBackupPath);
            Directory.CreateDirectory(_newSqlBackupPath);
            Directory.CreateDirectory(_legacyDBDataFolder);
            Directory.CreateDirectory(_newDBDataFolder);

            // Create UpgradeHelper
            _sqlHelperMock = new SqlDatabaseHelperMock();
            _instance = new UpgradeHelper(_sqlHelperMock);
        }

        /// <summary>
        /// Tests UpgradeIniFiles for an easytrax database.
        /// </summary>
        [Test]
        public void TestUpgradeIniEasyTrax()
        {
            // ---------- Setup Files ----------

            // Non ini files
            File.Create(Path.Combine(_oldFolderPath, "RandomFile.exe")).Close();
            File.Create(Path.Combine(_oldFolderPath, "RandomFile.dll")).Close();
            File.Create(Path.Combine(_oldFolderPath, "RandomFile")).Close();
            File.Create(Path.Combine(_oldFolderPath, "RandomFile.txt")).Close();
            File.Create(Path.Combine(_oldFolderPath, "RandomFile.ini")).Close();

            // Create Database.ini and write its contents
            using (FileStream fs = File.Create(Path.Combine(_oldFolderPath, "Database.ini")))
            {
                fs.Write(new byte[] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09 }, 0, 9);
            }
            using (StreamWriter writer = new StreamWriter(Path.Combine(_oldFolderPath, "Database.ini")))
            {
                var contents = "[ado]" + Environment.NewLine +
                    "servername=(local)\\ATSII";
                writer.Write(contents);
            }

            // Create PressTool.ini
            File.Create(Path.Combine(_oldFolderPath, "PressTool.ini")).Close();

            // Setup New folder files
            File.Create(Path.Combine(_newFolderPath, "SomeOtherFile.log")).Close();
            File.Create(Path.Combine(_newFolderPath, "Database.ini")).Close();


            // ---------- Validate Initial Run ----------
            Assert.AreEqual(7, Directory.GetFiles(_oldFolderPath).Length);
            Assert.AreEqual(2, Directory.GetFiles(_newFolderPath).Length);


            // ---------- Call Upgrade ----------
            Assert.IsTrue(_instance.UpgradeIniFilesForPath(_oldFolderPath, _newFolderPath, true));


            // ---------- Validate Old Folder Contents ----------
            var oldFiles = new List<String>(Directory.GetFiles(_oldFolderPath));
            Assert.AreEqual(4, oldFiles.Count);
            Assert.IsTrue(oldFiles.Contains(Path.Combine(_oldFolderPath, "RandomFile.exe")));
            Assert.IsTrue(oldFiles.Contains(Path.Combine(_oldFolderPath, "RandomFile.dll")));
            Assert.IsTrue(oldFiles.Contains(Path.Combine(_oldFolderPath, "RandomFile")));
            Assert.IsTrue(oldFiles.Contains(Path.Combine(_oldFolderPath, "RandomFile.txt")));
            

            // ---------- Validate New Folder Contents ----------
            var newFiles = new List<String>(Directory.GetFiles(_newFolderPath));
            Assert.AreEqual(4, newFiles.Count);
            Assert.IsTrue(newFiles.Contains(Path.Combine(_newFolderPath, "SomeOtherFile.log")));
            Assert.IsTrue(newFiles.Contains(Path.Combine(_newFolderPath, "Database.ini")));
            string databaseIni = "[ado]" + Environment.NewLine +
                "servername=(local)\\CTX";
            string databaseIniNew;
            using (StreamReader reader = new StreamReader(Path.Combine(_newFolderPath, "Database.ini")))
            {
                databaseIniNew = reader.ReadToEnd();
            }
            Assert.AreEqual(databaseIni, databaseIniNew);
            Assert.IsTrue(newFiles.Contains(Path.Combine(_newFolderPath, "RandomFile.ini")));
            Assert.IsTrue(newFiles.Contains(Path.Combine(_newFolderPath, "PressTool.ini")));

            // Validate PressTool.ini has Calibration value for Spacing
            Assert.IsTrue(SimpleIni.IniHasValue("measurement", "CalibrationSpaceType", Path.Combine(_newFolderPath, "PressTool.ini")));
            Assert.AreEqual("0", SimpleIni.IniReadValue("measurement", "CalibrationSpaceType", Path.Combine(_newFolderPath, "PressTool.ini")));
        }

        /// <summary>
        /// Tests UpgradeIniFiles for an intellitrax database.
        /// </summary>
        [Test]
        public void TestUpgradeIniIntelliTrax()
        {
            // ---------- Setup Files ----------

            // Non ini files
            File.Create(Path.Combine(_oldFolderPath, "RandomFile.exe")).Close();
            File.Create(Path.Combine(_oldFolderPath, "RandomFile.dll")).Close();
            File.Create(Path.Combine(_oldFolderPath, "RandomFile")).Close();
            File.Create(Path.Combine(_oldFolderPath, "RandomFile.txt")).Close();
            File.Create(Path.Combine(_oldFolderPath, "RandomFile.ini")).Close();

            // Create Database.ini and write its contents
            using (FileStream fs = File.Create(Path.Combine(_oldFolderPath, "Database.ini")))
            {
                fs.Write(new byte[] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09 }, 0, 9);
            }
            using (StreamWriter writer = new StreamWriter(Path.Combine(_oldFolderPath, "Database.ini")))
            {
                var contents = "[ado]" + Environment.NewLine +
                    "servername=(local)\\ATSII";
                writer.Write(contents);
            }

            // Create PressTool.ini
            File.Create(Path.Combine(_oldFolderPath, "PressTool.ini")).Close();

            // Setup New folder files
            File.Create(Path.Combine(_newFolderPath, "SomeOtherFile.log")).Close();
            File.Create(Path.Combine(_newFolderPath, "Database.ini")).Close();


            // ---------- Validate Initial Run ----------
            Assert.AreEqual(7, Directory.GetFiles(_oldFolderPath).Length);
            Assert.AreEqual(2, Directory.GetFiles(_newFolderPath).Length);


            // ---------- Call Upgrade ----------
            Assert.IsTrue(_instance.UpgradeIniFilesForPath(_oldFolderPath, _newFolderPath, false));


            // ---------- Validate Old Folder Contents ----------
            var oldFiles = new List<String>(Directory.GetFiles(_oldFolderPath));
            Assert.AreEqual(4, oldFiles.Count);
            Assert.IsTrue(oldFiles.Contains(Path.Combine(_oldFolderPath, "RandomFile.exe")));
            Assert.IsTrue(oldFiles.Contains(Path.Combine(_oldFolderPath, "RandomFile.dll")));
            Assert.IsTrue(oldFiles.Contains(Path.Combine(_oldFolderPath, "RandomFile")));
            Assert.IsTrue(oldFiles.Contains(Path.Combine(_oldFolderPath, "RandomFile.txt")));


            // ---------- Validate New Folder Contents ----------
            var newFiles = new List<String>(Directory.GetFiles(_newFolderPath));
            Assert.AreEqual(4, newFiles.Count);
            Assert.IsTrue(newFiles.Contains(Path.Combine(_newFolderPath, "SomeOtherFile.log")));
            Assert.IsTrue(newFiles.Contains(Path.Combine(_newFolderPath, "Database.ini")));
            string databaseIni = "[ado]" + Environment.NewLine +
                "servername=(local)\\ATSII";
            string databaseIniNew;
            using (StreamReader reader = new StreamReader(Path.Combine(_newFolderPath, "Database.ini")))
            {
                databaseIniNew = reader.ReadToEnd();
            }
            Assert.AreEqual(databaseIni, databaseIniNew);
            Assert.IsTrue(newFiles.Contains(Path.Combine(_newFolderPath, "RandomFile.ini")));
            Assert.IsTrue(newFiles.Contains(Path.Combine(_newFolderPath, "PressTool.ini")));

            // Validate PressTool.ini has no Calibration value for Spacing
            Assert.IsFalse(SimpleIni.IniHasValue("measurement", "CalibrationSpaceType", Path.Combine(_newFolderPath, "PressTool.ini")));
        }
        

        /// <summary>
        /// Tests UpgradeIniFilesForPath for old folder that doesn't exist.
        /// </summary>
        [Test]
        public void TestUpgradeIniNoOldFolder()
        {
            Assert.IsTrue(_instance.UpgradeIniFilesForPath("I don't exist", _newFolderPath, true));
        }

        /// <summary>
        /// Tests UpgradeIniFilesForPath for new folder that doesn't exist.
        /// </summary>
        [Test]
        public void TestUpgradeIniNoNewFolder()
        {
            Assert.IsFalse(_instance.UpgradeIniFilesForPath(_oldFolderPath, "I don't exist", true));
        }


        
        /// <summary>
        /// Tests UpgradeDBBackupFiles for old folder that doesn't exist.
        /// </summary>
        [Test]
        public void TestUpgradeDBBackupFilesLegacyFolderDoesntExist()
        {
            Assert.IsTrue(_instance.UpgradeDBBackupFiles("I don't exist", "CTX"));
        }

        /// <summary>
        /// Tests UpgradeDBBackupFiles for error getting SQL New Backup Path.
        /// </summary>
        [Test]
        public void TestUpgradeDBBackupFilesErrorGettingSQLBackupPath()
        {
            _sqlHelperMock.GetSqlBackupFolderResult = String.Empty;    // simulate error
            Assert.IsFalse(_instance.UpgradeDBBackupFiles(_oldSqlBackupPath, "CTXXXXX"));
            Assert.AreEqual("CTXXXXX", _sqlHelperMock.GetSqlBackupFolderParamServerInstance);
        }

        /// <summary>
        /// Tests UpgradeDBBackupFiles
        /// </summary>
        [Test]
        public void TestUpgradeDBBackupFiles()
        {
            // ---------- Setup Files ----------

            // Legacy .bak files
            File.Create(Path.Combine(_oldSqlBackupPath, "RandomFile.exe")).Close();
            File.Create(Path.Combine(_oldSqlBackupPath, "RandomFile.dll")).Close();
            File.Create(Path.Combine(_oldSqlBackupPath, "RandomFile")).Close();
            File.Create(Path.Combine(_oldSqlBackupPath, "DefaultDatabase.bak")).Close();
            File.Create(Path.Combine(_oldSqlBackupPath, "Backup1.bak")).Close();
            using (FileStream fs = File.Create(Path.Combine(_oldSqlBackupPath, "Backup2.bak")))
            {
                fs.Write(new byte[] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09 }, 0, 9);
            }

            // New .bak files
            File.Create(Path.Combine(_newSqlBackupPath, "SomeOtherFile.log")).Close();
            File.Create(Path.Combine(_newSqlBackupPath, "Backup2.bak")).Close();
            File.Create(Path.Combine(_newSqlBackupPath, "Backup3.bak")).Close();


            // ---------- Validate Initial Run ----------
            Assert.AreEqual(6, Directory.GetFiles(_oldSqlBackupPath).Length);
            Assert.AreEqual(3, Directory.GetFiles(_newSqlBackupPath).Length);


            // ---------- Call Upgrade ----------
            _sqlHelperMock.GetSqlBackupFolderResult = _newSqlBackupPath;

            Assert.IsTrue(_instance.UpgradeDBBackupFiles(_oldSqlBackupPath, "CTX"));
            Assert.AreEqual("CTX", _sqlHelperMock.GetSqlBackupFolderParamServerInstance);


            // ---------- Validate Old Folder Contents ----------
            var oldFiles = new List<String>(Directory.GetFiles(_oldSqlBackupPath));
            Assert.AreEqual(5, oldFiles.Count);
            Assert.IsTrue(oldFiles.Contains(Path.Combine(_oldSqlBackupPath, "RandomFile.exe")));
            Assert.IsTrue(oldFiles.Contains(Path.Combine(_oldSqlBackupPath, "RandomFile.dll")));
            Assert.IsTrue(oldFiles.Contains(Path.Combine(_oldSqlBackupPath, "RandomFile")));
            Assert.IsTrue(oldFiles.Contains(Path.Combine(_oldSqlBackupPath, "DefaultDatabase.bak")));
            Assert.IsTrue(oldFiles.Contains(Path.Combine(_oldSqlBackupPath, "Backup2.bak")));


            // ---------- Validate New Folder Contents ----------
            var newFiles = new List<String>(Directory.GetFiles(_newSqlBackupPath));
            Assert.AreEqual(4, newFiles.Count);
            Assert.IsTrue(newFiles.Contains(Path.Combine(_newSqlBackupPath, "SomeOtherFile.log")));
            Assert.IsTrue(newFiles.Contains(Path.Combine(_newSqlBackupPath, "Backup1.bak")));
            Assert.IsTrue(newFiles.Contains(Path.Combine(_newSqlBackupPath, "Backup2.bak")));
            Assert.AreEqual(0, new FileInfo(Path.Combine(_newSqlBackupPath, "Backup2.bak")).Length);
            Assert.IsTrue(newFiles.Contains(Path.Combine(_newSqlBackupPath, "Backup3.bak")));
        }



        /// <summary>
        /// Tests UpgradeDB
        /// </summary>
        [Test]
        public void TestUpgradeDB()
        {
            // Create Legacy Database Files
            File.Create(Path.Combine(_legacyDBDataFolder, "RandomFile.bleh")).Close();
            File.Create(Path.Combine(_legacyDBDataFolder, "ATSII_Data.mdf")).Close();
            File.Create(Path.Combine(_legacyDBDataFolder, "ATSII_log.LDF")).Close();
            
            // Set new data folder
            _sqlHelperMock.GetSqlDataFolderResult = _newDBDataFolder;
            
            // Call Upgrade DB
            Assert.IsTrue(_instance.UpgradeDB(_legacyDBDataFolder, "ATSII", "CTX"));
            
            // Validate Legacy folder contents
            var oldFiles = new List<String>(Directory.GetFiles(_legacyDBDataFolder));
            Assert.AreEqual(4, oldFiles.Count);
            Assert.IsTrue(oldFiles.Contains(Path.Combine(_legacyDBDataFolder, "ATSII_Data.mdf")));
            Assert.IsTrue(oldFiles.Contains(Path.Combine(_legacyDBDataFolder, "ATSII_log.LDF")));
            Assert.IsTrue(oldFiles.Contains(Path.Combine(_legacyDBDataFolder, "RandomFile.bleh")));
            Assert.IsTrue(oldFiles.Contains(Path.Combine(_legacyDBDataFolder, "CTX_UPGRADED")));

            // Validate New folder contents
            var newFiles = new List<String>(Directory.GetFiles(_newDBDataFolder));
            Assert.AreEqual(2, newFiles.Count);
            Assert.IsTrue(newFiles.Contains(Path.Combine(_newDBDataFolder, "ATSII_Data.mdf")));
            Assert.IsTrue(newFiles.Contains(Path.Combine(_newDBDataFolder, "ATSII_log.LDF")));

            // Validate SQL Info
            Assert.AreEqual("CTX", _sqlHelperMock.GetSqlDataFolderParamServerInstance);
        }

        /// <summary>
        /// Tests UpgradeDB
        /// </summary>
        [Test]
        public void TestUpgradeDBITX()
        {
            // Create Legacy Database Files
            File.Create(Path.Combine(_legacyDBDataFolder, "RandomFile.bleh")).Close();
            File.Create(Path.Combine(_legacyDBDataFolder, "ATSII_Data.mdf")).Close();
            File.Create(Path.Combine(_legacyDBDataFolder, "ATSII_log.LDF")).Close();

            // Set new data folder
            _sqlHelperMock.GetSqlDataFolderResult = _newDBDataFolder;

            // Call Upgrade DB
            Assert.IsTrue(_instance.UpgradeDB(_legacyDBDataFolder, "ATSII", "ITX"));

            // Validate Legacy folder contents
            var oldFiles = new List<String>(Directory.GetFiles(_legacyDBDataFolder));
            Assert.AreEqual(4, oldFiles.Count);
            Assert.IsTrue(oldFiles.Contains(Path.Combine(_legacyDBDataFolder, "ATSII_Data.mdf")));
            Assert.IsTrue(oldFiles.Contains(Path.Combine(_legacyDBDataFolder, "ATSII_log.LDF")));
            Assert.IsTrue(oldFiles.Contains(Path.Combine(_legacyDBDataFolder, "RandomFile.bleh")));
            Assert.IsTrue(oldFiles.Contains(Path.Combine(_legacyDBDataFolder, "UPGRADED")));

            // Validate New folder contents
            var newFiles = new List<String>(Directory.GetFiles(_newDBDataFolder));
            Assert.AreEqual(2, newFiles.Count);
            Assert.IsTrue(newFiles.Contains(Path.Combine(_newDBDataFolder, "ATSII_Data.mdf")));
            Assert.IsTrue(newFiles.Contains(Path.Combine(_newDBDataFolder, "ATSII_log.LDF")));

            // Validate SQL Info
            Assert.AreEqual("ITX", _sqlHelperMock.GetSqlDataFolderParamServerInstance);
        }

        /// <summary>
        /// Tests UpgradeDB correctly handles legacy database files being in new location already.
        /// </summary>
        [Test]
        public void TestUpgradeDBFilesAlreadyInNewLocation()
        {
            // Create Legacy Database Files
            File.Create(Path.Combine(_legacyDBDataFolder, "RandomFile.bleh")).Close();
            File.Create(Path.Combine(_legacyDBDataFolder, "ATSII_Data.mdf")).Close();
            File.Create(Path.Combine(_legacyDBDataFolder, "ATSII_log.LDF")).Close();

            // Create New Database Files (simulates it being already there)
            File.Create(Path.Combine(_newDBDataFolder, "ATSII_Data.mdf")).Close();
            File.Create(Path.Combine(_newDBDataFolder, "ATSII_log.LDF")).Close();

            // Set new data folder
            _sqlHelperMock.GetSqlDataFolderResult = _newDBDataFolder;

            // Call Upgrade DB
            Assert.IsTrue(_instance.UpgradeDB(_legacyDBDataFolder, "ATSII", "CTX"));

            // Validate Legacy folder contents
            var oldFiles = new List<String>(Directory.GetFiles(_legacyDBDataFolder));
            Assert.AreEqual(4, oldFiles.Count);
            Assert.IsTrue(oldFiles.Contains(Path.Combine(_legacyDBDataFolder, "ATSII_Data.mdf")));
            Assert.IsTrue(oldFiles.Contains(Path.Combine(_legacyDBDataFolder, "ATSII_log.LDF")));
            Assert.IsTrue(oldFiles.Contains(Path.Combine(_legacyDBDataFolder, "RandomFile.bleh")));
            Assert.IsTrue(oldFiles.Contains(Path.Combine(_legacyDBDataFolder, "CTX_UPGRADED")));

            // Validate New folder contents
            var newFiles = new List<String>(Directory.GetFiles(_newDBDataFolder));
            Assert.AreEqual(2, newFiles.Count);
            Assert.IsTrue(newFiles.Contains(Path.Combine(_newDBDataFolder, "ATSII_Data.mdf")));
            Assert.IsTrue(newFiles.Contains(Path.Combine(_newDBDataFolder, "ATSII_log.LDF")));

            // Validate SQL Info
            Assert.AreEqual("CTX", _sqlHelperMock.GetSqlDataFolderParamServerInstance);
        }

        /// <summary>
        /// Tests UpgradeDB correctly skips a legacy folder that has already been upgraded.
        /// </summary>
        [Test]
        public void TestUpgradeDBLegacyFolderAlreadyUpgraded()
        {
            // Create Legacy Database Files
            File.Create(Path.Combine(_legacyDBDataFolder, "ATSII_Data.mdf")).Close();
            File.Create(Path.Combine(_legacyDBDataFolder, "ATSII_log.LDF")).Close();
            File.Create(Path.Combine(_legacyDBDataFolder, "CTX_UPGRADED")).Close();

            // Set new data folder
            _sqlHelperMock.GetSqlDataFolderResult = _newDBDataFolder;

            // Call Upgrade DB
            Assert.IsTrue(_instance.UpgradeDB(_legacyDBDataFolder, "ATSII", "CTX"));

            // Validate Legacy folder contents
            var oldFiles = new List<String>(Directory.GetFiles(_legacyDBDataFolder));
            Assert.AreEqual(3, oldFiles.Count);
            Assert.IsTrue(oldFiles.Contains(Path.Combine(_legacyDBDataFolder, "ATSII_Data.mdf")));
            Assert.IsTrue(oldFiles.Contains(Path.Combine(_legacyDBDataFolder, "ATSII_log.LDF")));
            Assert.IsTrue(oldFiles.Contains(Path.Combine(_legacyDBDataFolder, "CTX_UPGRADED")));

            // Validate New folder contents
            var newFiles = new List<String>(Directory.GetFiles(_newDBDataFolder));
            Assert.AreEqual(0, newFiles.Count);

            // Validate SQL Info
            Assert.AreEqual("CTX", _sqlHelperMock.GetSqlDataFolderParamServerInstance);
        }

        /// <summary>
        /// Tests UpgradeDB legacy database folder has no legacy files.
        /// </summary>
        [Test]
        public void TestUpgradeDBNoLegacyFiles()
        {
            // Create Legacy non-database files
            File.Create(Path.Combine(_legacyDBDataFolder, "something.blah")).Close();
            File.Create(Path.Combine(_legacyDBDataFolder, "somethine else.bleh")).Close();

            // Set new data folder
            _sqlHelperMock.GetSqlDataFolderResult = _newDBDataFolder;

            // Call Upgrade DB
            Assert.IsTrue(_instance.UpgradeDB(_legacyDBDataFolder, "ATSII", "CTX"));

            // Validate Legacy folder contents
            var oldFiles = new List<String>(Directory.GetFiles(_legacyDBDataFolder));
            Assert.AreEqual(2, oldFiles.Count);
            Assert.IsTrue(oldFiles.Contains(Path.Combine(_legacyDBDataFolder, "something.blah")));
            Assert.IsTrue(oldFiles.Contains(Path.Combine(_legacyDBDataFolder, "somethine else.bleh")));

            // Validate New folder contents
            var newFiles = new List<String>(Directory.GetFiles(_newDBDataFolder));
            Assert.AreEqual(0, newFiles.Count);

            // Validate SQL Info
            Assert.AreEqual("CTX", _sqlHelperMock.GetSqlDataFolderParamServerInstance);
        }

        /// <summary>
        /// Tests UpgradeDB fails to copy legacy database files.
        /// This simulates the scenario where SQL is still installing.  So, it only erases the files
        /// from the legacy database folder if it's able to copy them to the new location.
        /// This is the same as the tests for the backup files being handled similarly.
        /// </summary>
        [Test]
        public void TestUpgradeDBFailedToCopyFiles()
        {
            // Create Legacy Database Files
            FileStream fs = File.Create(Path.Combine(_legacyDBDataFolder, "ATSII_Data.mdf"));
            FileStream fs2 = File.Create(Path.Combine(_legacyDBDataFolder, "ATSII_log.LDF"));

            // Set new data folder
            _sqlHelperMock.GetSqlDataFolderResult = _newDBDataFolder;
            
            // Call Upgrade DB
            Assert.IsTrue(_instance.UpgradeDB(_legacyDBDataFolder, "ATSII", "CTX"));
            
            // Validate Legacy folder contents
            var oldFiles = new List<String>(Directory.GetFiles(_legacyDBDataFolder));
            Assert.AreEqual(2, oldFiles.Count);
            Assert.IsTrue(oldFiles.Contains(Path.Combine(_legacyDBDataFolder, "ATSII_Data.mdf")));
            Assert.IsTrue(oldFiles.Contains(Path.Combine(_legacyDBDataFolder, "ATSII_log.LDF")));
            
            // Validate New folder contents
            var newFiles = new List<String>(Directory.GetFiles(_newDBDataFolder));
            Assert.AreEqual(0, newFiles.Count);
            
            // Validate SQL Info
            Assert.AreEqual("CTX", _sqlHelperMock.GetSqlDataFolderParamServerInstance);
        
            // Close streams
            fs.Close();
            fs2.Close();
        }

        /// <summary>
        /// Tests UpgradeDB for missing log file.
        /// </summary>
        [Test]
        public void TestUpgradeDBMissingLDFFile()
        {
            // Create Legacy Files
            File.Create(Path.Combine(_legacyDBDataFolder, "ATSII_Data.mdf")).Close();
            File.Create(Path.Combine(_legacyDBDataFolder, "not the right log file.LDF")).Close();

            // Set new data folder
            _sqlHelperMock.GetSqlDataFolderResult = _newDBDataFolder;

            // Call Upgrade DB
            Assert.IsTrue(_instance.UpgradeDB(_legacyDBDataFolder, "ATSII", "CTX"));

            // Validate Legacy folder contents
            var oldFiles = new List<String>(Directory.GetFiles(_legacyDBDataFolder));
            Assert.AreEqual(2, oldFiles.Count);
            Assert.IsTrue(oldFiles.Contains(Path.Combine(_legacyDBDataFolder, "ATSII_Data.mdf")));
            Assert.IsTrue(oldFiles.Contains(Path.Combine(_legacyDBDataFolder, "not the right log file.LDF")));
            
            // Validate New folder contents
            var newFiles = new List<String>(Directory.GetFiles(_newDBDataFolder));
            Assert.AreEqual(0, newFiles.Count);
            
            // Validate SQL Info
            Assert.AreEqual("CTX", _sqlHelperMock.GetSqlDataFolderParamServerInstance);
        }

        /// <summary>
        /// Tests UpgradeDB for missing data file.
        /// </summary>
        [Test]
        public void TestUpgradeDBMissingMDFFile()
        {
            // Create Legacy Files
            File.Create(Path.Combine(_legacyDBDataFolder, "not the correct data file.mdf")).Close();
            File.Create(Path.Combine(_legacyDBDataFolder, "ATSII_log.LDF")).Close();

            // Set new data folder
            _sqlHelperMock.GetSqlDataFolderResult = _newDBDataFolder;

            // Call Upgrade DB
            Assert.IsTrue(_instance.UpgradeDB(_legacyDBDataFolder, "ATSII", "CTX"));

            // Validate Legacy folder contents
            var oldFiles = new List<String>(Directory.GetFiles(_legacyDBDataFolder));
            Assert.AreEqual(2, oldFiles.Count);
            Assert.IsTrue(oldFiles.Contains(Path.Combine(_legacyDBDataFolder, "not the correct data file.mdf")));
            Assert.IsTrue(oldFiles.Contains(Path.Combine(_legacyDBDataFolder, "ATSII_log.LDF")));

            // Validate New folder contents
            var newFiles = new List<String>(Directory.GetFiles(_newDBDataFolder));
            Assert.AreEqual(0, newFiles.Count);

            // Validate SQL Info
            Assert.AreEqual("CTX", _sqlHelperMock.GetSqlDataFolderParamServerInstance);
        }

        /// <summary>
        /// Tests UpgradeDB for error getting SQL Data Folder.
        /// </summary>
        [Test]
        public void TestUpgradeDBErrorGettingSQLDataFolder()
        {
            _sqlHelperMock.GetSqlDataFolderResult = String.Empty;    // simulate error
            Assert.IsFalse(_instance.UpgradeDB(_legacyDBDataFolder, "ATSII", "CTZ"));
            Assert.AreEqual("CTZ", _sqlHelperMock.GetSqlDataFolderParamServerInstance);
        }

        /// <summary>
        /// Tests UpgradeDB for legacy folder that doesn't exist.
        /// </summary>
        [Test]
        public void TestUpgradeDBLegacyDBDataFolderDoesntExist()
        {
            Assert.IsTrue(_instance.UpgradeDB("I don't exist", "ATSII", "CTX"));
        }


        /// <summary>
        /// Tests FindAndReplaceEnvironmentVariables with no environment variables.
        /// </summary>
        [Test]
        public void TestFindAndReplaceEnvironmentVariablesNone()
        {
            Assert.AreEqual(@"C:\My Folder\My Sub Folder\My File.txt", 
                _instance.FindAndReplaceEnvironmentVariables(@"C:\My Folder\My Sub Folder\My File.txt"));
        }

        /// <summary>
        /// Tests FindAndReplaceEnvironmentVariables with a variable at the begining.
        /// Note:  The reason for the OR in TestFindAndReplaceEnvironmentVariables* methods below
        /// is because it depends on the OS to what environment variables are set to, so we
        /// just allow it to match both.
        /// </summary>
        [Test]
        public void TestFindAndReplaceEnvironmentVariablesVariableAtBegin()
        {
            var result = _instance.FindAndReplaceEnvironmentVariables(@"%ProgramFiles%\My Sub Folder\My File.txt");
            Assert.IsTrue( result.Equals(@"C:\Program Files\My Sub Folder\My File.txt") || 
                result.Equals(@"C:\Program Files (x86)\My Sub Folder\My File.txt") );
        }

        /// <summary>
        /// Tests FindAndReplaceEnvironmentVariables with a variable at the end.
        /// </summary>
        [Test]
        public void TestFindAndReplaceEnvironmentVariablesVariableAtEnd()
        {
            Assert.AreEqual(@"Blah Blah\C:\ProgramData", 
                _instance.FindAndReplaceEnvironmentVariables(@"Blah Blah\%ProgramData%"));
        }

        /// <summary>
        /// Tests FindAndReplaceEnvironmentVariables when it's only a variable.
        /// </summary>
        [Test]
        public void TestFindAndReplaceEnvironmentVariablesOnlyVariable()
        {
            var result = _instance.FindAndReplaceEnvironmentVariables(@"%ProgramFiles%");
            Assert.IsTrue(result.Equals(@"C:\Program Files") || 
                result.Equals(@"C:\Program Files (x86)"));
        }

        /// <summary>
        /// Tests FindAndReplaceEnvironmentVariables with multiple variables.
        /// </summary>
        [Test]
        public void TestFindAndReplaceEnvironmentVariablesMultiple()
        {
            var result = _instance.FindAndReplaceEnvironmentVariables(@"%ProgramFiles%;%ProgramData%");
            Assert.IsTrue(result.Equals(@"C:\Program Files;C:\ProgramData") || 
                result.Equals(@"C:\Program Files (x86);C:\ProgramData"));
        }

        /// <summary>
        /// Tests FindAndReplaceEnvironmentVariables with a string with an odd # of % (such
        /// as Hand Press).
        /// </summary>
        [Test]
        public void TestFindAndReplaceEnvironmentVariablesOddNumberPercents()
        {
            var result = _instance.FindAndReplaceEnvironmentVariables(@"%ProgramFiles%;100% Guaranteed");
            Assert.IsTrue(result.Equals(@"C:\Program Files;100% Guaranteed") || 
                result.Equals(@"C:\Program Files (x86);100% Guaranteed"));
        }

        /// <summary>
        /// Tests FindAndReplaceEnvironmentVariables when the variable doesn't actually exist.
        /// </summary>
        [Test]
        public void TestFindAndReplaceEnvironmentVariablesNotAValidEnvironmentVariable()
        {
            Assert.AreEqual(@"Hi;%NotARealVariable%;Bye", 
                _instance.FindAndReplaceEnvironmentVariables(@"Hi;%NotARealVariable%;Bye"));
        }

#endregion
    }
}
