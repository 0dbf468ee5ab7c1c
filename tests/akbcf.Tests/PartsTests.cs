/*
 * Tests the smaller parts on their own: ScopedFlag, the rights checks of Acl.Principal against a
 * FileSecurity, and the unload handlers of ModuleUninitializer. Users are built from RolePrincipal
 * with a chosen list of SIDs, so each case controls which rules match the user's roles. The unload
 * test runs in a second AppDomain and reads the handlers' order back from a log file.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using Acl;
using akbcf;
using Xunit;

public class PartsTests
{
    [Fact]
    public void ScopedFlagRaisesTheFlagAndPutsItBack()
    {
        bool flag = false;
        // The setter writes back into the local, so the test sees each change the flag makes.
        using (new ScopedFlag(flag, value => flag = value))
        {
            Assert.True(flag);
        }
        Assert.False(flag);

        try
        {
            // Even when the body throws, disposing restores the value from before.
            using (new ScopedFlag(flag, value => flag = value)) throw new InvalidOperationException();
        }
        catch (InvalidOperationException)
        {
        }
        Assert.False(flag);
    }

    private static readonly SecurityIdentifier World = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
    private static readonly SecurityIdentifier Admins = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);

    /// <summary>
    /// Rules are added in the order given, building a FileSecurity that is never written to any
    /// file.
    /// </summary>
    private static FileSecurity Rules(params FileSystemAccessRule[] rules)
    {
        FileSecurity sec = new FileSecurity();
        foreach (FileSystemAccessRule rule in rules) sec.AddAccessRule(rule);
        return sec;
    }

    private static FileSystemAccessRule Rule(SecurityIdentifier sid, FileSystemRights rights, AccessControlType type)
    {
        return new FileSystemAccessRule(sid, rights, type);
    }

    [Fact]
    public void HasRightCountsRulesHoldingTheRightForTheUsersRolesAndDenyWins()
    {
        Principal user = new Principal(new RolePrincipal(World));
        // FullControl and Modify contain the Write bits, so they count; Read does not.
        Assert.True(user.HasRight(Rules(Rule(World, FileSystemRights.Write, AccessControlType.Allow)), FileSystemRights.Write));
        Assert.True(user.HasRight(Rules(Rule(World, FileSystemRights.FullControl, AccessControlType.Allow)), FileSystemRights.Write));
        // A Deny holding the right wins over an Allow for the same role.
        Assert.False(user.HasRight(Rules(Rule(World, FileSystemRights.Write, AccessControlType.Allow),
            Rule(World, FileSystemRights.Write, AccessControlType.Deny)), FileSystemRights.Write));
        // A rule for a role the user lacks is ignored.
        Assert.False(user.HasRight(Rules(Rule(Admins, FileSystemRights.Write, AccessControlType.Allow)), FileSystemRights.Write));
        Assert.True(user.HasRight(Rules(Rule(World, FileSystemRights.Modify, AccessControlType.Allow)), FileSystemRights.Write));
        Assert.False(user.HasRight(Rules(Rule(World, FileSystemRights.Write, AccessControlType.Allow),
            Rule(World, FileSystemRights.Modify, AccessControlType.Deny)), FileSystemRights.Write));
        Assert.False(user.HasRight(Rules(Rule(World, FileSystemRights.Read, AccessControlType.Allow)), FileSystemRights.Write));
    }

    [Fact]
    public void AddRightAddsOneAllowForTheUserWhereNoneMatches()
    {
        // An Allow for another of the user's roles matches: nothing is added.
        FileSecurity sec = Rules(Rule(Admins, FileSystemRights.FullControl, AccessControlType.Allow));
        // The existing Admins allow already grants Write to this user, so the count stays at one.
        new Principal(new RolePrincipal(World, Admins)).AddRight(sec, FileSystemRights.Write);
        Assert.Single(sec.GetAccessRules(true, true, typeof(SecurityIdentifier)));

        Principal user = new Principal(new RolePrincipal(World));
        user.AddRight(sec, FileSystemRights.Write);
        // The first call adds one allow for World; the second finds it and adds nothing, giving
        // two rules in all.
        user.AddRight(sec, FileSystemRights.Write);
        Assert.Equal(2, sec.GetAccessRules(true, true, typeof(SecurityIdentifier)).Count);
        Assert.True(user.HasRight(sec, FileSystemRights.Write));
    }

    [Fact]
    public void HandlersRunLastAddedFirstWhenTheDomainUnloads()
    {
        string log = Path.GetTempFileName();
        // A separate domain lets the test unload it and run the handlers without ending the test
        // process.
        AppDomain domain = AppDomain.CreateDomain("unload", null, AppDomain.CurrentDomain.SetupInformation);
        // The log path travels through domain data because AddHandlers is a static method that
        // runs inside the other domain.
        domain.SetData("log", log);
        domain.DoCallBack(AddHandlers);
        AppDomain.Unload(domain);
        // Handler 2 was added last and wrote first, so the log reads 21.
        Assert.Equal("21", File.ReadAllText(log));
    }

    private static void AddHandlers()
    {
        string log = (string)AppDomain.CurrentDomain.GetData("log");
        ModuleUninitializer._ModuleUninitializer.AddHandler((source, arguments) => File.AppendAllText(log, "1"));
        ModuleUninitializer._ModuleUninitializer.AddHandler((source, arguments) => File.AppendAllText(log, "2"));
    }
}
