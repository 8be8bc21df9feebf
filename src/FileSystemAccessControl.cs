/*
 * Creates directories and rewrites the Windows access rules on directories and files. Each public
 * string entry point returns at once on a null or empty path, wraps the path in a DirectoryInfo or
 * FileInfo, and hands it to an overload. CreateDirectoryAndSetACL and SetFileACL strip explicit
 * and inherited rules with CleanAccessControlRules, then add Allow rules for the World SID and the
 * current user. ClearFolderAcls does the opposite: it walks a tree, taking ownership and adding a
 * World FullControl rule to every directory and file. Ownership is taken under the TakeOwnership
 * privilege, and a failure there is logged and ignored.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using ProcessPrivileges;

namespace Intel.SBA.Utils
{
    public class FileSystemAccessControl
    {
        /// <summary>
        /// Cached World SID, read only by the clear methods; the create and set methods build an
        /// equal SID on each call.
        /// </summary>
        private static readonly SecurityIdentifier _worldSecurityIdentifier = new System.Security.Principal.SecurityIdentifier(WellKnownSidType.WorldSid, null);

        public static void CreateDirectoryAndSetACL(string foldername, bool allowAllToWrite)
        {
            if (StringUtils.IsNullOrEmpty(foldername))
            {
                return;
            }

            DirectoryInfo info = new DirectoryInfo(foldername);
            CreateDirectoryAndSetACL(info, allowAllToWrite);
        }

        /// <summary>
        /// An existing directory has its ownership taken first so that the read and write of its
        /// access control below can succeed; a new one is created with its inherited rules. The
        /// final ACL holds World Read, World Write when allowAllToWrite is set, and current-user
        /// Read, Write and ChangePermissions. The rules carry no inheritance flags, so they cover
        /// the directory itself, not the files in it.
        /// </summary>
        public static void CreateDirectoryAndSetACL(DirectoryInfo directoryInfo, bool allowAllToWrite)
        {
            //take ownership
            if (directoryInfo.Exists)
            {
                TakeDirectoryOwnership(directoryInfo);
            }
            else
            {
                directoryInfo.Create();
            }

            DirectorySecurity security = directoryInfo.GetAccessControl();
            // Only the in-memory descriptor is emptied here; nothing reaches disk until
            // SetAccessControl at the end, so an exception before then leaves the directory as it
            // was.
            CleanAccessControlRules(security);

            SecurityIdentifier everyoneIdentifier = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
            WindowsIdentity windowsIdentity = WindowsIdentity.GetCurrent();
            // With no current identity, no rule is added, and the protected descriptor is written
            // with its rules removed.
            if (windowsIdentity != null)
            {
                SecurityIdentifier ownerIdentifier = windowsIdentity.User;

                // this is an application level folder it should have defined ACL
                security.AddAccessRule(new FileSystemAccessRule(everyoneIdentifier, FileSystemRights.Read, AccessControlType.Allow));
                if (allowAllToWrite)
                {
                    security.AddAccessRule(new FileSystemAccessRule(everyoneIdentifier, FileSystemRights.Write, AccessControlType.Allow));
                }

                if (ownerIdentifier != null)
                {
                    security.AddAccessRule(new FileSystemAccessRule(ownerIdentifier, FileSystemRights.Read, AccessControlType.Allow));
                    security.AddAccessRule(new FileSystemAccessRule(ownerIdentifier, FileSystemRights.Write, AccessControlType.Allow));
                    security.AddAccessRule(new FileSystemAccessRule(ownerIdentifier, FileSystemRights.ChangePermissions, AccessControlType.Allow));
                }
                else
                {
                    // The World rules above have already been added, so the directory still gets
                    // them even though the user rules are missing.
                    SbaLogger.Instance.Warning(string.Format("Failed to set access rule on {0} to the current user", directoryInfo.Name));
                }
            }

            // Writes the whole descriptor in one call; any failure is thrown to the caller because
            // this method has no catch.
            directoryInfo.SetAccessControl(security);
        }

        public static void SetFileACL(string fileName, bool allowOwnerToWrite, bool allowAllToRead)
        {
            if (StringUtils.IsNullOrEmpty(fileName))
            {
                return;
            }

            FileInfo info = new FileInfo(fileName);
            SetFileACL(info, allowOwnerToWrite, allowAllToRead,false);
        }
        
        /// <summary>
        /// No ownership is taken here, so callers that may not own the file call TakeFileOwnership
        /// first. For example, the .xml case (false, true, false) yields World Read plus owner Read
        /// and ChangePermissions, and the .bin case (true, false, false) yields owner Write, Read
        /// and ChangePermissions with nothing for World. If the user SID is null, no rule is added
        /// at all, unlike the directory version.
        /// </summary>
        public static void SetFileACL(FileInfo fileInfo, bool allowOwnerToWrite, bool allowAllToRead, bool allowAllToExecute = false)
        {
            FileSecurity security = fileInfo.GetAccessControl();
            CleanAccessControlRules(security);

            SecurityIdentifier everyoneIdentifier = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
            WindowsIdentity windowsIdentity = WindowsIdentity.GetCurrent();
            if (windowsIdentity != null)
            {
                SecurityIdentifier ownerIdentifier = windowsIdentity.User;

                if (ownerIdentifier != null)
                {
                    if (allowAllToRead)
                    {
                        security.AddAccessRule(new FileSystemAccessRule(everyoneIdentifier, FileSystemRights.Read, AccessControlType.Allow));
                        // Execute is granted only together with World Read; allowAllToExecute
                        // alone adds nothing.
                        if (allowAllToExecute)
                        {
                            security.AddAccessRule(new FileSystemAccessRule(everyoneIdentifier, FileSystemRights.ExecuteFile, AccessControlType.Allow));
                        }
                    }

                    if (allowOwnerToWrite)
                    {
                        security.AddAccessRule(new FileSystemAccessRule(ownerIdentifier, FileSystemRights.Write, AccessControlType.Allow));
                    }

                    security.AddAccessRule(new FileSystemAccessRule(ownerIdentifier, FileSystemRights.Read, AccessControlType.Allow));
                    security.AddAccessRule(new FileSystemAccessRule(ownerIdentifier, FileSystemRights.ChangePermissions, AccessControlType.Allow));
                }
            }

            fileInfo.SetAccessControl(security);
        }

        /// <summary>
        /// The privilege stays enabled for the whole creation and is released when the using block
        /// ends, including on the early return for an empty name.
        /// </summary>
        public static void CreateServiceRootDataFolder(string foldername)
        {
            //creating sba service root data folder (with all sub folders and files) ownership
            using (var enabler = new PrivilegeEnabler(System.Diagnostics.Process.GetCurrentProcess(), Privilege.TakeOwnership))
            {
                if (StringUtils.IsNullOrEmpty(foldername))
                {
                    return;
                }

                CreateServiceDataSubFolder(foldername);

                // create language sub folders
                foreach (string language in LocalizationHelper.SupportedLanguages)
                {
                    // Each supported language gets a subfolder under the root, and each subfolder
                    // is treated exactly like the root.
                    CreateServiceDataSubFolder(Path.Combine(foldername, language));
                }
            }
        }

        private static void CreateServiceDataSubFolder(string foldername)
        {
            DirectoryInfo info = new DirectoryInfo(foldername);
            // allowAllToWrite is false, so World only reads the data folders.
            CreateDirectoryAndSetACL(info, false);

            // clear acl to all files
            FileInfo[] files = info.GetFiles("*.xml");
            // Only files directly in this folder are handled. The .xml files become readable by
            // everyone, but not even the owner keeps write access.
            foreach (FileInfo fileInfo in files)
            {
                TakeFileOwnership(fileInfo);
                SetFileACL(fileInfo, false, true, false);
            }

            // clear acl to all files for security info files
            files = info.GetFiles("*.bin");
            // The .bin files get owner-only access with write, and no World rule.
            foreach (FileInfo fileInfo in files)
            {
                TakeFileOwnership(fileInfo);
                SetFileACL(fileInfo, true, false, false);
            }
        }

        public static void ClearFolderAcls(string folderName)
        {
            if (StringUtils.IsNullOrEmpty(folderName))
            {
                return;
            }

            DirectoryInfo info = new DirectoryInfo(folderName);
            ClearFolderAcls(info);
        }

        /// <summary>
        /// The walk is depth-first: this directory, then each subdirectory in full, then the files
        /// here. A missing directory ends that branch quietly. Errors on a directory propagate to
        /// the caller, while errors on a file are caught inside ClearFileAcls.
        /// </summary>
        private static void ClearFolderAcls(DirectoryInfo directoryInfo)
        {
            if (directoryInfo == null || !directoryInfo.Exists)
            {
                return;
            }

            TakeDirectoryOwnership(directoryInfo);

            // clear acl to this folder
            DirectorySecurity security = directoryInfo.GetAccessControl();
            // The rule is added to the existing ones rather than replacing them, so explicit
            // entries already there are kept. It has no inheritance flags, which is why each child
            // is visited explicitly below.
            security.AddAccessRule(new FileSystemAccessRule(_worldSecurityIdentifier, FileSystemRights.FullControl, AccessControlType.Allow));

            directoryInfo.SetAccessControl(security);

            // clear acl to all folders in the folder
            var directoryInfos = directoryInfo.GetDirectories();
            foreach (var subDirectoryInfo in directoryInfos)
            {
                ClearFolderAcls(subDirectoryInfo);
            }

            // clear acl to all files in the folder
            var filesInfo = directoryInfo.GetFiles();
            foreach (FileInfo fileInfo in filesInfo)
            {
                ClearFileAcls(fileInfo);
            }
        }

        /// <summary>
        /// Set Proccess Token permissions so it would be able to take ownership to files.
        /// </summary>
        private static void TakeDirectoryOwnership(DirectoryInfo directoryInfo)
        {
            // The fresh descriptor carries only an owner, so the write changes the owner and not
            // the access rules. SetOwner gets the current user's SID, and the enabled privilege
            // lets the process claim ownership without existing rights. Any exception, including a
            // null SID, is logged at verbose level and swallowed, so a later GetAccessControl may
            // be the call that fails.
            try
            {
                using (var privilegeEnabler = new PrivilegeEnabler(System.Diagnostics.Process.GetCurrentProcess(), Privilege.TakeOwnership))
                {
                    // set directory owner permissions
                    var sec = new DirectorySecurity();
                    sec.SetOwner(WindowsIdentity.GetCurrent().User);

                    Directory.SetAccessControl(directoryInfo.FullName, sec);
                }
            }
            catch (Exception e)
            {
                // ignore owner setting if it fails and log for further debugging
                SbaLogger.Instance.Verbose(e);
            }
        }

        /// <summary>
        /// Set Proccess Token permissions so it would be able to take ownership to files.
        /// </summary>
        private static void TakeFileOwnership(FileInfo fileInfo)
        {
            // Same owner-only write as for directories, applied to a single file; failures are
            // logged and swallowed.
            try
            {
                using (var privilegeEnabler = new PrivilegeEnabler(System.Diagnostics.Process.GetCurrentProcess(), Privilege.TakeOwnership))
                {
                    // set file owner permissions
                    var sec = new FileSecurity();
                    sec.SetOwner(WindowsIdentity.GetCurrent().User);

                    File.SetAccessControl(fileInfo.FullName, sec);
                }
            }
            catch (Exception e)
            {
                // ignore owner setting if it fails and log for further debugging
                SbaLogger.Instance.Verbose(e);
            }
        }
        /// <summary>
        /// This public overload always takes ownership before adding the World FullControl rule.
        /// </summary>
        public static void ClearFileAcls(string filename)
        {
            ClearFileAcls(new FileInfo(filename));
        }


        public static void ClearFileAcls(string filename, bool takeFileOwnership)
        {
            ClearFileAcls(new FileInfo(filename), takeFileOwnership);
        }

        private static void ClearFileAcls(FileInfo file)
        {
            ClearFileAcls(file, true);
        }

        /// <summary>
        /// Every exception, such as a missing file or denied access, is printed to the console
        /// rather than logged, and the method never throws.
        /// </summary>
        private static void ClearFileAcls(FileInfo file, bool takeFileOwnership)
        {
            try
            {
                if (takeFileOwnership)
                {
                    TakeFileOwnership(file);
                }

                // clear acls to an existing file
                FileSecurity security = file.GetAccessControl();
                security.AddAccessRule(new FileSystemAccessRule(_worldSecurityIdentifier, FileSystemRights.FullControl, AccessControlType.Allow));
                file.SetAccessControl(security);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Make sure we are not applying any other rule not neccessary
        /// </summary>
        private static void CleanAccessControlRules(FileSystemSecurity fileSystemSecurity)
        {
            // The rules are snapshotted, explicit and inherited, before protection is turned on,
            // because the loop below needs the explicit ones to remove.
            AuthorizationRuleCollection accessRuleCollection = fileSystemSecurity.GetAccessRules(
                true, true, typeof(NTAccount));
            // Passing false drops the inherited rules instead of copying them in as explicit ones.
            // After the loop, the descriptor holds no access rules, which is why every caller adds
            // its own.
            fileSystemSecurity.SetAccessRuleProtection(true, false); // Disable inheritance and clear any existing inherited rules  

            foreach (object rule in accessRuleCollection)
            {
                if (rule is FileSystemAccessRule)
                {
                    fileSystemSecurity.RemoveAccessRuleAll((FileSystemAccessRule)rule);
                }
            }
        }
    }
}
