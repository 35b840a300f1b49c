/*
 * Holds one strategy's timing samples and exposes statistics over them for display and CSV export.
 * The statistic properties are recomputed from DataPoints on every read. The owner must therefore
 * call NotifyStatsChanged after filling the list for bindings to refresh. GetCsvHeader and
 * GetCsvRowText each format the same data as one CSV line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ViewModelCore = NORVOTRO.Base.BaseModel;

namespace NORVOTRO.Performance
{
    public class Profile : ViewModelCore
    {
        string _name;
        DateTime? _started;
        ProfileStrategy _strategy;

        public int Average { get => _getAverage(); }
        public int DataPointCount { get => DataPoints?.Count ?? 0; }
        public int Median { get => _getMedian(); }
        public string Name
        {
            get
            {
                return _name;
            }

            set
            {
                _name = value;
                NotifyPropertyChanged(nameof(Name));
            }
        }

        public DateTime? Started
        {
            get
            {
                return _started;
            }

            set
            {
                _started = value;
                NotifyPropertyChanged(nameof(Started));
            }
        }

        public ProfileStrategy Strategy
        {
            get
            {
                return _strategy;
            }

            set
            {
                _strategy = value;
                NotifyPropertyChanged(nameof(Strategy));
            }
        }
        /// <summary>
        /// Reads the strategy's counter, which Execute resets to zero when it starts, so it
        /// reflects only the latest run.
        /// </summary>
        public int CallsMade { get => Strategy?.CallsMade ?? 0; }
        public int Total { get => _getTotal(); }

        public string GetCsvHeader()
        {
            // Lists each patient IEN once, in the order its first data point was added.
            var labels = string.Join(",", DataPoints.Select(x => x.PatientIEN.ToString()).Distinct());

            return "Name,Strategy,Started,DataPointCount,Average,Median,Total," + labels;
        }

        public string GetCsvRowText()
        {
            // Produces one quoted column per IEN, in order of first appearance, holding that IEN's
            // times in descending order. For example, times 30, 10 and 20 for IEN 5 give
            // "30,20,10".
            var points = from dp in DataPoints
                         group dp by dp.PatientIEN into grp
                         select "\"" + string.Join(",", from x in grp orderby x.ExecutionMs descending select x.ExecutionMs.ToString("D")) + "\"";
            var joinedDataPointsString = string.Join(",", points);

            return $"{Name},{Strategy.DisplayName},{Started},{DataPointCount},{Average},{Median},{Total},{joinedDataPointsString}";
        }
        public void NotifyStatsChanged()
        {
            NotifyPropertyChanged(nameof(DataPointCount));
            NotifyPropertyChanged(nameof(Average));
            NotifyPropertyChanged(nameof(Median));
            NotifyPropertyChanged(nameof(Total));
            NotifyPropertyChanged(nameof(CallsMade));
        }
        /// <summary>
        /// Gets the recorded method execution times
        /// </summary>
        public List<DataPoint> DataPoints { get; } = new List<DataPoint>();

        int _getAverage()
        {
            if (DataPoints.Count == 0) return 0;
            // Truncates toward zero: samples of 10 and 15 give 12.
            return (int)DataPoints.Average(x => x.ExecutionMs);
        }
        int _getMedian()
        {
            if (DataPoints.Count == 0) return 0;
            // With one or two samples, the first recorded time is returned, so 40 then 10 gives
            // 40.
            if (DataPoints.Count < 3) return DataPoints[0].ExecutionMs;
            var dps = DataPoints.OrderBy(x => x.ExecutionMs).ToArray();
            // Takes the upper middle of the sorted times: 1, 2, 3, 4 gives index 2 and so 3, while
            // 1, 2, 3 gives index 1 and so 2.
            return dps[dps.Length / 2].ExecutionMs;
        }
        int _getTotal()
        {
            if (DataPoints.Count == 0) return 0;
            // Enumerable.Sum on int is checked, so a total past int.MaxValue throws
            // OverflowException.
            return DataPoints.Sum(x => x.ExecutionMs);
        }
    }
}
