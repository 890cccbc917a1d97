using System;

namespace OpenAI;

internal static class Argument
{
    /// <summary> Throws <see cref="ArgumentNullException"/> when <paramref name="value"/> is null. </summary>
    public static void AssertNotNull<T>(T value, string name)
    {
        if (value is null)
        {
            throw new ArgumentNullException(name);
        }
    }
}
