/*
 * Returns the first list item matching the predicate, or default(T) when none does.
 */
using System;
using System.Collections.Generic;

public static class ListExtensions
{
    public static T FindFirst<T>(this List<T> list, Predicate<T> match)
    {
        foreach (T item in list)
            if (match(item))
                return item;

        return default(T);
    }
}
