/*
 * Brings the application's SQLite database to the current schema. Main first restores a backup
 * copy if one is present, then either upgrades the existing file or creates a new one.
 * CreateDatabase builds every table at its latest layout and records version "2.1.0".
 * UpgradeDatabase reads the stored version and runs each migration step from that version onward
 * by falling through a switch. Each helper opens its own connection from the file path, so calls
 * share nothing but the database file, and each helper catches its own exceptions, so one failed
 * step does not stop the steps after it.
 */
using System;
using System.IO;
using System.Linq;
using System.Data;
using System.Data.SQLite;

namespace DbUpgrader
{
    /// <summary>
    /// Console entry point plus static schema helpers; every helper takes the database file path as
    /// its last argument and connects per call.
    /// </summary>
    internal class Upgrader
    {
        /// <summary>
        /// Runs at most one of the upgrade or create paths, so a single run always ends on the
        /// latest schema or on a printed error.
        /// </summary>
        private static void Main(string[] args)
        {
            try
            {
                // All paths are built under the shared public Documents folder, for example
                // <CommonDocuments>\<app folder>\resources\db\db.sqlite, so every user of the
                // machine resolves the same file.
                string startAppFolder = "Garletix MyConnect";
                string startAppResourceFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + "\\" + startAppFolder + "\\resources\\";
                string dbPath = startAppResourceFolder + "db\\db.sqlite";
                string backUpDbPath = startAppResourceFolder + "db\\db_BackUp.sqlite";

                // A backup copy always replaces the live database, and the move consumes the
                // backup, so the restore happens once per backup file.
                if (File.Exists(backUpDbPath))
                {
                    // The live file is deleted first because File.Move throws when the destination
                    // already exists.
                    if (File.Exists(dbPath))
                        File.Delete(dbPath);
                    // After this move the restored copy is treated like any other existing
                    // database and goes through UpgradeDatabase below.
                    File.Move(backUpDbPath, dbPath);
                }

                // The existence check after the restore decides the path: an existing file is
                // migrated in place, while a missing file is built from scratch at the latest
                // schema.
                if (File.Exists(dbPath))
                    UpgradeDatabase(dbPath);
                else
                    CreateDatabase(dbPath);
            }
            catch (Exception ex)
            {
                // Errors are written to the console and Console.Read waits for input, so the
                // window stays open long enough for the message to be read.
                System.Console.WriteLine(ex.Message);
                System.Console.WriteLine(ex.StackTrace);
                System.Console.Read();
            }

        }

        /// <summary>
        /// Builds a new database by issuing one AddTable call per table, then writes the schema
        /// version; any exception is printed and the method returns, leaving whatever tables were
        /// already made.
        /// </summary>
        static void CreateDatabase(String strDbPath)
        {
            try
            {
                // Removing the file name from the path leaves its folder, for example
                // ...\resources\db\db.sqlite becomes ...\resources\db\, which is created if
                // missing.
                if (!Directory.Exists(strDbPath.Replace("db.sqlite", "")))
                    Directory.CreateDirectory(strDbPath.Replace("db.sqlite", ""));

                // Creates an empty database file at the path, so the AddTable calls below start
                // from a file with no tables.
                SQLiteConnection.CreateFile(strDbPath);

                // Holds the row for the one table that gets seed data; it is only assigned when
                // the LanguageApplied table is built.
                string[] values;
                // strFields and strTypes are parallel arrays: the type at each position is written
                // after the field at the same position, so an edit to one list needs a matching
                // edit to the other.
                string[] strFields = new string[] { "userID", "productID", "objectID", "transactionID", "pageTitle","fileDownloadPath", 
                "fileLocalPath", "fileChecksum" , "actionType", "resourceType", "isDirty"};

                string[] strTypes = new string[] {"TEXT NOT NULL", "TEXT NOT NULL",
             "TEXT NOT NULL", "TEXT", "TEXT NOT NULL","TEXT", "TEXT","TEXT", "TEXT", "TEXT","TEXT NOT NULL DEFAULT false"};

                // The composite key allows one row per user, product and object; a second insert
                // with the same three values is rejected by SQLite.
                AddTable("AnnotationFilesData", strFields, strTypes, "PRIMARY KEY(userID,productID,objectID)", strDbPath);

                strFields = new string[] {"userID", "productID", "objectID", "transactionID", "hotSpotID" , "resourceTitle", 
                "resourceDescription" , "resourceDuration" , "resourceStatus" , "visibilityToTeacher" ,"pageTitle",
                "fileDownloadPath", "fileLocalPath", "fileChecksum", "actionType","resourceRecordingDataType",
                "resourceRecordingType", "resourceType", "isDirty"};

                strTypes = new string[] {"TEXT NOT NULL", "TEXT NOT NULL",
             "TEXT NOT NULL", "TEXT", "TEXT NOT NULL","TEXT", "TEXT","TEXT", "TEXT", "TEXT", "TEXT NOT NULL" ,"TEXT", 
                "TEXT", "TEXT", "TEXT", "TEXT", "TEXT","TEXT","TEXT NOT NULL DEFAULT false"};

                // hotSpotID joins the key here, so one object can hold several submission rows,
                // one for each hotspot.
                AddTable("AnnotationFilesDataTeacherSubmission", strFields, strTypes, "PRIMARY KEY(userID,productID,objectID,hotSpotID)", strDbPath);

                //Assignment Management
                strFields = new string[] {"AssignmentID", "LoginID", "ProductID", "Title", "Description", "DueDate", 
                "SubmittedDate", "Status", "LearnerResponseText", "CreatedDate", "ModifiedDate", "hasAttachment",
                "TransactionID", "TinCanObject", "LastSynchDate", "DueStatus", "TeacherProfileImagePath", "TeacherProfilepictureAdded",
                "TeacherFirstName","TeacherUserName", "StatusValue"};

                strTypes = new string[] {"TEXT NOT NULL", "TEXT NOT NULL",
             "TEXT", "TEXT NOT NULL", "TEXT NOT NULL","TEXT", "TEXT","TEXT", "TEXT", "TEXT", "TEXT", "TEXT","TEXT", 
                "TEXT", "TEXT", "TEXT", "TEXT", "BOOL", "TEXT", "TEXT", "TEXT"};

                // An empty constraints string makes AddTable close the column list with no
                // trailing clause, so this table has no declared key.
                AddTable("AssignmentDetails", strFields, strTypes, "", strDbPath);

                strFields = new string[] { "AssignmentID", "LoginID", "AttachmentURL", "isDirty"};

                strTypes = new string[] { "TEXT NOT NULL", "TEXT NOT NULL", "TEXT NOT NULL","TEXT"};

                AddTable("AttachmentDetails", strFields, strTypes, "", strDbPath);

                strFields = new string[] { "key" };

                strTypes = new string[] { "TEXT" };

                // A single-column table; AddTable handles a one-element array by skipping its loop
                // and writing only the final column.
                AddTable("Crypto", strFields, strTypes, "", strDbPath);

                //LanguageApplied

                strFields = new string[] { "Name", "Language" };

                strTypes = new string[] { "TEXT", "TEXT" };

                // Seed row for LanguageApplied, matched by position to strFields: Name gets
                // "en-US" and Language gets "EnglishUS".
                values = new string[] { "en-US", "EnglishUS" };

                AddTable("LanguageApplied", strFields, strTypes, "", strDbPath);
                // The insert must follow AddTable, because it writes into the table that call has
                // just created.
                InsertInfo("LanguageApplied", strFields, strTypes, values, strDbPath);

                strFields = new string[] { "ProductID", "FilterName", "FilterRange" };

                strTypes = new string[] { "TEXT NOT NULL", "TEXT NOT NULL", "TEXT NOT NULL" };

                AddTable("ProductFilters", strFields, strTypes, "PRIMARY KEY(ProductID,FilterName)", strDbPath);

                strFields = new string[] { "Transaction_ID", "Login_ID", "ProductID", "Page_Num", "Product_Data_Type", 
            "Product_Data", "CreatedDate", "LastModified", "Action", "isDirty"};

                strTypes = new string[] { "TEXT NOT NULL", "TEXT", "INTEGER", "INTEGER", "TEXT", "TEXT", "TEXT", "TEXT", "TEXT","TEXT" };

                // Transaction_ID alone is the key, so each transaction holds exactly one row in
                // this table.
                AddTable("ProductInformation", strFields, strTypes, "PRIMARY KEY(Transaction_ID)", strDbPath);

                strFields = new string[] { "Transaction_ID", "TinCanObject", "additionalInfo" };

                // SQLite accepts loosely spelled type names such as "Text" and "string", so these
                // declarations create columns without an error.
                strTypes = new string[] { "TEXT", "TEXT", "Text DEFAULT (null)" };

                AddTable("ProductTinCanInformation", strFields, strTypes, "", strDbPath);

                strFields = new string[] { "COLLECTION_ID", "COLLECTION_NAME", "LAST_UPDATED", "IS_EDITABLE" };

                // BOOL is not a built-in SQLite type, but SQLite accepts it as a declared type
                // name.
                strTypes = new string[] { "INTEGER DEFAULT (null)", "TEXT", "TEXT", "BOOL" };

                AddTable("Product_Collection", strFields, strTypes, "PRIMARY KEY(COLLECTION_ID)", strDbPath);

                strFields = new string[] { "COLLECTION_ID", "PRODUCT_ID" };

                strTypes = new string[] { "TEXT DEFAULT (null)", "TEXT" };

                AddTable("Product_Collection_Details", strFields, strTypes, "", strDbPath);

                // The Products layout here has to match the columns that UpgradeDatabase adds step
                // by step, so that created and upgraded databases end up with the same fields.
                strFields = new string[] { "ProductId", "ProductType", "MetaData", "Title", "ISBN10", "ISBN13", "ReadingLevel", "GridThumbnailPath",  
                                            "ListThumbnailPath",  "ThumbnailHeight",  "ThumbnailWidth",  "isThumbnailDownloaded",  "isProductDownloaded",  
                                            "ProductServerPath",  "ProductPath",  "Downloaded",  "TotalSize", "Author",  
                                            "UDID",  "isArchived",  "TotalContent",  "SupportedOrientations",  "modified_date",  "Subject",  "RenderMetadata", 
                                            "GradeFrom",  "GradeTo",  "ProductAuth",  "SysDate",  "SubStartDate",  "SubExpiryDate",  "Subject2",  "isProductExtracted",  
                                            "ProductOrder",  "OptionalUpdate",  "ForceUpdate",  "Version",  "KeyWords", "ReaderThemeId", "ResourceType", "ThumbnailVersion", 
                                            "LaunchToolId", "LaunchToolType", "Parent", "Folder", "Favourite", "Assigned", "Genre", "LexileLevel", "DraReadingLevel", "GuidedReadingLevel", "Language", "GradeLevel", "BookType", "Publisher",
                                            "ReadingEarly","TCMReadingLevel", "AgeFrom", "AgeTo"};

                // Each entry lines up with the field at the same position in the list above, so
                // the count and order must match exactly.
                strTypes = new string[] { "TEXT",
                                          "TEXT DEFAULT (null)",
                                          "TEXT",
                                          "TEXT",
                                          "TEXT", 
                                          "TEXT",
                                          "TEXT",
                                          "TEXT",                                          
                                          "TEXT",
                                          "TEXT",
                                          "TEXT",
                                          "TEXT",
                                          "TEXT",
                                          "TEXT",
                                          "TEXT",
                                          "TEXT",
                                          "TEXT",
                                          "TEXT",
                                          "TEXT",
                                          "TEXT",                                          
                                          "TEXT",
                                          "TEXT",
                                          "string DEFAULT (null)",
                                          "TEXT",
                                          "string DEFAULT (null)",
                                          "TEXT",
                                          "TEXT",
                                          "TEXT DEFAULT (null)",
                                          "TEXT",
                                          "TEXT",
                                          "TEXT",
                                          "TEXT",
                                          "TEXT",
                                          "INTEGER",
                                          "TEXT DEFAULT false",
                                          "TEXT DEFAULT false",
                                          "TEXT",
                                          "TEXT",
                                          "TEXT",
                                          "TEXT",
                                          "TEXT",
                                          "TEXT DEFAULT 0",
                                          "TEXT",
                                          "TEXT",
                                          "BOOL",
                                          "TEXT",
                                          "TEXT",
                                          "TEXT",
                                          "TEXT",
                                          "TEXT",
                                          "TEXT",
                                          "TEXT",
                                          "TEXT",
                                          "TEXT",
                                          "TEXT",
                                          "TEXT",
                                          "TEXT",
                                          "TEXT",
                                          "TEXT",
                                          "TEXT",
                                          "TEXT",
                                          "TEXT",
                                          "TEXT"
                                           };

                // Products declares no key, so AddTable receives an empty constraints string.
                AddTable("Products", strFields, strTypes, "", strDbPath);

                strFields = new string[] { "ID" };

                strTypes = new string[] { "String" };

                AddTable("PurchasedProducts", strFields, strTypes, "", strDbPath);

                strFields = new string[] { "ReaderThemeId", "ReaderThemeVersion" };

                strTypes = new string[] { "TEXT NOT NULL", "TEXT NOT NULL" };

                AddTable("ReaderThemeInfo", strFields, strTypes, "PRIMARY KEY(ReaderThemeId)", strDbPath);

                strFields = new string[] { "Reader_Name", "Reader_Version" };

                strTypes = new string[] { "TEXT", "FLOAT" };

                // Reader_Name is the key, so each reader name holds one row with its FLOAT
                // version.
                AddTable("Reader_Types", strFields, strTypes, "PRIMARY KEY(Reader_Name)", strDbPath);

                strFields = new string[] { "AssignmentID", "LoginID", "Response" };

                strTypes = new string[] { "TEXT NOT NULL", "TEXT NOT NULL", "TEXT NOT NULL" };

                AddTable("TeacherResponseDetails", strFields, strTypes, "", strDbPath);

                strFields = new string[] { "VersionNumber" };

                strTypes = new string[] { "TEXT" };

                // The Version table holds the schema version as text; UpgradeDatabase reads it to
                // choose its first migration step.
                AddTable("Version", strFields, strTypes, "", strDbPath);

                strFields = new string[] { "UserId", "ProductId", "IsDownloaded", "IsAssigned", "IsSynced", "IsFavourite", "FavouriteModifiedTime"};

                // The four flag columns default to the text false, so a row inserted without them
                // reads as not downloaded, assigned, synced or favourite.
                strTypes = new string[] { "TEXT  NOT NULL", "TEXT NOT NULL", "TEXT DEFAULT false", "TEXT DEFAULT false", "TEXT DEFAULT false" , "TEXT DEFAULT false", "TEXT"};

                AddTable("ExploreProductInfo", strFields, strTypes, "", strDbPath);

                // Writes the latest version so that a later run, which takes the upgrade path,
                // finds "2.1.0" and has no step left to run.
                InsertVersion("2.1.0", strDbPath);
            }
            catch (Exception ex)
            {
                // Same console report and wait as in Main, since exceptions caught here never
                // reach Main's handler.
                System.Console.WriteLine(ex.Message);
                System.Console.WriteLine(ex.StackTrace);
                System.Console.Read();
            }
        }
        /// <summary>
        /// Reads the stored version and enters the switch at the matching case; each case ends by
        /// recording the version it reached and jumping to the next case, so steps run in order up
        /// to "2.1.0".
        /// </summary>
        static void UpgradeDatabase(String strDbPath)
        {
            try
            {
                string[] strFields, strTypes, strValues;
                // "0" stands for an unversioned database and is kept when the Version table is
                // missing, empty, or holds an empty value.
                string Version = "0";
                // When the Version table does not exist, the query fails inside FetchAllInfo and
                // the returned DataSet has no "Version" table, so the null check below leaves
                // Version at "0".
                DataSet ds = FetchAllInfo("Version", strDbPath);

                if (ds.Tables["Version"] != null && ds.Tables["Version"].Rows.Count > 0)
                {
                    // If several rows exist, the value from the last row wins.
                    foreach (DataRow dr in ds.Tables["Version"].Rows)
                    {
                        //current database version
                        Version = string.IsNullOrEmpty(dr["VersionNumber"].ToString()) ? "0" : dr["VersionNumber"].ToString();
                    }
                }

                // The match is an exact string compare, so a version with no case, including
                // "2.1.0", runs no step and leaves the file as it is.
                switch (Version)
                {
                    // A Version table that already exists makes AddTable fail and print its
                    // message; the step still goes on to InsertVersion.
                    case "0":

                        strFields = new string[] { "VersionNumber" };

                        strTypes = new string[] { "TEXT" };

                        AddTable("Version", strFields, strTypes, "", strDbPath);
                        // UpdateVersion writes only to an existing row, so the row is added here.
                        InsertVersion(Version, strDbPath);

                        // A database with no version gets the Version table and then every step
                        // from "1.8.1" on.
                        goto case "1.8.1";

                    // AddColumn hides its own errors, so a column that already exists is skipped
                    // quietly and the step carries on.
                    case "1.8.1":

                        AddColumn("Products", "OptionalUpdate", "TEXT", "False", strDbPath);
                        AddColumn("Products", "ForceUpdate", "TEXT", "False", strDbPath);
                        AddColumn("Products", "Version", "TEXT", "", strDbPath);
                        // The local Version is updated together with the stored value, so the
                        // jumps below never depend on a second read of the table.
                        Version = "1.8.2";
                        UpdateVersion(Version, strDbPath);
                        goto case "1.8.2";
                    // If AnnotationFilesDataTeacherSubmission already exists, the create fails
                    // with a printed message and the KeyWords column is still added.
                    case "1.8.2":

                        strFields = new string[] {"userID", "productID", "objectID", "transactionID", "hotSpotID" , "resourceTitle", 
                        "resourceDescription" , "resourceDuration" , "resourceStatus" , "visibilityToTeacher" ,"pageTitle",
                        "fileDownloadPath", "fileLocalPath", "fileChecksum", "actionType","resourceRecordingDataType",
                        "resourceRecordingType", "resourceType", "isDirty"};

                        strTypes = new string[] {"TEXT NOT NULL", "TEXT NOT NULL",
                     "TEXT NOT NULL", "TEXT", "TEXT NOT NULL","TEXT", "TEXT","TEXT", "TEXT", "TEXT", "TEXT NOT NULL" ,"TEXT", 
                        "TEXT", "TEXT", "TEXT", "TEXT", "TEXT", "TEXT","TEXT NOT NULL DEFAULT false"};

                        AddTable("AnnotationFilesDataTeacherSubmission", strFields, strTypes, "PRIMARY KEY(userID,productID,objectID,hotSpotID)", strDbPath);
                        AddColumn("Products", "KeyWords", "TEXT", "", strDbPath);

                        Version = "1.9.1";
                        UpdateVersion(Version, strDbPath);
                        goto case "1.9.1";
                    // Three stored versions share this one step, since each of them is only
                    // missing the ProductFilters table.
                    case "1.9.1":
                    case "1.9.2":
                    case "1.9.3":
                        strFields = new string[] { "ProductID", "FilterName", "FilterRange" };

                        strTypes = new string[] { "TEXT NOT NULL", "TEXT NOT NULL", "TEXT NOT NULL" };

                        AddTable("ProductFilters", strFields, strTypes, "PRIMARY KEY(ProductID,FilterName)", strDbPath);
                        // Records "1.9.3" even when the step was entered from "1.9.1" or "1.9.2",
                        // then jumps to "1.11.4".
                        Version = "1.9.3";
                        UpdateVersion(Version, strDbPath);
                        goto case "1.11.4";
                    case "1.11.4":

                        strFields = new string[] { "ReaderThemeId", "ReaderThemeVersion" };

                        strTypes = new string[] { "TEXT NOT NULL", "TEXT NOT NULL" };

                        AddTable("ReaderThemeInfo", strFields, strTypes, "PRIMARY KEY(ReaderThemeId)", strDbPath);
                        // A TEXT column with a non-empty default gets a quoted default, so
                        // existing rows read ReaderThemeId as '0'.
                        AddColumn("Products", "ReaderThemeId", "TEXT", "0", strDbPath);

                        Version = "1.11.4";
                        UpdateVersion(Version, strDbPath);
                        goto case "1.12.1";
                    // Six stored versions share this step, which creates LanguageApplied with its
                    // default row and adds two Products columns, then records "1.16.1".
                    case "1.12.1":
                    case "1.12.2":
                    case "1.14.1":
                    case "1.14.2":
                    case "1.14.3":
                    case "1.14.4":

                        strFields = new string[] { "Name", "Language" };

                        strTypes = new string[] { "TEXT", "TEXT" };

                        strValues = new string[] { "en-US", "EnglishUS" };

                        AddTable("LanguageApplied", strFields, strTypes, "", strDbPath);
                        // The default language row is inserted whenever this step runs, right
                        // after the table is created.
                        InsertInfo("LanguageApplied", strFields, strTypes, strValues, strDbPath);
                        AddColumn("Products", "ResourceType", "TEXT", "", strDbPath);
                        AddColumn("Products", "ThumbnailVersion", "TEXT", "", strDbPath);

                        // The step records "1.16.1" and jumps to that case, so the next step runs
                        // in the same pass.
                        Version = "1.16.1";
                        UpdateVersion(Version, strDbPath);
                        goto case "1.16.1";
                    case "1.16.1":
                        // An empty default adds the column with no default clause, so existing
                        // rows hold NULL in StatusValue.
                        AddColumn("AssignmentDetails", "StatusValue", "TEXT", "", strDbPath);
                        Version = "1.16.3";
                        UpdateVersion(Version, strDbPath);
                        goto case "1.16.3";
                    case "1.16.3":
                        AddColumn("Products", "LaunchToolId", "TEXT", "0", strDbPath);
                        AddColumn("Products", "LaunchToolType", "TEXT", "", strDbPath);
                        Version = "1.17.2";
                        UpdateVersion(Version, strDbPath);
                        goto case "1.17.2";
                    case "1.17.2":
                        AddColumn("Products", "Parent", "TEXT", "0", strDbPath);
                        // BOOL with an empty default takes the no-default branch of AddColumn, so
                        // Folder is NULL on existing rows.
                        AddColumn("Products", "Folder", "BOOL", "", strDbPath);
                        Version = "2.0.0";
                        UpdateVersion(Version, strDbPath);
                        goto case "2.0.0";
                    // Adds the newer catalogue fields to Products one at a time, so a column that
                    // already exists fails on its own without blocking the rest.
                    case "2.0.0":
                        AddColumn("Products", "Favourite", "TEXT", "", strDbPath);
                        AddColumn("Products", "Assigned", "TEXT", "", strDbPath);
                        AddColumn("Products", "Genre", "TEXT", "", strDbPath);
                        AddColumn("Products", "LexileLevel", "TEXT", "", strDbPath);
                        AddColumn("Products", "DraReadingLevel", "TEXT", "", strDbPath);
                        AddColumn("Products", "GuidedReadingLevel", "TEXT", "", strDbPath);
                        AddColumn("Products", "GradeLevel", "TEXT", "", strDbPath);
                        AddColumn("Products", "Language", "TEXT", "", strDbPath);
                        AddColumn("Products", "BookType", "TEXT", "", strDbPath);
                        AddColumn("Products", "Publisher", "TEXT", "", strDbPath);
                        AddColumn("Products", "Subject", "TEXT", "", strDbPath);
                        AddColumn("Products", "Subject2", "TEXT", "", strDbPath);
                        AddColumn("Products", "ReadingEarly", "TEXT", "", strDbPath);
                        AddColumn("Products", "TCMReadingLevel", "TEXT", "", strDbPath);
                        AddColumn("Products", "AgeFrom", "TEXT", "", strDbPath);
                        AddColumn("Products", "AgeTo", "TEXT", "", strDbPath);

                        Version = "2.1.0";
                        UpdateVersion(Version, strDbPath);
                        // "2.1.0" is the last step and matches the version that CreateDatabase
                        // writes.
                        break;
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
                System.Console.WriteLine(ex.StackTrace);
                System.Console.Read();
            }
        }
        /// <summary>
        /// Adds one column with an optional default; the SQL is built by string concatenation, so
        /// the names and type must be valid SQL as written, and any error is swallowed.
        /// </summary>
        static void AddColumn(string strTable, string strColumn, string strType, string strDefaultValue, string strDbPath)
        {
            try
            {
                using SQLiteConnection dbConnection = new SQLiteConnection("Data Source=" + strDbPath);
                dbConnection.Open();
                SQLiteCommand cmdCreate = dbConnection.CreateCommand();
                // Three forms, for example: ("Products","Folder","BOOL","") gives "... add column
                // Folder BOOL"; ("Products","Parent","TEXT","0") gives "... Parent TEXT default
                // '0'"; any other type puts the default in unquoted.
                if (string.IsNullOrEmpty(strDefaultValue))
                {
                    cmdCreate.CommandText = "alter table " + strTable + " add column " + strColumn + " " + strType;
                }
                else if (strType.Trim().Equals("TEXT"))
                {
                    cmdCreate.CommandText = "alter table " + strTable + " add column " + strColumn + " " + strType + " default '" + strDefaultValue + "'";
                }
                else
                {
                    cmdCreate.CommandText = "alter table " + strTable + " add column " + strColumn + " " + strType + " default " + strDefaultValue;
                }
                // Fails when the column already exists; the empty catch below turns that into a
                // no-op.
                cmdCreate.ExecuteNonQuery();
                cmdCreate.Dispose();
                dbConnection.Dispose();
            }
            catch
            {
            }

        }

        /// <summary>
        /// Builds one ALTER statement from three parallel arrays: every column except the last is
        /// added inside the loop followed by a comma, and the last one closes the statement.
        /// </summary>
        static void AddColumns(string strTable, string[] strColumns, string[] strTypes, string[] strDefaultValue, string strDbPath)
        {
            try
            {
                using SQLiteConnection dbConnection = new SQLiteConnection("Data Source=" + strDbPath);
                dbConnection.Open();
                SQLiteCommand cmdCreate = dbConnection.CreateCommand();
                cmdCreate.CommandText = "alter table " + strTable + " add column ";

                // Stops one short of the end, because the final column is written without a
                // trailing comma below.
                for (int i = 0; i < strColumns.Count() - 1; i++)
                {
                    if (string.IsNullOrEmpty(strDefaultValue[i]))
                    {
                        cmdCreate.CommandText = cmdCreate.CommandText + "'" + strColumns[i] + "' " + strTypes[i] + ", ";
                    }
                    else if (strTypes[i].Trim().Equals("TEXT"))
                    {
                        cmdCreate.CommandText = cmdCreate.CommandText + "'" + strColumns[i] + "' " + strTypes[i] + " default '" + strDefaultValue[i] + "', ";
                    }
                    else
                    {
                        cmdCreate.CommandText = cmdCreate.CommandText + "'" + strColumns[i] + "' " + strTypes[i] + " default " + strDefaultValue[i] + ", ";
                    }
                }

                // The final column is written with a default clause whatever its default value is,
                // quoted when its type is exactly TEXT.
                if (strTypes[strColumns.Count() - 1].Trim().Equals("TEXT"))
                {
                    cmdCreate.CommandText = cmdCreate.CommandText + "'" + strColumns[strColumns.Count() - 1] + "' " + strTypes[strColumns.Count() - 1] + " default '" + strDefaultValue[strColumns.Count() - 1] + "'";
                }
                else
                {
                    cmdCreate.CommandText = cmdCreate.CommandText + "'" + strColumns[strColumns.Count() - 1] + "' " + strTypes[strColumns.Count() - 1] + " default " + strDefaultValue[strColumns.Count() - 1];
                }

                cmdCreate.ExecuteNonQuery();
                cmdCreate.Dispose();
                dbConnection.Dispose();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Makes the Version table hold strVersion: if no row already matches, every row is removed
        /// and one new row is inserted, so the table ends up with exactly that value.
        /// </summary>
        static void InsertVersion(string strVersion, String strDbPath)
        {
            try
            {
                Boolean bVersion = false;
                using SQLiteConnection dbConnection = new SQLiteConnection("Data Source=" + strDbPath);
                dbConnection.Open();

                SQLiteCommand cmdSelect = dbConnection.CreateCommand();
                cmdSelect.CommandText = "select VersionNumber from Version";
                SQLiteDataAdapter dbAdapter = new SQLiteDataAdapter();
                dbAdapter.SelectCommand = cmdSelect;
                DataSet dsResult = new DataSet();
                dbAdapter.Fill(dsResult, "Version");
                // Compares the text of each stored VersionNumber with strVersion; a single match
                // leaves the table untouched.
                for (int i = 0; i < dsResult.Tables["Version"].Rows.Count; i++)
                {
                    if (dsResult.Tables["Version"].Rows[i]["VersionNumber"].ToString().Equals(strVersion))
                    {
                        bVersion = true;
                        break;
                    }
                }

                // Example: a table holding only an empty value, when called with "0", has no
                // match, so it is cleared and "0" is inserted; the next UpdateVersion then has a
                // row to change.
                if (!bVersion)
                {
                    DeleteVersion(strDbPath);
                    // The select command is reused for the insert; the value is bound as a
                    // parameter rather than joined into the SQL text.
                    cmdSelect.CommandText = "insert into 'Version' values(@version);";
                    cmdSelect.Parameters.AddWithValue("@version", strVersion);
                    cmdSelect.ExecuteNonQuery();
                }
                cmdSelect.Dispose();
                dbConnection.Dispose();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Removes every row from Version on its own connection; the error is swallowed if the
        /// table is missing.
        /// </summary>
        static void DeleteVersion(String strDbPath)
        {
            try
            {
                using SQLiteConnection dbConnection = new SQLiteConnection("Data Source=" + strDbPath);
                dbConnection.Open();
                SQLiteCommand cmdDelete = dbConnection.CreateCommand();
                cmdDelete.CommandText = "delete from Version;";
                cmdDelete.ExecuteNonQuery();
                cmdDelete.Dispose();
                dbConnection.Dispose();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sets VersionNumber on every row of Version; when the table has no rows nothing changes,
        /// which is why callers put a row in first with InsertVersion.
        /// </summary>
        static void UpdateVersion(string strVersion, String strDbPath)
        {
            try
            {
                using SQLiteConnection dbConnection = new SQLiteConnection("Data Source=" + strDbPath);
                dbConnection.Open();
                SQLiteCommand cmdCreate = dbConnection.CreateCommand();
                cmdCreate.CommandText = "update 'Version' set VersionNumber=@version";
                cmdCreate.Parameters.AddWithValue("@version", strVersion);
                cmdCreate.ExecuteNonQuery();
                cmdCreate.Dispose();
                dbConnection.Dispose();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Builds "create table 'T' ('f1' type1, ..., 'fN' typeN[, constraints])" from parallel
        /// arrays; strFields and strTypes must be the same length and hold at least one entry.
        /// </summary>
        static void AddTable(string strTable, string[] strFields, string[] strTypes, string strConstraints, string strDbPath)
        {
            try
            {
                using SQLiteConnection dbConnection = new SQLiteConnection("Data Source=" + strDbPath);
                dbConnection.Open();
                SQLiteCommand cmdCreate = dbConnection.CreateCommand();
                // Table and field names are wrapped in single quotes, which SQLite accepts as
                // identifiers in a CREATE TABLE statement.
                cmdCreate.CommandText = "create table '" + strTable + "' (";

                // Every field except the last is added with a trailing comma; the last is added
                // below so it can end the list.
                for (int i = 0; i < strFields.Length - 1; i++)
                {
                    cmdCreate.CommandText = cmdCreate.CommandText + "'" + strFields[i] + "' " + strTypes[i] + ", ";
                }
                // Example: ("Crypto", {"key"}, {"TEXT"}, "") gives "create table 'Crypto' ('key'
                // TEXT)"; with "PRIMARY KEY(Reader_Name)" the constraint follows a comma before
                // the closing parenthesis.
                if (string.IsNullOrEmpty(strConstraints))
                {
                    cmdCreate.CommandText = cmdCreate.CommandText + "'" + strFields[strFields.Length - 1] + "' " + strTypes[strTypes.Length - 1] + ")";
                }
                else
                {
                    cmdCreate.CommandText = cmdCreate.CommandText + "'" + strFields[strFields.Length - 1] + "' " + strTypes[strTypes.Length - 1] + ", " + strConstraints + ")";
                }
                cmdCreate.ExecuteNonQuery();
                cmdCreate.Dispose();
                dbConnection.Dispose();

            }
            catch (Exception ex)
            {
                // Only the message is printed and the caller goes on, so an existing table does
                // not stop CreateDatabase or an upgrade step.
                System.Console.WriteLine(ex.Message);
            }
        }

        static void InsertInfo(string strTable, string[] strFields, string[] strTypes, string[] strValues, string strDbPath)
        {
            try
            {
                using SQLiteConnection dbConnection = new SQLiteConnection("Data Source=" + strDbPath);
                dbConnection.Open();
                SQLiteCommand cmdInsert = dbConnection.CreateCommand();
                // Builds the column list first, for example "insert into 'LanguageApplied' (Name,
                // Language)values(" for the language table.
                cmdInsert.CommandText = "insert into '" + strTable + "' (";

                for (int i = 0; i < strFields.Length - 1; i++)
                {
                    cmdInsert.CommandText = cmdInsert.CommandText + strFields[i] + ", ";
                }
                cmdInsert.CommandText = cmdInsert.CommandText + strFields[strFields.Length - 1] + ")values(";

                for (int i = 0; i < strFields.Length - 1; i++)
                {
                    // The type must equal "string", "text" or "int" (case-insensitive) for that
                    // column to receive a placeholder and a value; "TEXT NOT NULL" does not match.
                    if (strTypes[i].ToLower().Equals("string") || strTypes[i].ToLower().Equals("text"))
                    {
                        // Example: for {"TEXT","TEXT"} this loop writes "@p0, " and binds @p0 to
                        // "en-US", and the final branch writes "@p1);" bound to "EnglishUS".
                        cmdInsert.CommandText = cmdInsert.CommandText + "@p" + i + ", ";
                        cmdInsert.Parameters.AddWithValue("@p" + i, strValues[i]);
                    }
                    else if (strTypes[i].ToLower().Equals("int"))
                    {
                        cmdInsert.CommandText = cmdInsert.CommandText + "@p" + i + ", ";
                        cmdInsert.Parameters.AddWithValue("@p" + i, strValues[i]);
                    }

                }
                // The last value closes the statement with ");", the same way the last field
                // closes the column list above.
                if (strTypes[strFields.Length - 1].ToLower().Equals("string") || strTypes[strFields.Length - 1].ToLower().Equals("text"))
                {
                    cmdInsert.CommandText = cmdInsert.CommandText + "@p" + (strFields.Length - 1) + ");";
                    cmdInsert.Parameters.AddWithValue("@p" + (strFields.Length - 1), strValues[strFields.Length - 1]);
                }
                else if (strTypes[strFields.Length - 1].ToLower().Equals("int"))
                {
                    cmdInsert.CommandText = cmdInsert.CommandText + "@p" + (strFields.Length - 1) + ");";
                    cmdInsert.Parameters.AddWithValue("@p" + (strFields.Length - 1), strValues[strFields.Length - 1]);
                }
                // A failing insert, such as one with a duplicate key or a missing table, is
                // swallowed by the empty catch.
                cmdInsert.ExecuteNonQuery();
                cmdInsert.Dispose();
                dbConnection.Dispose();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Returns every row of strTable in a DataSet whose DataTable is named after the table; on
        /// any error the DataSet is returned empty, with no such table.
        /// </summary>
        static DataSet FetchAllInfo(string strTable, string strDbPath)
        {
            DataSet dsResult = new DataSet();

            try
            {
                using SQLiteConnection dbConnection = new SQLiteConnection("Data Source=" + strDbPath);
                dbConnection.Open();
                using SQLiteCommand cmdSelect = dbConnection.CreateCommand();
                // The table name is joined into the SQL unquoted, so it must be a plain
                // identifier.
                cmdSelect.CommandText = "select * from " + strTable;
                using SQLiteDataAdapter dbAdapter = new SQLiteDataAdapter();
                dbAdapter.SelectCommand = cmdSelect;
                // Fill names the resulting DataTable strTable, which is how UpgradeDatabase finds
                // it through ds.Tables["Version"].
                dbAdapter.Fill(dsResult, strTable);
            }
            catch
            {
            }
            // Callers have to check for the named table before reading rows, because a failed
            // query returns a DataSet with no tables.
            return dsResult;
        }

        /// <summary>
        /// Reports whether a table or view with the given name exists in the main or temporary
        /// schema; any error yields false.
        /// </summary>
        static Boolean TableExists(string strTable, string strDbPath)
        {
            Boolean bExists = false;

            try
            {
                using SQLiteConnection dbConnection = new SQLiteConnection("Data Source=" + strDbPath);
                dbConnection.Open();
                using SQLiteCommand cmdSelect = dbConnection.CreateCommand();
                // Lists user table and view names from both sqlite_master and sqlite_temp_master,
                // and leaves out SQLite's internal sqlite_ objects.
                cmdSelect.CommandText = "SELECT name FROM sqlite_master WHERE type IN ('table','view') AND name NOT LIKE 'sqlite_%' UNION ALL SELECT name FROM sqlite_temp_master WHERE type IN ('table','view') ORDER BY 1";
                using SQLiteDataAdapter dbAdapter = new SQLiteDataAdapter();
                dbAdapter.SelectCommand = cmdSelect;
                DataSet dsResult = new DataSet();
                dbAdapter.Fill(dsResult, "sqlite_master");
                foreach (DataRow row in dsResult.Tables["sqlite_master"].Rows)
                {
                    // The name compare is exact and case-sensitive, so "version" does not match a
                    // table created as "Version".
                    if (row["name"].ToString().Equals(strTable))
                    {
                        bExists = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
            }
            // Stays false when the query fails or no name matches.
            return bExists;
        }
    }
}
