/*
 * Lets callers read and set a lock flag for each property, looked up by property name.
 */
namespace ProceduralMass.Common
{
    public interface IPropertyLockable
    {
        bool GetLocked(string propertyName);
        void SetLocked(string propertyName, bool value);
    }
}
