using System.Collections.Generic;

namespace OpenAI;

internal static class Optional
{
    /// <summary> False only for a <see cref="ChangeTrackingList{T}"/> that nothing has set. </summary>
    public static bool IsCollectionDefined<T>(IEnumerable<T> collection)
    {
        return !(collection is ChangeTrackingList<T> changeTrackingList && changeTrackingList.IsUndefined);
    }

    public static bool IsDefined<T>(T? value)
        where T : struct
    {
        return value.HasValue;
    }

    public static bool IsDefined(object value)
    {
        return value != null;
    }

    public static bool IsDefined(string value)
    {
        return value != null;
    }
}
