// Stand-in for the paid Syncfusion WPF controls (Syncfusion.Data.Extensions): collection helpers.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Syncfusion.Data.Extensions
{
    public static class EnumerableExtensions
    {
        /// <summary>A new observable collection holding the items in order.</summary>
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> source)
        {
            return new ObservableCollection<T>(source);
        }
    }
}
