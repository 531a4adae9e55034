// Stand-in for LiveCharts.SeriesCollection, ISeries, IChartValues and ChartValues<T>: observable collections of series and of their values.
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace LiveCharts
{
    public interface IChartValues : IList, INotifyCollectionChanged
    {
    }

    public interface ISeries
    {
        string Title { get; set; }
        IChartValues Values { get; set; }
    }

    public class ChartValues<T> : ObservableCollection<T>, IChartValues
    {
    }

    public class SeriesCollection : ObservableCollection<ISeries>
    {
    }
}
