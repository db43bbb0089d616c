using System;

namespace LandeVik
{
    /// <summary>
    /// Marks a class that takes part in a version bump and, within it, the static methods that
    /// bump the CommonConfig versions.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public class BumpableVersionAttribute : Attribute
    {
    }
}
