/*
 * Sets properties on a DataGridView column found by name, and silently skips names the grid
 * doesn't have; only GetColumn throws for an unknown name. MyRowComparer orders rows by the text
 * of one cell position, breaks ties with a second position, and flips the result for descending
 * order.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SelroVo.Helper
{

	public static class GridFunctions
	{
		/// <summary>
		/// Here a missing column is an error, so callers get either a column or an
		/// ArgumentException.
		/// </summary>
		public static DataGridViewColumn GetColumn(DataGridView dataGrid, string columnName)
		{
			var c = dataGrid.Columns[columnName];
			if (c == null)
			{
				throw new ArgumentException("Column " + columnName + " does not exist");
			}

			return c;
		}

		public static void SetColumnHeader(DataGridView dgv, string colName, string header)
		{
			var col = dgv.Columns[colName];
			if (col != null)
			{
				col.HeaderText = header;
			}
		}

		public static void SetColumnVisible(DataGridView dgv, string colName, bool visible)
		{
			var col = dgv.Columns[colName];
			if (col != null)
			{
				col.Visible = visible;
			}
		}

		public static void SetColumnAutosize(DataGridView dgv, string colName, DataGridViewAutoSizeColumnMode mode)
		{
			var col = dgv.Columns[colName];
			if (col != null)
			{
				col.AutoSizeMode = mode;
			}
		}

		public static void SetColumnAlignment(DataGridView dgv, string colName,
			DataGridViewContentAlignment align)
		{
			var col = dgv.Columns[colName];
			if (col != null)
			{
				col.DefaultCellStyle.Alignment = align;
			}
		}

		public static void SetColumnSortmode(DataGridView dgv, string colName, DataGridViewColumnSortMode sortmode)
		{
			var col = dgv.Columns[colName];
			if (col != null)
			{
				col.SortMode = sortmode;
			}
		}

		/// <summary>
		/// An unknown column leaves the grid's order untouched.
		/// </summary>
		public static void SortColumn(DataGridView dgv, string colName, ListSortDirection sortDirection)
		{
			var col = dgv.Columns[colName];
			if (col == null)
			{
				return;
			}
			dgv.Sort(col, sortDirection);
		}

		public static void SetColumnWidth(DataGridView dgv, string colName, int width)
		{
			var col = dgv.Columns[colName];
			if (col != null)
			{
				col.Width = width;
			}
		}

		public static void SetColumnTooltip(DataGridView dgv, string colName, string tooltip)
		{
			var col = dgv.Columns[colName];
			if (col != null)
			{
				col.ToolTipText = tooltip;
			}
		}

		public static void SetColumnFont(DataGridView dgv, string colName, Font colFont)
		{
			var col = dgv.Columns[colName];
			if (col != null)
			{
				col.DefaultCellStyle.Font = colFont;
			}
		}

		/// <summary>
		/// RowIndexFirst and RowIndexSecond are cell positions read on each row; a negative second
		/// index turns off the tie-break.
		/// </summary>
		public class MyRowComparer : IComparer
		{
			/// <summary>
			/// Because this field is static, all instances share the direction set by the most
			/// recently constructed comparer, and SortOrder.None keeps the previous value.
			/// </summary>
			private static int _sortOrderModifier = 1;

			public MyRowComparer(SortOrder sortOrder, int rowIndexFirst, int rowIndexSecond)
			{
				switch (sortOrder)
				{
					case SortOrder.Ascending:
						_sortOrderModifier = 1;
						break;
					case SortOrder.Descending:
						_sortOrderModifier = -1;
						break;
				}
				RowIndexFirst = rowIndexFirst;
				RowIndexSecond = rowIndexSecond;
			}

			private int RowIndexFirst { get; set; }

			private int RowIndexSecond { get; set; }

			public int Compare(object x, object y)
			{
				var dataGridViewRow1 = (DataGridViewRow) x;
				var dataGridViewRow2 = (DataGridViewRow) y;

				// Try to sort based on the cells in the current column.
				if (dataGridViewRow1 == null)
				{
					// A null row goes first in ascending order and last in descending order.
					return _sortOrderModifier * -1;
				}
				if (dataGridViewRow2 == null)
				{
					return _sortOrderModifier;
				}
				// A negative first index treats every pair of non-null rows as equal.
				if (RowIndexFirst < 0)
				{
					return 0;
				}

				// Ordinal comparison sorts by character code, so "10" comes before "9". A null
				// cell value counts as less than any text.
				var result = string.CompareOrdinal(dataGridViewRow1.Cells[RowIndexFirst].Value?.ToString(), dataGridViewRow2.Cells[RowIndexFirst].Value?.ToString());

				// If the cells are equal, sort based on the ID column.
				if (result == 0 && RowIndexSecond >= 0)
				{
					result = string.CompareOrdinal(dataGridViewRow1.Cells[RowIndexSecond].Value?.ToString(), dataGridViewRow2.Cells[RowIndexSecond].Value?.ToString());
				}
				return result * _sortOrderModifier;
			}
		}
	}
}
