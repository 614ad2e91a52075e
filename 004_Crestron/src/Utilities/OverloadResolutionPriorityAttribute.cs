namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Lets the compiler prefer one overload over another when both fit a call (C# 13); the
    /// framework targeted here does not ship it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
    internal sealed class OverloadResolutionPriorityAttribute : Attribute
    {
        public OverloadResolutionPriorityAttribute(int priority)
        {
            Priority = priority;
        }

        public int Priority { get; }
    }
}
