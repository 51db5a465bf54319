using System;

namespace Authentication
{
    /// <summary>
    /// Policies the signed-in user's organisation sets.
    /// </summary>
    [Flags]
    public enum OrganizationPolicies
    {
        None = 0,
        RequirePasswords = 1
    }
}
