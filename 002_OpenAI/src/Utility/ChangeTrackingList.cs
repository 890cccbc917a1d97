using System;
using System.Collections;
using System.Collections.Generic;

namespace OpenAI;

/// <summary>
/// A list that stays undefined until it is first added to, inserted into or cleared, so a property
/// the payload did not carry can be told from one that was set to an empty list.
/// </summary>
internal class ChangeTrackingList<T> : IList<T>, IReadOnlyList<T>
{
    private List<T>? _innerList;

    public bool IsUndefined => _innerList == null;

    public int Count => _innerList?.Count ?? 0;

    public bool IsReadOnly => false;

    public T this[int index]
    {
        get => _innerList is null ? throw new ArgumentOutOfRangeException(nameof(index)) : _innerList[index];
        set
        {
            if (_innerList is null)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }
            _innerList[index] = value;
        }
    }

    public IEnumerator<T> GetEnumerator() => (_innerList ?? (IEnumerable<T>)Array.Empty<T>()).GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public void Add(T item) => EnsureList().Add(item);

    public void Clear() => EnsureList().Clear();

    public bool Contains(T item) => _innerList?.Contains(item) ?? false;

    public void CopyTo(T[] array, int arrayIndex) => _innerList?.CopyTo(array, arrayIndex);

    public bool Remove(T item) => _innerList?.Remove(item) ?? false;

    public int IndexOf(T item) => _innerList?.IndexOf(item) ?? -1;

    public void Insert(int index, T item) => EnsureList().Insert(index, item);

    public void RemoveAt(int index)
    {
        if (_innerList is null)
        {
            throw new ArgumentOutOfRangeException(nameof(index));
        }
        _innerList.RemoveAt(index);
    }

    private List<T> EnsureList() => _innerList ??= new List<T>();
}
