/*
 * Turns an array of point collections into one text line and back. Each collection becomes a
 * bracketed group of parenthesized "X Y" pairs, written with invariant culture. Reading a line
 * clears and refills the existing collections in order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;

namespace CYRORIX.Helpers
{
    public static class CollectionExtensions
    {
        public static string SerializeToLine(this ObservableCollection<OxyPlot.DataPoint>[] data)
        {
            // Example: two collections holding (1,2) and nothing give "[(1 2)][]".
            return string.Concat(data.Select(item => "[" + string.Concat(item.Select(x => "(" + x.X.ToString(CultureInfo.InvariantCulture) + " " + x.Y.ToString(CultureInfo.InvariantCulture) + ")")) + "]"));
        }
        public static void DeserializeFromLine(this ObservableCollection<OxyPlot.DataPoint>[] data, string line)
        {
            string[] arrayList = line.TrimStart('[').TrimEnd(']').Split(new string[] { "][" }, StringSplitOptions.None);
            // Only the shorter of the chunk count and the collection count is processed, so extra
            // collections keep their old points.
            for (int j=0; j<arrayList.Length && j<data.Length; j++)
            {
                data[j].Clear();
                foreach (var point in arrayList[j].TrimStart('(').TrimEnd(')').Split(new string[] { ")(" }, StringSplitOptions.None))
                {
                    // An empty group such as "[]" yields one empty chunk, which is skipped so the
                    // collection stays cleared.
                    if (!string.IsNullOrEmpty(point))
                    {
                        var numbers = point.Split(' ');
                        data[j].Add(new OxyPlot.DataPoint(double.Parse(numbers[0], CultureInfo.InvariantCulture), double.Parse(numbers[1], CultureInfo.InvariantCulture)));
                    }
                }
            }
            
        }
    }
}
