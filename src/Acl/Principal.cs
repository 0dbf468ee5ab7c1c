/*
 * Tests and grants file-system rights for one Windows user. The path overloads pick an ACL and
 * hand it to the FileSystemSecurity overloads. That ACL is the file's own when the path is an
 * existing file, otherwise its parent directory's. Those overloads scan explicit and inherited
 * rules by SID, keeping only rules that hold the whole requested right and apply to the user or
 * one of the user's groups. Only the path form of AddRight writes the edited ACL back.
 */
using System.IO;
using System.Collections.Generic;
using System.Security.Principal;
using System.Security.AccessControl;

namespace Acl
{
	public class Principal
	{
		private WindowsPrincipal _user;

		public static Principal Current
		{
			get
			{
				return new Principal(new WindowsPrincipal(WindowsIdentity.GetCurrent()));
			}
		}

		public Principal(WindowsPrincipal user)
		{
			_user = user;
		}

		public bool HasRight(string path, FileSystemRights right)
		{
            if (File.Exists(path)) {
                return HasRight(File.GetAccessControl(path),right);
            } else {
                // Any path that is not an existing file, a directory included, is judged by its
                // parent directory; for example, C:\data\new.txt uses the ACL of C:\data.
                return HasRight(Directory.GetAccessControl(Path.GetDirectoryName(Path.GetFullPath(path))),right);
            }                
		}

        public bool HasRight(FileSystemSecurity sec, FileSystemRights right)
        {
            bool found = false;
            foreach (FileSystemAccessRule r in sec.GetAccessRules(true, true, typeof(SecurityIdentifier)))
            {
                SecurityIdentifier identity = r.IdentityReference as SecurityIdentifier;
                // A rule counts when it holds every bit of the requested right, alone or among
                // other bits such as Modify, Synchronize or FullControl.
                if((r.FileSystemRights & right) == right) {
                    if (_user.IsInRole(identity))
                    {
                        // A matching Deny ends the scan with false even after an Allow was seen,
                        // so Deny wins whatever the rule order.
                        if (r.AccessControlType == AccessControlType.Deny)
                            return false;
                        if (r.AccessControlType == AccessControlType.Allow)
                            found = true;
                    }
                }
                                
            }
            // With no matching rule for the user or the user's groups, the result is false.
            return found;
        }

		public void AddRight(string path, FileSystemRights right)
		{		
			if(File.Exists(path))
			{
                FileSecurity sec = File.GetAccessControl(path);
				AddRight(sec,right);
				// Changes made to sec take effect only when written back here.
				File.SetAccessControl(path,sec);
			} else {
                string dir = Path.GetDirectoryName(Path.GetFullPath(path));
				DirectorySecurity sec = Directory.GetAccessControl(dir);
				AddRight(sec,right);
				Directory.SetAccessControl(dir,sec);
			}
		}

        public void AddRight(FileSystemSecurity sec, FileSystemRights right)
        {
            List<FileSystemAccessRule> denies = new List<FileSystemAccessRule>();

            bool found = false;
            foreach (FileSystemAccessRule r in sec.GetAccessRules(true, true, typeof(SecurityIdentifier)))
            {
                SecurityIdentifier identity = r.IdentityReference as SecurityIdentifier;
                // A Deny holding only some of the requested bits does not match and stays in
                // place, while a FullControl Deny matched by a Write request is removed whole.
                if ((r.FileSystemRights & right) == right)
                {
                    if (_user.IsInRole(identity))
                    {
                        if (r.AccessControlType == AccessControlType.Deny)
                            denies.Add(r);
                        if (r.AccessControlType == AccessControlType.Allow)
                            found = true;
                    }
                }
            }
            // remove the Denies (supersets of the right we want).
            foreach (FileSystemAccessRule deny in denies)
            {
                sec.RemoveAccessRule(deny);
            }
            if (!found)
            {
                // The rule is added only when no matching Allow reached the user or a group, names
                // the account rather than a SID, and sets no inheritance flags.
                FileSystemAccessRule ar = 
                    new FileSystemAccessRule(_user.Identity.Name, right, AccessControlType.Allow);
                sec.AddAccessRule(ar);
            }
        }
    }    
}
