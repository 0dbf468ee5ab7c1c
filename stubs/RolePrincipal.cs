// Stand-in for Windows' group membership, which Mono does not implement: a WindowsPrincipal
// whose roles are its own list of SIDs, and whose name ("Everyone") maps to a SID here.
using System.Collections.Generic;
using System.Security.Principal;

public class RolePrincipal : WindowsPrincipal
{
    private readonly List<SecurityIdentifier> _roles;

    public RolePrincipal(params SecurityIdentifier[] roles) : base(WindowsIdentity.GetCurrent())
    {
        _roles = new List<SecurityIdentifier>(roles);
    }

    public override bool IsInRole(SecurityIdentifier sid)
    {
        return _roles.Contains(sid);
    }

    public override System.Security.Principal.IIdentity Identity
    {
        get { return new GenericIdentity("Everyone"); }
    }
}
