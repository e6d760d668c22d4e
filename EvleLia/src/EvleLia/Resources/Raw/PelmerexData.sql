-- PelmerexData.db, the program's local database: its tables, then the rows that the code reads or
-- updates but never inserts. The build makes the package file PelmerexData.db from this text with
-- the sqlite3 tool (005_EvleLia/PackageFiles.targets); App.LocalSettings copies it on first start.
--
-- Every value is bound as text, so ids, flags, counts and sizes are INTEGER (or REAL) columns: their
-- affinity turns '1' into 1 for comparisons, joins, sums and sorting. Reads copy NOT NULL, UNIQUE and
-- primary keys onto the in-memory tables, so there are none beyond the INTEGER PRIMARY KEY ids that
-- the code has generated for it; the logical keys are kept by the code's own NOT EXISTS guards.

CREATE TABLE zp_Settings (SettingName TEXT, SettingValue TEXT);

CREATE TABLE zp_Text_Languages (TextLanguageID INTEGER PRIMARY KEY, LanguageName TEXT);
CREATE TABLE zp_Text_Tags (TextTagID INTEGER PRIMARY KEY, Tag TEXT);
CREATE TABLE zp_Text (TextLanguageID INTEGER, TextTagID INTEGER, Text TEXT);

CREATE TABLE zp_Logins (LoginID INTEGER PRIMARY KEY, LoginToken TEXT, DisplayName TEXT, Subscription TEXT,
    Status TEXT, Owner INTEGER, Storage REAL, StorageUsed REAL, FirstUploadComplete INTEGER, ModifyDate TEXT,
    UserModified INTEGER);

-- A project row, with its merge and history rows (MergeProjectID / HistoryProjectID = the main ProjectID, else -1).
CREATE TABLE zp_Projects (ProjectID INTEGER PRIMARY KEY, ProjectUserToken TEXT, MergeProjectID INTEGER,
    HistoryProjectID INTEGER, DisplayName TEXT, ProjectType TEXT, Owner INTEGER, LocalRootFolder TEXT,
    RequireSyncDown INTEGER, FullCheck INTEGER, SuspendWatcherStart TEXT, SuspendWatcherEnd TEXT,
    SyncDownAvailable INTEGER DEFAULT 0, SendEmails INTEGER,
    LastItemDownloadToken TEXT DEFAULT '00000000-0000-0000-0000-000000000000');
CREATE TABLE zp_Projects_Folders (FolderID INTEGER PRIMARY KEY, ProjectID INTEGER, FolderPath TEXT, FolderName TEXT,
    Status TEXT, CreateDate TEXT, UserCreated INTEGER, ModifyDate TEXT, UserModified INTEGER);
CREATE TABLE zp_Projects_Files (FileID INTEGER PRIMARY KEY, ProjectID INTEGER, FolderID INTEGER, FileName TEXT,
    FileSize INTEGER, Status TEXT, FileModifyDate TEXT, CreateDate TEXT, UserCreated INTEGER, ModifyDate TEXT,
    UserModified INTEGER, LastSyncDownDate TEXT);
CREATE TABLE zp_Projects_Exclusions (ProjectID INTEGER, ExcludedFolder TEXT, ExcludedExtension TEXT, ExcludedFile TEXT);
CREATE TABLE zp_Projects_Users (ProjectUserID INTEGER PRIMARY KEY, ProjectID INTEGER, ExternalToken TEXT, Name TEXT,
    Email TEXT, DeviceName TEXT, ShareType INTEGER, ShareDate TEXT);
CREATE TABLE zp_Projects_Users_Usage (ProjectUserUsageID INTEGER PRIMARY KEY, ProjectUserID INTEGER,
    TransferType TEXT, TransferStatus TEXT, TransferDate TEXT);
CREATE TABLE zp_Projects_Download_Items (ProjectID INTEGER, ItemType TEXT, Location TEXT, Status TEXT, Size INTEGER,
    LastModified TEXT);
CREATE TABLE zp_Projects_FullCheck_Folders (FullCheckFolderID INTEGER PRIMARY KEY, ProjectID INTEGER, FolderPath TEXT,
    FolderName TEXT);
CREATE TABLE zp_Projects_FullCheck_Files (FullCheckFileID INTEGER PRIMARY KEY, ProjectID INTEGER, FileID INTEGER,
    FileName TEXT, FileSize INTEGER, FolderPath TEXT, FolderName TEXT, ModifyDate TEXT);
CREATE TABLE zp_Projects_Files_Clashes (FileClashID INTEGER PRIMARY KEY, FileID INTEGER);
CREATE TABLE zp_Projects_Files_Clashes_Details (FileClashID INTEGER);
CREATE TABLE zp_Projects_Files_Warnings (FileID INTEGER);
CREATE TABLE zp_Projects_History (HistoryToken TEXT, HistoryProjectID INTEGER, ScheduledDate TEXT, HistoryDate TEXT,
    Status TEXT, FolderPath TEXT);
CREATE TABLE zp_Projects_Merges_Files (MergeProjectID INTEGER, MergeFolder TEXT, FileName TEXT, ActionType TEXT,
    Status TEXT, CreateDate TEXT, ModifyDate TEXT);
CREATE TABLE zp_Projects_Linked (ProjectLinkID INTEGER PRIMARY KEY, ProjectID INTEGER, ProjectToken TEXT,
    ProjectName TEXT);
CREATE TABLE zp_Projects_Locks (ProjectID INTEGER, Value TEXT, LockType INTEGER, Status TEXT, UserCreated INTEGER,
    CreateDate TEXT, UserModified INTEGER, ModifyDate TEXT);
CREATE TABLE zp_Projects_BravoVans (BravoVanID INTEGER PRIMARY KEY, BravoVanToken TEXT, ProjectID INTEGER,
    DisplayName TEXT, Version TEXT, UserToken TEXT, CreateDate TEXT);
CREATE TABLE zp_Projects_BravoVans_Items (BravoVanItemID INTEGER PRIMARY KEY, BravoVanID INTEGER, ItemData TEXT,
    ExtraData TEXT, ItemType TEXT, UniqueAccess TEXT, AddedOn TEXT, AddedBy TEXT, Status TEXT, UserCreated INTEGER,
    CreateDate TEXT, UserModified INTEGER, ModifyDate TEXT);
CREATE TABLE zp_Projects_BravoVans_Users (BravoVanUserID INTEGER PRIMARY KEY, BravoVanID INTEGER, UserToken TEXT,
    Name TEXT, IsMergeManager TEXT, AccessType INTEGER, Status TEXT, CreateDate TEXT, ModifyDate TEXT);

-- One row a transfer; ErrorCode NULL means no error.
CREATE TABLE zp_Sync_Projects (SyncID INTEGER PRIMARY KEY, ProjectID INTEGER, ClientToken TEXT, TransferToken TEXT,
    TransferType TEXT, TransferSize INTEGER, TransferStatus TEXT, ServerTransferStatus TEXT, ServerErrorMessage TEXT,
    EmailMessage TEXT, UpdateAccess INTEGER, ErrorCode TEXT, CreateDate TEXT, ModifyDate TEXT);
CREATE TABLE zp_Sync_Projects_Blocks (BlockID INTEGER PRIMARY KEY, SyncID INTEGER, BlockNumber INTEGER,
    BlockChain TEXT, BlockStatus TEXT, CreateDate TEXT, ModifyDate TEXT);
CREATE TABLE zp_Sync_Projects_Files (SyncID INTEGER, FilePath TEXT, Status TEXT);
CREATE TABLE zp_Sync_Projects_Folders (SyncID INTEGER, FolderPath TEXT, Status TEXT);
CREATE TABLE zp_Sync_Projects_Status (SyncProjectStatusID INTEGER PRIMARY KEY, SyncID INTEGER, SyncStatusID INTEGER,
    Description TEXT, Value INTEGER, MaxValue INTEGER, CreateDate TEXT);
CREATE TABLE zp_Sync_Projects_Errors (SyncID INTEGER, Error TEXT, CreateDate TEXT);
CREATE TABLE zp_Sync_Projects_Messages (SyncID INTEGER);
CREATE TABLE zp_Sync_Restarts (SyncID INTEGER, RestartClientStatus TEXT, RestartServerStatus TEXT, Status TEXT,
    CreateDate TEXT, ModifyDate TEXT);
-- The stages of a transfer: the client's (UploadStates / DownloadStates names) and the server's status
-- names on one OrderBy scale a transfer type; the current stage is the further of the two.
CREATE TABLE zp_Sync_Statuses (SyncStatusID INTEGER PRIMARY KEY, SyncType TEXT, StatusName TEXT, IsClient INTEGER,
    OrderBy INTEGER, Description TEXT);
-- A critical code stops the transfer and is kept until the code that set it clears it.
CREATE TABLE zp_Sync_ErrorCodes (ErrorCodeID INTEGER PRIMARY KEY, ErrorCode TEXT, IsCritical INTEGER, Description TEXT);


-- The settings. The endpoints point at the server on this machine (stubs/); EULA and DEVICETOKEN are
-- inserted by the code.
INSERT INTO zp_Settings (SettingName, SettingValue) VALUES
    ('VTOKEN', 'E517ABE6-51E2-4E63-ACE1-65DCBAA59024'),
    ('VNO', '1.0.0'),
    ('INSTALLVNO', '1.0.0'),
    ('PACKAGEVNO', '1.0.0'),
    ('BUILDTYPE', 'UAT'),
    ('LOGGEDIN', '-1'),
    ('LANGUAGE', '1'),
    ('REALTIMESYNC', '1900-01-01 00:00:00.000'),
    ('REALTIMESYNCPENDING', '1900-01-01 00:00:00.000'),
    ('ENDPOINT', 'http://127.0.0.1:5080/PelmerexService/PelmerexService.asmx'),
    ('XMLNS', 'urn:pelmerex/'),
    ('STATUSENDPOINT', 'http://127.0.0.1:5080/PelmerexStatus/PelmerexStatus.asmx'),
    ('STATUSXMLNS', 'urn:pelmerex/'),
    ('WEBSITE', '127.0.0.1:5080'),
    ('WEBSITE_ACCOUNT', '127.0.0.1:5080');

INSERT INTO zp_Sync_Statuses (SyncType, StatusName, IsClient, OrderBy, Description) VALUES
    ('SYNCUP', 'ServerHandshake', 1, 1, 'Contacting the server'),
    ('SYNCUP', 'FullCheck', 1, 2, 'Checking the project folder'),
    ('SYNCUP', 'PrepareChanges', 1, 3, 'Finding your changes'),
    ('SYNCUP', 'BuildOutput', 1, 4, 'Packing your changes'),
    ('SYNCUP', 'BuildManifest', 1, 5, 'Preparing the upload'),
    ('SYNCUP', 'SendManifest', 1, 6, 'Preparing the upload'),
    ('SYNCUP', 'SendBlocks', 1, 7, 'Uploading'),
    ('SYNCUP', 'AwaitServerCompletion', 1, 8, 'Waiting for the server'),
    ('SYNCUP', 'CleaningTempData', 1, 9, 'Cleaning up'),
    ('SYNCUP', 'Complete', 1, 10, 'Upload complete'),
    ('SYNCUP', 'REQUESTED', 0, 1, 'Upload requested'),
    ('SYNCUP', 'CLEANING', 0, 9, 'Cleaning up'),
    ('SYNCUP', 'COMPLETE', 0, 10, 'Upload complete'),
    ('SYNCDOWN', 'ServerHandshake', 1, 1, 'Contacting the server'),
    ('SYNCDOWN', 'FullCheck', 1, 2, 'Checking the project folder'),
    ('SYNCDOWN', 'AwaitStorageCheck', 1, 3, 'Waiting for the server'),
    ('SYNCDOWN', 'StorageCheck', 1, 4, 'Checking free disk space'),
    ('SYNCDOWN', 'AwaitBlockList', 1, 5, 'Waiting for the server'),
    ('SYNCDOWN', 'RetrieveBlockList', 1, 6, 'Preparing the download'),
    ('SYNCDOWN', 'DownloadBlocks', 1, 7, 'Downloading'),
    ('SYNCDOWN', 'DisableWatcher', 1, 8, 'Unpacking'),
    ('SYNCDOWN', 'ProcessFiles', 1, 9, 'Unpacking'),
    ('SYNCDOWN', 'ScheduleFullCheck', 1, 10, 'Checking the project folder'),
    ('SYNCDOWN', 'EnableWatcher', 1, 11, 'Finishing'),
    ('SYNCDOWN', 'CleaningTempData', 1, 12, 'Cleaning up'),
    ('SYNCDOWN', 'Complete', 1, 13, 'Download complete'),
    ('SYNCDOWN', 'REQUESTED', 0, 1, 'Download requested'),
    ('SYNCDOWN', 'AWAITING_STORAGE_CHECK', 0, 4, 'Checking free disk space'),
    ('SYNCDOWN', 'GETTING_FROM_S3', 0, 5, 'The server is preparing the download'),
    ('SYNCDOWN', 'READY_FOR_DOWNLOAD', 0, 6, 'Preparing the download'),
    ('SYNCDOWN', 'CLEANING', 0, 12, 'Cleaning up'),
    ('SYNCDOWN', 'COMPLETE', 0, 13, 'Download complete');

-- FORCE_STOP and FORCE_STOP_PERMANENT end a transfer; FULLCHECK holds transfers while a full check runs.
INSERT INTO zp_Sync_ErrorCodes (ErrorCode, IsCritical, Description) VALUES
    ('INVALID_VERSION', 0, 'This version is out of date. Please update.'),
    ('INVALID_USER', 0, 'Your login is no longer valid. Please log in again.'),
    ('SERVER_STATUS', 0, 'The server cannot be reached. Retrying.'),
    ('CONN_MAINT', 0, 'The server is down for maintenance. Retrying.'),
    ('CONN_UNAVAILABLE', 0, 'The server is unavailable. Retrying.'),
    ('FORCE_STOP', 1, 'The transfer was stopped.'),
    ('FORCE_STOP_PERMANENT', 1, 'The transfer was cancelled.'),
    ('FULLCHECK', 1, 'Waiting for the check of the project folder.'),
    ('DOWN_STORAGE', 0, 'There is not enough free disk space for this download.'),
    ('DOWN_HASH_MISMATCH', 0, 'A downloaded block was damaged. Retrying.'),
    ('DOWN_FILE_INVALID', 0, 'The downloaded file was damaged. Retrying.'),
    ('BLOCK_UPLOAD_FAIL', 0, 'A block failed to upload. Retrying.'),
    ('UPLOAD_FILE_IN_USE', 0, 'A file is in use by another program. Retrying.'),
    ('ERROR_UNKNOWN', 0, 'An unexpected error occurred. Retrying.');

-- The interface language and its display texts, one tag a line ('\n' in a text is a line break;
-- {0} is filled in by the code).
INSERT INTO zp_Text_Languages (TextLanguageID, LanguageName) VALUES (1, 'English');
CREATE TEMP TABLE English (Tag TEXT, Text TEXT);
INSERT INTO English (Tag, Text) VALUES
    ('AboutUs_About', 'Pelmerex keeps a project folder in step between you and the people you share it with: upload your changes, download theirs.'),
    ('AboutUs_Copyright', 'Copyright (c) Pelmerex. All rights reserved.'),
    ('AboutUs_Update_Available', 'A new version is available. Update now?'),
    ('AboutUs_Update_ERROR_GENERAL', 'The check for a new version failed. Please try again later.'),
    ('AboutUs_Update_Title', 'Update'),
    ('AboutUs_Update_UpToDate', 'You have the latest version.'),
    ('About_Button_Website', 'Website'),
    ('About_Title', 'About'),
    ('Attach_Attach_NoToken', 'Please enter the access token you were sent.'),
    ('Attach_Attach_Title', 'Attach project'),
    ('AutoLogout_Message_RemovedUser', 'You have been logged out because this account was removed.'),
    ('AutoLogout_Title', 'Logged out'),
    ('LogIn_LogIn_NoDetails', 'Please enter your email address and password.'),
    ('Login_Content', 'No account yet?'),
    ('Login_ContentLinkText', 'Register here'),
    ('Login_Description', 'Log in to upload, download and share your projects.'),
    ('Login_Login_ERROR_GENERAL', 'Logging in failed. Please try again later.'),
    ('Login_Login_ERROR_PELMEREXOUTOFDATE', 'This version is out of date and must be updated before you log in. Update now?'),
    ('Login_Login_Incorrect', 'The email address or password is incorrect.'),
    ('Main_Button_Login', 'Log in'),
    ('Main_Button_Logout', 'Log out'),
    ('Main_Delete_Confirm', 'Disconnect this project from this computer? The files on disk are kept.'),
    ('Main_Delete_Title', 'Disconnect project'),
    ('Main_FolderSet_InUse', 'This folder is already used by another project. Please choose another folder.'),
    ('Main_Logout_Confirm', 'Are you sure you want to log out?'),
    ('Main_Open_Project_Content', 'The project folder {0} cannot be found.'),
    ('Main_Open_Project_Title', 'Open project'),
    ('Main_Register_ERROR_GENERAL', 'The project could not be attached. Please try again later.'),
    ('Main_Register_ERROR_PELMEREXOUTOFDATE', 'This version is out of date and must be updated before you attach a project. Update now?'),
    ('Main_Register_Invalid', 'This access token is not valid.'),
    ('Main_Register_Title', 'Attach project'),
    ('Main_SyncDown_Denied', 'This project cannot be downloaded right now.'),
    ('Main_SyncDown_DownRequired', 'Please download the latest changes first.'),
    ('Main_SyncDown_ERROR_GENERAL', 'The download could not be started. Please try again later.'),
    ('Main_SyncDown_ERROR_PELMEREXOUTOFDATE', 'This version is out of date and must be updated before you download. Update now?'),
    ('Main_SyncDown_LocalStorage', 'There is not enough free space on this computer for the download.'),
    ('Main_SyncDown_NoFolder', 'The project folder {0} cannot be found.'),
    ('Main_SyncDown_Title', 'Download'),
    ('Main_SyncUp_Denied', 'This project cannot be uploaded right now.'),
    ('Main_SyncUp_ERROR_GENERAL', 'The upload could not be started. Please try again later.'),
    ('Main_SyncUp_ERROR_PELMEREXOUTOFDATE', 'This version is out of date and must be updated before you upload. Update now?'),
    ('Main_SyncUp_FileSize', 'The upload is larger than your storage allows.'),
    ('Main_SyncUp_LocalStorage', 'There is not enough free space on this computer for the upload.'),
    ('Main_SyncUp_NoFolder', 'The project folder {0} cannot be found.'),
    ('Main_SyncUp_Title', 'Upload'),
    ('Main_Sync_ProjectUnavailable', 'This project is not available.'),
    ('Main_Sync_ReleaseInProgress', 'A release of this project is in progress. Please try again later.'),
    ('Main_Sync_SQLError', 'The local database could not be read.'),
    ('Main_Sync_TeamLeader', 'Only the team leader can do this for this project.'),
    ('ManageProjectSummary_Disconnect_DefaultError', 'The project could not be disconnected. Please try again later.'),
    ('ManageProjectSummary_Disconnect_ERROR_PELMEREXOUTOFDATE', 'This version is out of date and must be updated before you disconnect a project. Update now?'),
    ('Menu_About', 'About'),
    ('NoSubscription_Content_NotOwner', 'The owner of this account has no active subscription.'),
    ('NoSubscription_Content_Owner', 'Your account has no active subscription. Subscribe to upload, download and share.'),
    ('NoSubscription_Description_Owner', 'No subscription'),
    ('ShareFolderExists_Label_Main', 'This folder is inside a project that is already shared.'),
    ('ShareFolderFolderSpace_Label_Main', 'Folder names in this path end in a space. Please rename them or choose another folder.'),
    ('ShareFolderParent_Label_Main', 'This folder contains a project that is already shared.'),
    ('ShareFolderRestricted_Label_Main', 'This folder cannot be shared. Please choose a folder of your own.'),
    ('ShareFolderSub_Button_Subscribe', 'Subscribe'),
    ('ShareFolder_Backup_Confirm', 'No one is invited, so this folder will be backed up for you only. Continue?'),
    ('ShareFolder_Backup_Title', 'Back up folder'),
    ('ShareFolder_Browse_AnotherOwner', 'This folder belongs to a project owned by someone else.'),
    ('ShareFolder_Browse_CriticalError', 'The last transfer of this project failed. Please resolve that first.'),
    ('ShareFolder_Browse_DefaultError', 'This folder cannot be shared.'),
    ('ShareFolder_Browse_Title', 'Choose folder'),
    ('ShareFolder_Purchase_Error', 'The purchase page could not be opened. Please try again later.'),
    ('ShareFolder_Purchase_LoginError', 'Signing in to your account failed. Please log in again.'),
    ('ShareFolder_Register_ERROR_GENERAL', 'The folder could not be shared. Please try again later.'),
    ('ShareFolder_Share_Confirm', 'Share this folder with the people listed?'),
    ('ShareFolder_Share_ERROR_PELMEREXOUTOFDATE', 'This version is out of date and must be updated before you share. Update now?'),
    ('ShareFolder_Share_InvalidUnity', 'This folder is not a Unity project.'),
    ('ShareFolder_Share_LoginToken', 'Your login has expired. Please log in again.'),
    ('ShareFolder_Share_MissingMessage', 'Please add a message for the people you invite.'),
    ('ShareFolder_Share_SubFail', 'Sharing needs an active subscription.'),
    ('ShareFolder_Share_Title', 'Share folder'),
    ('ShareFolder_Subscribe_ERROR_GENERAL', 'The subscription page could not be opened. Please try again later.'),
    ('ShareFolder_Subscribe_Error', 'The subscription page could not be opened. Please try again later.'),
    ('ShareFolder_Subscribe_LoginError', 'Signing in to your account failed. Please log in again.'),
    ('ShareProject_Path', 'No folder chosen'),
    ('SpaceRequired_Label_Main', 'Your account needs {0} more storage for this. Buy more storage?'),
    ('SpaceRequired_Share_NotOwner', 'The account owner needs {0} more storage for this share.'),
    ('SpaceRequired_Upload_NotOwner', 'The account owner needs {0} more storage for this upload.'),
    ('Subscribe_Content', 'Subscribe to upload, download and share your projects.'),
    ('Subscribe_ContentLinkText', 'Subscribe'),
    ('Update_Update_Fail', 'The update failed. Please try again later.'),
    ('Update_Update_OldVersion', 'This version is too old to update itself. Please download the new version from the website.'),
    ('UploadsAndDownloads_Description', 'Your projects, with the changes waiting to be uploaded or downloaded.');
INSERT INTO zp_Text_Tags (Tag) SELECT Tag FROM English;
INSERT INTO zp_Text (TextLanguageID, TextTagID, Text)
    SELECT 1, TextTagID, English.Text FROM English INNER JOIN zp_Text_Tags USING (Tag);
