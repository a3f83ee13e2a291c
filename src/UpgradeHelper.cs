/*
 * Migrates an installed product's data into the current install layout. Ini files, custom target
 * text files, SQL Server backup files and database MDF/LDF files move from older folders into
 * per-application folders under common application data or into SQL Server's own folders. It also
 * grants full access on those folders and on two ini files in the Windows directory. Application
 * type codes pick the folders through two lookup tables, one for current and one for legacy
 * locations, while SQL paths and database file names come from the injected SqlDatabaseHelper.
 * Most public methods return true when there is nothing to migrate and false when a destination
 * can't be resolved or a step throws, with problems reported through LogMsg.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace InstallUpgradeHelper
{
	public class UpgradeHelper
	{
		/// <summary>
		/// Source of SQL Server backup and data folder paths and of the MDF/LDF file names for a
		/// database; set once by the constructor.
		/// </summary>
		private readonly SqlDatabaseHelper _databaseHelper;
		/// <summary>
		/// Backup file name that both backup moves leave behind; the comparison is exact and
		/// case-sensitive, so a differently cased name would still be moved.
		/// </summary>
		private const string DefaultDatabase = "DefaultDatabase.bak";
		/// <summary>
		/// Marker file names that UpgradeDB writes into the legacy data folder after copying the
		/// database files; if either one exists, later UpgradeDB calls skip the copy.
		/// </summary>
		private const string CtxUpgradedFile = "CTX_UPGRADED";
		private const string UpgradedFile = "UPGRADED";

		public UpgradeHelper(SqlDatabaseHelper databaseHelper)
		{
		    _databaseHelper = databaseHelper;
		}

		/// <summary>
		/// Builds its own SqlDatabaseHelper; the other constructor lets a caller supply one
		/// instead.
		/// </summary>
		public UpgradeHelper() : this(new SqlDatabaseHelper())
		{}

		/// <summary>
		/// Expands the first %NAME% token from the environment variable NAME, then recurses on the
		/// result so later tokens are expanded in turn. Example: with HOME set to /h, "a%HOME%b%X%"
		/// becomes "a/hb%X%"; if X is unset or empty, that string is returned as is. Expansion
		/// stops at the first token whose variable is unset or empty, at "%%", or when no closing %
		/// follows, so everything after that point stays literal. A null path throws
		/// NullReferenceException.
		/// </summary>
		public string FindAndReplaceEnvironmentVariables(string path)
		{
			int indexOfBeginPercent = path.IndexOf('%', 0);
			if (indexOfBeginPercent >= 0)
			{
				int indexOfEndPercent = path.IndexOf('%', indexOfBeginPercent + 1);
				if (indexOfEndPercent >= 0)
				{
					// A gap of 1 means "%%" with no name between the signs, which is returned
					// unchanged rather than looked up.
					if ((indexOfEndPercent - indexOfBeginPercent) > 1)
					{
						string systemFolderPath = Environment.GetEnvironmentVariable(path.Substring(indexOfBeginPercent + 1, indexOfEndPercent - indexOfBeginPercent - 1));
						if (String.IsNullOrEmpty(systemFolderPath))
						{
							return path;
						}
						// Keeps the text before the opening % and after the closing %, replacing
						// the token including both % signs.
						string newPath = path.Substring(0, indexOfBeginPercent) + systemFolderPath + path.Substring(indexOfEndPercent + 1, path.Length - indexOfEndPercent - 1);
						return FindAndReplaceEnvironmentVariables(newPath);
					}
				}
			}
			return path;
		}

		/// <summary>
		/// Moves each top-level *.ini file from the previous folder into the new one, overwriting
		/// same-named files, then for Capricorn types edits the moved Database.ini and
		/// PressTool.ini. A missing previous folder means nothing to migrate and returns true,
		/// while a missing new folder returns false. Files are handled one at a time, so an
		/// exception partway leaves earlier files moved and later ones still in place.
		/// </summary>
		public bool UpgradeIniFilesForPath(string previousIniFolderPath, string newIniFileDirectory, bool isCapricorn)
		{

			if (!Directory.Exists(previousIniFolderPath))
			{
				LogMsg(String.Format("Legacy Ini file location [{0}] no longer exists.  No ini files to update", previousIniFolderPath));
				return true;
			}

			if (!Directory.Exists(newIniFileDirectory))
			{
				LogMsg(String.Format("The current program data location [{0}] does not exist.", newIniFileDirectory));
				return false;
			}

			string[] iniFiles = Directory.GetFiles(previousIniFolderPath, "*.ini");

			try
			{
				foreach (string iniFile in iniFiles)
				{
				    string fileName = Path.GetFileName(iniFile);
					if (fileName == null)
					{
						LogMsg(String.Format("Could not get file name from ini file path [{0}]", iniFile));
						return false;
					}
					string newInifile = Path.Combine(newIniFileDirectory, fileName);
					// Copy with overwrite followed by delete acts as a move that replaces an
					// existing file of the same name, which File.Move would refuse.
					File.Copy(iniFile, newInifile, true);
					File.Delete(iniFile);
				}
			}
			catch (Exception ex)
			{
				LogMsg(String.Format("Exception [{0}] while moving ini files.", ex.Message));
				return false;
			}

            // The edits run after the move because they open the files in newIniFileDirectory; if
            // Database.ini isn't there, the read throws and the method returns false.
            if (isCapricorn)
            {
				if (!UpdateDatabaseIniForCTXServer(newIniFileDirectory))
                {
                    return false;
                }

                //for capricorn the PressTool.ini CalibrationSpaceType is needed to enable XRGA
                //but for other products this is not a good default to assume, this is why the logic is
                //done within this function
                if (!UpdatePressToolIniToEnableXRGA(newIniFileDirectory))
                {
                    return false;
                }
            }

			return true;
		}

		/// <summary>
		/// Migrates ini files from an explicit legacy folder into the current folder of
		/// applicationType. An unknown or null type resolves to null, which the lookup has already
		/// logged, and returns false before anything moves.
		/// </summary>
		public bool UpgradeLegacyIniFiles(string previousIniFolderPath, string applicationType)
		{
			string currentCommonAppDataApplicationPath = GetCommonAppDataPathForApplicationType(applicationType);

			if (String.IsNullOrEmpty(currentCommonAppDataApplicationPath))
			{
				return false;
			}

			return UpgradeIniFilesForPath(previousIniFolderPath, currentCommonAppDataApplicationPath, IsApplicationTypeCapricorn(applicationType));
		}

		/// <summary>
		/// Migrates ini files from the legacy folder of one type into the current folder of
		/// another, for example from PDCSII's own legacy folder into the folder it now shares with
		/// COLOR+ and PDCLiteII. An unknown previous type gives a null source, which
		/// Directory.Exists treats as missing, so it counts as nothing to migrate and returns true.
		/// </summary>
		public bool UpgradeModernIniFiles(string previousApplicationType, string currentApplicationType)
		{
            string previousApplicationIniFolderPath = GetLegacyCommonAppDataPathForApplicationType(previousApplicationType);
            string currentCommonAppDataApplicationPath = GetCommonAppDataPathForApplicationType(currentApplicationType);

            if (String.IsNullOrEmpty(currentCommonAppDataApplicationPath))
            {
                return false;
            }

            return UpgradeIniFilesForPath(previousApplicationIniFolderPath, currentCommonAppDataApplicationPath, IsApplicationTypeCapricorn(currentApplicationType));
        }

		/// <summary>
		/// Rewrites Database.ini in place, replacing every case-sensitive occurrence of ATSII with
		/// CTX; the pattern holds no regex metacharacters, so it matches literally. The whole file
		/// is read and the reader closed before the writer reopens and truncates it. Any I/O error
		/// is logged and returns false.
		/// </summary>
		private bool UpdateDatabaseIniForCTXServer(string newIniFileDirectory)
		{
		    try
		    {
				string iniFilePath = Path.Combine(newIniFileDirectory, "Database.ini");

				// Read and update Database.ini file
				string databaseContent;
				using (StreamReader sr = new StreamReader(iniFilePath))
				{
					databaseContent = sr.ReadToEnd();
				}

				// Update Database.ini 
				databaseContent = Regex.Replace(databaseContent, "ATSII", "CTX");

				using (StreamWriter sw = new StreamWriter(iniFilePath))
				{
					sw.Write(databaseContent);
				}

		        return true;
		    }
            catch (Exception ex)
            {
                LogMsg(String.Format("Exception [{0}] while updating Database.ini file.", ex.Message));
                return false;
            }
		}

        /// <summary>
        /// Adds CalibrationSpaceType=0 under [measurement] only when SimpleIni reports the key
        /// absent, so a value already set is kept. An exception from either SimpleIni call returns
        /// false.
        /// </summary>
        private bool UpdatePressToolIniToEnableXRGA(string newIniFileDirectory)
        {
            try
            {
                string pressToolIniPath = Path.Combine(newIniFileDirectory, "PressTool.ini");

                if (!SimpleIni.IniHasValue("measurement", "CalibrationSpaceType", pressToolIniPath))
                {
                    SimpleIni.IniWriteValue("measurement", "CalibrationSpaceType", "0", pressToolIniPath);
                }

                return true;
            }
            catch (Exception ex)
            {
                LogMsg(String.Format("Exception [{0}] while updating PressTool.ini file to enable XRGA.", ex.Message));
                return false;
            }
        }

		/// <summary>
		/// Moves top-level *.txt files from an explicit previous folder into a CustomTargets
		/// subfolder of the current application folder. The application folder must already exist;
		/// only the subfolder is created here. A missing source returns true, while an unknown type
		/// or a missing application folder returns false.
		/// </summary>
		public bool UpgradeCustomTargets(string previousCustomTargetsFolderPath, string applicationType)
		{
			if (!Directory.Exists(previousCustomTargetsFolderPath))
			{
				LogMsg(String.Format("The previous installation location [{0}] no longer exists.  No CustomTarget files to update", previousCustomTargetsFolderPath));
				return true;
			}

			string commonAppDataApplicationPath = GetCommonAppDataPathForApplicationType(applicationType);

			if (string.IsNullOrEmpty(commonAppDataApplicationPath))
			{
				return false;
			}

			if (!Directory.Exists(commonAppDataApplicationPath))
			{
				LogMsg(String.Format("The current program data location [{0}] does not exist.", commonAppDataApplicationPath));
				return false;
			}

			// From here the variable names the CustomTargets subfolder, not the application
			// folder.
			commonAppDataApplicationPath = Path.Combine(commonAppDataApplicationPath, "CustomTargets");

			if (!Directory.Exists(commonAppDataApplicationPath))
			{
				Directory.CreateDirectory(commonAppDataApplicationPath);
			}

			string[] customTargetFiles = Directory.GetFiles(previousCustomTargetsFolderPath, "*.txt");

			try
			{
				foreach (string customTargetFile in customTargetFiles)
				{
				    string fileName = Path.GetFileName(customTargetFile);
					if (fileName == null)
					{
						LogMsg(String.Format("Could not get file name from custom target file path [{0}]", customTargetFile));
						return false;
					}
					string newLocationCustomTargetFile = Path.Combine(commonAppDataApplicationPath, fileName);
					// Same copy-overwrite-then-delete move as for the ini files; an exception
					// stops the loop and returns false, with earlier files already moved.
					File.Copy(customTargetFile, newLocationCustomTargetFile, true);
					File.Delete(customTargetFile);
				}
			}
			catch (Exception ex)
			{
				LogMsg(String.Format("Exception [{0}] while moving Custom Target files.", ex.Message));
				return false;
			}

			return true;
		}

		/// <summary>
		/// Same move as UpgradeCustomTargets, but the source is the CustomTargets folder under the
		/// legacy location of oldApplicationType. The source check comes first, so a missing old
		/// folder returns true even when newApplicationType is unknown.
		/// </summary>
		public bool UpgradeModernCustomTargets(string oldApplicationType, string newApplicationType)
		{
            string oldTargetsFolder = Path.Combine(GetLegacyCommonAppDataPathForApplicationType(oldApplicationType), "CustomTargets");
            string newTargetsFolder = GetCommonAppDataPathForApplicationType(newApplicationType);

            if (!Directory.Exists(oldTargetsFolder))
            {
                LogMsg(String.Format("The previous installation location [{0}] no longer exists.  No CustomTarget files to update", oldTargetsFolder));
                return true;
            }

            if (string.IsNullOrEmpty(newTargetsFolder))
            {
                return false;
            }

            if (!Directory.Exists(newTargetsFolder))
            {
                LogMsg(String.Format("The current program data location [{0}] does not exist.", newTargetsFolder));
                return false;
            }

            newTargetsFolder = Path.Combine(newTargetsFolder, "CustomTargets");

            if (!Directory.Exists(newTargetsFolder))
            {
                Directory.CreateDirectory(newTargetsFolder);
            }

            string[] customTargetFiles = Directory.GetFiles(oldTargetsFolder, "*.txt");

            try
            {
                foreach (string customTargetFile in customTargetFiles)
                {
                    string fileName = Path.GetFileName(customTargetFile);
                    if (fileName == null)
                    {
                        LogMsg(String.Format("Could not get file name from custom target file path [{0}]", customTargetFile));
                        return false;
                    }
                    string newLocationCustomTargetFile = Path.Combine(newTargetsFolder, fileName);
                    File.Copy(customTargetFile, newLocationCustomTargetFile, true);
                    File.Delete(customTargetFile);
                }
            }
            catch (Exception ex)
            {
                LogMsg(String.Format("Exception [{0}] while moving Custom Target files.", ex.Message));
                return false;
            }

            return true;
        }

		/// <summary>
		/// Exact, case-sensitive match on three codes; a null argument throws
		/// NullReferenceException from Equals.
		/// </summary>
		private static bool IsApplicationTypeCapricorn(string applicationType)
		{
			return applicationType.Equals("CTX") || applicationType.Equals("PDCSE") || applicationType.Equals("PDCLE");
		}

		/// <summary>
		/// Moves top-level *.bak files from the legacy backup folder into SQL Server's backup
		/// folder for databaseInstance. Files are never overwritten: if the name already exists at
		/// the destination, the legacy file is left untouched. A failed copy skips that file and
		/// keeps its source, and a failed delete after a good copy leaves both copies. These
		/// per-file failures are logged, and the method still returns true.
		/// </summary>
		public bool UpgradeDBBackupFiles(string legacyDBBackupFolder, string databaseInstance)
		{
			if (!Directory.Exists(legacyDBBackupFolder))
			{
				LogMsg(String.Format("The previous database backup folder [{0}] no longer exists.  No backup files to move", legacyDBBackupFolder));
				return true;
			}

			// The destination is SQL Server's own backup folder, resolved through the helper for
			// this instance.
			string currentLocationOfDatabaseBackupFolder = _databaseHelper.GetSQLBackupFolderPath(databaseInstance);

			if (String.IsNullOrEmpty(currentLocationOfDatabaseBackupFolder))
			{
				LogMsg(String.Format("Could not find backup directory for database Server={0} while attempt to upgrade database backup files.", databaseInstance));
				return false;
			}

			string[] legacyBackupFiles = Directory.GetFiles(legacyDBBackupFolder, "*.bak");

			try
			{
				foreach (string legacyBackupFile in legacyBackupFiles)
				{
				    string fileName = Path.GetFileName(legacyBackupFile);
					if (fileName == null)
					{
						LogMsg(String.Format("Could not get backup file name from backup file path [{0}]", legacyBackupFile));
						return false;
					}

					// we do not want to move the default database.  we want the new installers to install the default database, since they have the new default.
					// also, we found that the SQL server would not copy this file because it was locked because it was a default on the server from a 
					// previous install.
					if (!fileName.Equals(DefaultDatabase))
					{
						string newFileLocation = Path.Combine(currentLocationOfDatabaseBackupFolder, fileName);
						if (!File.Exists(newFileLocation))
						{
							try
							{
								File.Copy(legacyBackupFile, newFileLocation, false);
							}
							catch (Exception e)
							{
								LogMsg(String.Format("Exception [{0}] while trying to move the database backup file [{1}] to location [{2}].  Another application may still be using this file.", e.Message, legacyBackupFile, newFileLocation));
								// Skipping the delete ensures a file that was not copied is never
								// removed.
								continue;
							}
							try
							{
								File.Delete(legacyBackupFile);
							}
							catch (Exception e)
							{
								LogMsg(String.Format("Exception [{0}] while trying to delete database backup file [{1}].  Another application may still be using this file.", e.Message, legacyBackupFile));
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				LogMsg(String.Format("Unexpected exception [{0}] while moving database backup files.", ex.Message));
				return false;
			}

			return true;
		}

		/// <summary>
		/// Gathers backups from both the legacy folder and the SQL Server backup folder into a
		/// DatabaseBackups subfolder of the current application folder. The two checks above only
		/// log; a missing source is handled by CopyDatabaseBackupFiles returning false. Returns
		/// true when either copy call returned true.
		/// </summary>
		public bool UpgradeMultipleDBBackupFiles(string legacyDBBackupFolder, string databaseInstance, string applicationType)
		{
			if (!Directory.Exists(legacyDBBackupFolder))
			{
				LogMsg(String.Format("The previous database backup folder [{0}] no longer exists.  No backup files to move", legacyDBBackupFolder));
			}

			string sqlBackupFolder = _databaseHelper.GetSQLBackupFolderPath(databaseInstance);
			if (String.IsNullOrEmpty(sqlBackupFolder))
			{
				LogMsg(String.Format("The previous database backup folder [{0}] no longer exists.  No backup files to move", sqlBackupFolder));
			}

			string databaseBackupsFolder = Path.Combine(GetCommonAppDataPathForApplicationType(applicationType), "DatabaseBackups"); 
			bool backedUpFiles = CopyDatabaseBackupFiles(legacyDBBackupFolder, databaseBackupsFolder);
			// The second call sits left of || so it always runs; with backedUpFiles first, a true
			// first result would short-circuit and skip the SQL folder. Example: legacy folder
			// missing (false) and SQL folder present (true) gives true.
			backedUpFiles = CopyDatabaseBackupFiles(sqlBackupFolder, databaseBackupsFolder) || backedUpFiles;

			return backedUpFiles;
		}

		// Copy database backup files to a location where we can continue to access these during and after the upgrade of one or more of the products sharing the database
		private bool CopyDatabaseBackupFiles(string origDirectory, string destDirectory)
		{
			// Returns false only when the source is missing, a name can't be read, or an
			// unexpected exception escapes; an existing source yields true even when no file was
			// copied. Each successful copy is followed by deleting the source, so files leave
			// origDirectory, including SQL Server's backup folder.
			if (!Directory.Exists(origDirectory))
			{
				return false;
			}

			if (!Directory.Exists(destDirectory))
			{
				// CreateDirectory also creates missing parent folders, so the application folder
				// need not exist yet.
				Directory.CreateDirectory(destDirectory);
			}

			string[] backupFiles = Directory.GetFiles(origDirectory, "*.bak");

			try
			{
				foreach (string file in backupFiles)
				{
				    string fileName = Path.GetFileName(file);
					if (fileName == null)
					{
						LogMsg(String.Format("Could not get backup file name from backup file path [{0}]", file));
						return false;
					}

					// we do not want to move the default database.  we want the new installers to install the default database, since they have the new default.
					// also, we found that the SQL server would not copy this file because it was locked because it was a default on the server from a 
					// previous install.
					if (!fileName.Equals(DefaultDatabase))
					{
						string newFileLocation = Path.Combine(destDirectory, fileName);
						// An existing destination file is kept and the source stays in place;
						// nothing is overwritten.
						if (!File.Exists(newFileLocation))
						{
							try
							{
								File.Copy(file, newFileLocation, false);
							}
							catch (Exception e)
							{
								LogMsg(String.Format("Warning [{0}] while trying to move the database backup file [{1}] to location [{2}].  Another application may still be using this file.", e.Message, file, newFileLocation));
								continue;
							}
							try
							{
								File.Delete(file);
							}
							catch (Exception e)
							{
								LogMsg(String.Format("Warning [{0}] while trying to delete database backup file [{1}].  Another application may still be using this file.", e.Message, file));
							}
						}
					}
				}
				return true;
			}
			catch (Exception ex)
			{
				LogMsg(String.Format("Unexpected exception [{0}] while moving database backup files.", ex.Message));
				return false;
			}
		}


		/// <summary>
		/// Copies the MDF and LDF files of databaseName from the legacy data folder into SQL
		/// Server's data folder, overwriting any already there. It then leaves a marker in the
		/// legacy folder so later runs don't copy again. If either file is missing from the legacy
		/// folder, nothing is copied. The only false return is when the SQL data folder can't be
		/// resolved; a copy exception is logged and still returns true.
		/// </summary>
		public bool UpgradeDB(string legacyDBDataFolder, string databaseName, string databaseInstance)
		{
			LogMsg(String.Format("UpgradeDB(): legacyDBDataFolder={0}, databaseName={1}, databaseInstance={2}", legacyDBDataFolder, databaseName, databaseInstance));

			if (!Directory.Exists(legacyDBDataFolder))
			{
				LogMsg(String.Format("The previous database data folder [{0}] no longer exists.  No data files to move", legacyDBDataFolder));
				return true;
			}

			// SQL Server's data folder for the instance, resolved through the helper; the legacy
			// files are copied under the same file names.
			string currentDataFolder = _databaseHelper.GetSqlDataFolder(databaseInstance);
			LogMsg(String.Format("currentDataFolder={0}", currentDataFolder));

			if (String.IsNullOrEmpty(currentDataFolder))
			{
				LogMsg(String.Format("Could not find SQL data directory for database Server={0} while attempt to upgrade database data files.", databaseInstance));
				return false;
			}
            // Created before the copies so File.Copy has a destination folder.
            CreateDirectoryIfDoesntExist(currentDataFolder);

			// File names come from the helper for databaseName and are used unchanged in both
			// folders.
			string mdfFilename = _databaseHelper.GetMDFFileName(databaseName);
			string legacyDatabaseMDFFile = Path.Combine(legacyDBDataFolder, mdfFilename);

			if (!File.Exists(legacyDatabaseMDFFile))
			{
				LogMsg(String.Format("Legacy Database data MDF file [{0}] does not exist.  No database data files to move", legacyDatabaseMDFFile));
				return true;
			}

			string ldfFilename = _databaseHelper.GetLDFFileName(databaseName);
			string legacyDatabaseLDFFile = Path.Combine(legacyDBDataFolder, ldfFilename);

			// Both files are required, so the data and log files are always copied as a pair or
			// not at all.
			if (!File.Exists(legacyDatabaseLDFFile))
			{
				LogMsg(String.Format("Legacy Database data LDF file [{0}] does not exist.  No database data files to move", legacyDatabaseLDFFile));
				return true;
			}

			try
			{
				string newMdfFile = Path.Combine(currentDataFolder, mdfFilename);
				string newLdfFile = Path.Combine(currentDataFolder, ldfFilename);
				string ctxFileToSignalDatabaseFilesHaveAlreadyBeenMoved = Path.Combine(legacyDBDataFolder, CtxUpgradedFile);
				string atsiiFileToSignalDatabaseFilesHaveAlreadyBeenMoved = Path.Combine(legacyDBDataFolder, UpgradedFile);

				// Either marker counts, whichever type wrote it, so a database already moved by
				// one product is not overwritten by the older legacy copy when another install
				// runs this step later.
				if (File.Exists(ctxFileToSignalDatabaseFilesHaveAlreadyBeenMoved) || File.Exists(atsiiFileToSignalDatabaseFilesHaveAlreadyBeenMoved))
				{
					LogMsg("Database files were already moved from an earlier version in a previous installation");
					return true;
				}
				// copy mdf and ldf files overwriting existing files, this will leave the whole database intact
				// files will be left in legacy install only to act as a backup in case of further moves are needed (eg multiple upgrades)
				File.Copy(legacyDatabaseMDFFile, newMdfFile, true);
				// If this copy fails after the MDF copy succeeded, no marker is written, so a
				// later run repeats both copies.
				File.Copy(legacyDatabaseLDFFile, newLdfFile, true);

				// Create a CTX file to indicate that the database has already been moved.
				if (IsApplicationTypeCapricorn(databaseInstance))
				{
					// Close releases the handle from File.Create at once, leaving an empty marker
					// file that later runs can see. The marker name follows the type test on
					// databaseInstance: only CTX, PDCSE or PDCLE give CTX_UPGRADED, any other
					// value gives UPGRADED.
					File.Create(ctxFileToSignalDatabaseFilesHaveAlreadyBeenMoved).Close();
				}
				else
				{
					// Create an ATSII File to indicate that the database has already been moved.
					File.Create(atsiiFileToSignalDatabaseFilesHaveAlreadyBeenMoved).Close();
				}
			}
			catch (Exception e)
			{
				// A locked file lands here; the method still returns true so the install carries
				// on, and with no marker written the copy is tried again on the next run.
				LogMsg(String.Format("Exception [{0}] while moving database data files.  This database is probably still in use by a different installation, so unable to upgrade legacy database to new installation", e.Message));

				return true;
			}

			return true;
		}

		/// <summary>
		/// Writes each message to the console and appends it to a fixed log file, opening and
		/// closing the file per call so nothing stays locked between messages. Errors while logging
		/// are caught and printed to the console instead of reaching the caller.
		/// </summary>
		public void LogMsg(string strMessage)
		{
			try
			{
				Console.Out.WriteLine(strMessage);
				StreamWriter strmWriter = new StreamWriter(@"C:\InstallUpgrade.log.", true);
				strmWriter.WriteLine(strMessage);
				strmWriter.Close();
			}
			catch (Exception ex)
			{
				Console.WriteLine("Exception {0} while writing log message", ex.Message);
			}
		}
		
		/// <summary>
		/// Resolves the current folder of applicationType and grants full access to it; an unknown
		/// type short-circuits to false without calling AccessControl.
		/// </summary>
		public bool GrantFullAccessToCommonAppDataApplicationPath(string applicationType)
		{
			string pathToGrantPermissions = GetCommonAppDataPathForApplicationType(applicationType);
		    return pathToGrantPermissions != null && GrantFullAccessToPath(pathToGrantPermissions);
		}

		/// <summary>
		/// Maps an application type code, matched exactly and case-sensitively, to its current
		/// folder under common application data. PDCLiteII, PDCSII and COLOR+ all map to one shared
		/// folder. Unknown or null codes are logged and return null, which callers treat as
		/// failure. The folder is neither checked nor created here.
		/// </summary>
		private string GetCommonAppDataPathForApplicationType(string applicationType)
		{
			string pathToGrantPermissions;
			switch (applicationType)
			{
				case "ITX":
					pathToGrantPermissions = Path.Combine(GetCommonAppDataDirectory(), @"AlraLio\IntelliTrax");
					break;
				case "CTX":
					pathToGrantPermissions = Path.Combine(GetCommonAppDataDirectory(), @"AlraLio\EasyTrax");
					break;
                case "ZONECONTROL":
                    pathToGrantPermissions = Path.Combine(GetCommonAppDataDirectory(), @"AlraLio\eXact InkKeyControl");
                     break;
                case "PDCLE":
					pathToGrantPermissions = Path.Combine(GetCommonAppDataDirectory(), @"Belrero\PDC-LE");
					break;
				case "PDCSE":
					pathToGrantPermissions = Path.Combine(GetCommonAppDataDirectory(), @"Belrero\PDC-SE");
					break;
				case "PDCLiteII":
					pathToGrantPermissions = Path.Combine(GetCommonAppDataDirectory(), @"Belrero\COLOR+");
					break;
				case "PDCSII":
					pathToGrantPermissions = Path.Combine(GetCommonAppDataDirectory(), @"Belrero\COLOR+");
					break;
                case "COLOR+":
                    pathToGrantPermissions = Path.Combine(GetCommonAppDataDirectory(), @"Belrero\COLOR+");
                    break;
				default:
					LogMsg(String.Format("The Application Type [{0}] is not a known application type.", applicationType));
					return null;
			}
			return pathToGrantPermissions;
		}

		/// <summary>
		/// Legacy counterpart of GetCommonAppDataPathForApplicationType with the same entries,
		/// except that PDCLiteII and PDCSII keep separate folders and COLOR+ is absent, so COLOR+
		/// returns null. Example: UpgradeModernIniFiles("PDCSII", "COLOR+") moves files from
		/// PDCSII's own folder into the shared one.
		/// </summary>
		private string GetLegacyCommonAppDataPathForApplicationType(string applicationType)
		{
			string pathToGrantPermissions;
			switch (applicationType)
			{
				case "ITX":
					pathToGrantPermissions = Path.Combine(GetCommonAppDataDirectory(), @"AlraLio\IntelliTrax");
					break;
				case "CTX":
					pathToGrantPermissions = Path.Combine(GetCommonAppDataDirectory(), @"AlraLio\EasyTrax");
					break;
                case "ZONECONTROL":
                    pathToGrantPermissions = Path.Combine(GetCommonAppDataDirectory(), @"AlraLio\eXact InkKeyControl");
                    break;
                case "PDCLE":
					pathToGrantPermissions = Path.Combine(GetCommonAppDataDirectory(), @"Belrero\PDC-LE");
					break;
				case "PDCSE":
					pathToGrantPermissions = Path.Combine(GetCommonAppDataDirectory(), @"Belrero\PDC-SE");
					break;
				case "PDCLiteII":
					pathToGrantPermissions = Path.Combine(GetCommonAppDataDirectory(), @"Belrero\PDC-LiteII");
					break;
				case "PDCSII":
					pathToGrantPermissions = Path.Combine(GetCommonAppDataDirectory(), @"Belrero\PDC-SII");
					break;
				default:
					LogMsg(String.Format("The Application Type [{0}] is not a known application type.", applicationType));
					return null;
			}
			return pathToGrantPermissions;
		}

        /// <summary>
        /// Delegates to AccessControl.GrantDirectoryFullAccess; any exception is logged with the
        /// path and turned into false.
        /// </summary>
        private bool GrantFullAccessToPath(string path)
        {
            try
            {
                var accessControl = new AccessControl();
                accessControl.GrantDirectoryFullAccess(path);
            }
            catch (Exception ex)
            {
                LogMsg(String.Format("Error granting full permissions to directory:  {0}:  ", path) + ex.Message);
                return false;
            }
            return true;
        }

	    /// <summary>
	    /// Machine-wide application data folder from the CommonApplicationData special folder,
	    /// shared by all users.
	    /// </summary>
	    private static string GetCommonAppDataDirectory()
	    {
			return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
	    }

	    /// <summary>
	    /// Read from the windir environment variable rather than a fixed path.
	    /// </summary>
	    private static string GetWindowsDirectory()
	    {
	        return Environment.GetEnvironmentVariable("windir"); 
	    }

	    /// <summary>
	    /// Grants full access to netdet.ini in the Windows directory; a missing file is not an
	    /// error and returns true. The log line is written before the existence check, so it
	    /// appears even when the file is absent.
	    /// </summary>
	    public bool GrantFullAccessSoftLocxLicenseLocation()
	    {
	        string netDetIniPath = Path.Combine(GetWindowsDirectory(), "netdet.ini");

            LogMsg(string.Format("Attempting to grant full permission to file:  {0}", netDetIniPath));

            try
            {
                if (!(File.Exists(netDetIniPath)))
                {
                    return true;
                }

                var accessControl = new AccessControl();
                accessControl.GrantFileFullAccess(netDetIniPath);
            }
            catch (Exception ex)
            {
                LogMsg(String.Format("Error granting full permissions to file:  {0}:  ", netDetIniPath) + ex.Message);
                return false;
            }
	       return true;
	    }

	    /// <summary>
	    /// Same steps as GrantFullAccessSoftLocxLicenseLocation for a different ini file in the
	    /// Windows directory: a missing file returns true and exceptions return false.
	    /// </summary>
	    public bool GrantFullAccessWindowsAlraLioIniFile()
	    {
            string alraLioIniPath = Path.Combine(GetWindowsDirectory(), "AlraLio.ini");

            LogMsg(string.Format("Attempting to grant full permission to file:  {0}", alraLioIniPath));

            try
            {
                if (!(File.Exists(alraLioIniPath)))
                {
                    return true;
                }

                var accessControl = new AccessControl();
                accessControl.GrantFileFullAccess(alraLioIniPath);
            }
            catch (Exception ex)
            {
                LogMsg(String.Format("Error granting full permissions to file:  {0}:  ", alraLioIniPath) + ex.Message);
                return false;
            }
            return true;
	    }

	    /// <summary>
	    /// Resolves SQL Server's backup folder for the instance, creates it if missing so the grant
	    /// has a target, then grants full access. An unresolvable folder returns false; a
	    /// CreateDirectory failure is outside any try and reaches the caller.
	    /// </summary>
	    public bool GrantFullAccessToSQLDatabaseBackupDirectory(string serverInstance)
	    {
	        string path = _databaseHelper.GetSQLBackupFolderPath(serverInstance);
	        if (String.IsNullOrEmpty(path))
	        {
	            LogMsg(String.Format("Could not find backup directory for database Server={0} while attempt to grant full access to it.", serverInstance));
	            return false;
	        }
            CreateDirectoryIfDoesntExist(path);
	        return GrantFullAccessToPath(path);
	    }

		/// <summary>
		/// CreateDirectory also creates any missing parent folders; exceptions such as access
		/// denied reach the caller.
		/// </summary>
		public void CreateDirectoryIfDoesntExist(string directory)
		{
			if (!Directory.Exists(directory))
			{
				Directory.CreateDirectory(directory);
			}
		}
	}
}
