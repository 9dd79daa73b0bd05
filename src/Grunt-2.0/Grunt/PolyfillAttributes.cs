using System;
using System.Runtime.CompilerServices;
namespace Microsoft.CodeAnalysis { internal sealed class EmbeddedAttribute : Attribute { } }
namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Interface | AttributeTargets.Delegate, AllowMultiple = false, Inherited = false)]
    internal sealed class NullableContextAttribute : Attribute { public readonly byte Flag; public NullableContextAttribute(byte f) { Flag = f; } }
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.GenericParameter, AllowMultiple = false, Inherited = false)]
    internal sealed class NullableAttribute : Attribute { public readonly byte[] NullableFlags; public NullableAttribute(byte f) { NullableFlags = new[] { f }; } public NullableAttribute(byte[] f) { NullableFlags = f; } }
}
