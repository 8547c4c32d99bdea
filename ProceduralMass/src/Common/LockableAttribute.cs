using System;

namespace ProceduralMass.Common
{
    /// <summary>
    /// Marks a property whose value can be locked; the Locked tab of the property grid lists it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class LockableAttribute : Attribute
    {
        public LockableAttribute(bool lockable)
        {
            Lockable = lockable;
        }

        public bool Lockable { get; private set; }
    }
}
