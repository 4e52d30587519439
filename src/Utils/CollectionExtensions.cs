/*
 * List extension that appends an item only when it is not null.
 */
namespace TalviBex.Utils
{
    public static class CollectionExtensions
    {
        public static void AddIfNotNull<T>(this List<T> list, T item)
        {
            if (item != null)
            {
                list.Add(item);
            }
        }
    }
}
