// Stand-in for SharpSerializer (Polenter.Serialization): marks a property that is not written.
using System;

namespace Polenter.Serialization
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public sealed class ExcludeFromSerializationAttribute : Attribute
    {
    }
}
