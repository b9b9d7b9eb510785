/*
 * Adds a RemoveAll extension to ObservableCollection that empties the collection when no condition
 * is given, or removes only the items matching the condition.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace op.MVVM
{
    public static class ObservableCollectionExtensions
    {
        public static void RemoveAll<T>(this ObservableCollection<T> collection, Func<T, bool> condition = null)
        {
            if (condition == null)
            {
                while (collection.Count() > 0) collection.RemoveAt(0);
            }
            else
            {
                // Walking backward keeps unchecked items in place, e.g. removing b from [a,b,c] at
                // index 1 moves c to 1, already passed.
                for (var i = collection.Count - 1; i >= 0; i--)
                {
                    if (condition(collection[i])) collection.RemoveAt(i);
                }
            }
        }
    }
}
