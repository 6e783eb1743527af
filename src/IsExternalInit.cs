namespace System.Runtime.CompilerServices
{
    /// <summary>net472 lacks this type, which the compiler needs for ProgressTracker's record struct.</summary>
    internal static class IsExternalInit { }
}
