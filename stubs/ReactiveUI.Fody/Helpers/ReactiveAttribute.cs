// Stand-in for ReactiveUI.Fody.Helpers: the attribute that the ReactiveUI.Fody weaver stand-in looks for.
using System;

namespace ReactiveUI.Fody.Helpers
{
    /// <summary>The auto-property's setter is woven to raise PropertyChanged.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ReactiveAttribute : Attribute
    {
    }
}
