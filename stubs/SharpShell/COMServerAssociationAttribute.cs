// Stand-in for SharpShell's COMServerAssociation attribute, which names the file classes a shell
// extension is registered for; no registration with Explorer is done here.
using System;

namespace SharpShell.Attributes
{
    public enum AssociationType
    {
        ClassOfExtension
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class COMServerAssociationAttribute : Attribute
    {
        public COMServerAssociationAttribute(AssociationType associationType, params string[] associations)
        {
        }
    }
}
