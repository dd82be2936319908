using System.Collections.Generic;
using System.Linq;

namespace Seldanor.View.Domain.Session
{
    /// <summary>
    /// The two-dimensional panel layout of a measurement
    /// </summary>
    public class PanelLayout
    {
        /// <summary>
        /// Filled once, on first use, and never cleared, so changing Keys afterwards leaves stale
        /// grid positions.
        /// </summary>
        private readonly Dictionary<int, int> cellIndexMapping = new Dictionary<int, int>();

        private Dictionary<int, int> CellIndexMapping
        {
            get
            {
                // An empty Keys list leaves the table empty, so it is rebuilt on every access and
                // any lookup throws.
                if (cellIndexMapping.Count > 0)
                    return cellIndexMapping;

                // Build cell index mapping table
                int panelIndex = -1;
                int cellIndex = -1;
                foreach (var key in Keys)
                {
                    panelIndex++;
                    cellIndex++;
                    cellIndexMapping.Add(panelIndex, cellIndex); // one ColumnSpan item will have one index in the mapping table
                    // A key spanning several cells pushes the next item's start cell along, e.g.
                    // keys "A", "B:2", "C" start at cells 0, 1 and 3.
                    cellIndex += NumberOfCellsForKey(key) - 1;
                }

                return cellIndexMapping;
            }
        }

        /// <summary>
        /// Creates an instance of PanelLayout.
        /// </summary>
        public PanelLayout()
        {
            Keys = new List<string>();
        }

        /// <summary>
        /// The detector key the panel layout maps to
        /// </summary>
        public string DetectorKey { get; set; }

        /// <summary>
        /// The unique name of the panel layout
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The unique keys of the measurement items to display
        /// </summary>
        public List<string> Keys { get; set; }

        /// <summary>
        /// The number of columns in the grid
        /// </summary>
        public int ColumnsPerRow { get; set; }

        /// <summary>
        /// Number of rows in the grid
        /// </summary>
        public int NumberOfRows
        {
            get
            {
                int numberOfCells = 0;

                foreach (var key in Keys)
                {
                    numberOfCells += NumberOfCellsForKey(key);
                }

                // Rounds the cell total up to whole rows, e.g. 5 cells over 2 columns gives 3
                // rows; 0 cells gives 1 row.
                return ((numberOfCells - 1) / ColumnsPerRow) + 1;
            }
        }

        /// <summary>
        /// Get the number of cells a key will take horizontally
        /// </summary>
        /// <param name="key">the key</param>
        /// <returns>the numbers of cells[1,2,..]</returns>
        private static int NumberOfCellsForKey(string key)
        {
            // The span is the number after the last colon; a key starting with a colon, or with no
            // colon or a non-numeric suffix, spans one cell.
            var separator = key.LastIndexOf(':');

            if (separator <= 0)
                return 1;

            int cells;
            if (int.TryParse(key.Substring(separator + 1), out cells))
                return cells;

            return 1;
        }

        /// <summary>
        /// Get a how many cells the given index will span
        /// </summary>
        /// <param name="keyIndex">the index in the array of Keys</param>
        /// <returns>the numbers of cells[1,2,..]</returns>
        public int ColumnSpan(int keyIndex)
        {
            return NumberOfCellsForKey(Keys[keyIndex]);
        }

        /// <summary>
        /// Font scale to apply to measurement items
        /// </summary>
        public float FontScale { get; set; }

        /// <summary>
        /// A list of the displayed keys with any combined keys expanded into a one-dimensional array
        /// </summary>
        public List<string> ExpandedKeys
        {
            get 
            {
                var list = new List<string>();
                foreach (var keyGroup in Keys)
                {
                    // Combined keys are split on "|" and parts holding a colon are dropped, so
                    // span suffixes never appear in the list.
                    foreach (var key in (keyGroup.Split('|').Where(x => !x.Contains(":")).ToArray())) 
                    {
                        list.Add(key);
                    }
                }
                return list;
            }
        }

        /// <summary>
        /// Index of a key used for display in the panel layout
        /// </summary>
        /// <param name="key">the key to search for</param>
        /// <returns>the index of the key</returns>
        public int ColumnIndex(string key)
        {
            // Returns -1 when the key is not shown.
            return ExpandedKeys.IndexOf(key);
        }

        /// <summary>
        /// The grid row of the item at a specific index
        /// </summary>
        public int GetGridRow(int index)
        {
            // The index counts items in Keys, not cells; the stored start cell is divided by the
            // column count.
            return CellIndexMapping[index] / ColumnsPerRow;
        }

        /// <summary>
        /// The grid column of the item at a specific index
        /// </summary>
        public int GetGridCol(int index)
        {
            return CellIndexMapping[index] % ColumnsPerRow;
        }
    }
}
