// Stand-in for NGUI's BetterList<T> (plain stand-in, nothing is drawn): a growable array with a public size.
using System.Collections;
using System.Collections.Generic;

public class BetterList<T> : IEnumerable<T>
{
    public T[] buffer = new T[0];
    public int size;

    public void Add(T item)
    {
        if (size == buffer.Length) System.Array.Resize(ref buffer, size == 0 ? 8 : size * 2);
        buffer[size++] = item;
    }

    public bool Remove(T item)
    {
        int i = System.Array.IndexOf(buffer, item, 0, size);
        if (i < 0) return false;
        --size;
        System.Array.Copy(buffer, i + 1, buffer, i, size - i);
        buffer[size] = default(T);
        return true;
    }

    public bool Contains(T item)
    {
        return System.Array.IndexOf(buffer, item, 0, size) >= 0;
    }

    public IEnumerator<T> GetEnumerator()
    {
        for (int i = 0; i < size; ++i) yield return buffer[i];
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
