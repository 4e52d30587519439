/*
 * Observable collection that can be seeded from an existing sequence.
 */
using System.Collections.ObjectModel;

namespace MvvmHelpers;

public class ObservableRangeCollection<T> : ObservableCollection<T>
{
    public ObservableRangeCollection(IEnumerable<T> sequence) : base(sequence)
    {
    }
}
