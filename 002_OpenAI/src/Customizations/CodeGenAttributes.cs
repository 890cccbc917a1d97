// The code generator's customization attributes, which the model files carry. They only mark the
// code for the generator: nothing reads them at run time.
using System;

namespace Microsoft.TypeSpec.Generator.Customizations;

/// <summary> Names the generated type that this class customizes. </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum)]
internal sealed class CodeGenTypeAttribute : Attribute
{
    public CodeGenTypeAttribute(string originalName)
    {
        OriginalName = originalName;
    }

    public string OriginalName { get; }
}

/// <summary> Asks the generator not to emit the named member with these parameter types. </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = true)]
internal sealed class CodeGenSuppressAttribute : Attribute
{
    public CodeGenSuppressAttribute(string member, params Type[] parameters)
    {
        Member = member;
        Parameters = parameters;
    }

    public string Member { get; }

    public Type[] Parameters { get; }
}

/// <summary> Customizes how the generator serializes the named property. </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = true)]
internal sealed class CodeGenSerializationAttribute : Attribute
{
    public CodeGenSerializationAttribute(string propertyName)
    {
        PropertyName = propertyName;
    }

    public string PropertyName { get; }

    /// <summary> The method that reads the property's JSON value in place of the generated code. </summary>
    public string? DeserializationValueHook { get; set; }
}

/// <summary> Names the generated member that this member customizes. </summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
internal sealed class CodeGenMemberAttribute : Attribute
{
    public CodeGenMemberAttribute(string originalName)
    {
        OriginalName = originalName;
    }

    public string OriginalName { get; }
}

/// <summary> Sets the visibility the generator gives the named member. </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = true)]
internal sealed class CodeGenVisibilityAttribute : Attribute
{
    public CodeGenVisibilityAttribute(string memberName, CodeGenVisibility visibility, params Type[] parameterTypes)
    {
        MemberName = memberName;
        Visibility = visibility;
        ParameterTypes = parameterTypes;
    }

    public string MemberName { get; }

    public CodeGenVisibility Visibility { get; }

    public Type[] ParameterTypes { get; }
}

internal enum CodeGenVisibility
{
    Public,
    Internal,
}
