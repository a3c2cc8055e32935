// Stand-in for the commercial FarPoint Spread grid: a sheet keeping a formula and a value per cell.
using System.Collections.Generic;

namespace FarPoint.Win.Spread
{
	public class SheetView
	{
		Dictionary<KeyValuePair<int, int>, string> formulas = new Dictionary<KeyValuePair<int, int>, string>();
		Dictionary<KeyValuePair<int, int>, object> values = new Dictionary<KeyValuePair<int, int>, object>();

		static KeyValuePair<int, int> Key(int row, int column) { return new KeyValuePair<int, int>(row, column); }

		public void SetFormula(int row, int column, string formula) { formulas[Key(row, column)] = formula; }
		public void SetValue(int row, int column, object value) { values[Key(row, column)] = value; }

		public string GetFormula(int row, int column)
		{
			string f;
			return formulas.TryGetValue(Key(row, column), out f) ? f : null;
		}

		public object GetValue(int row, int column)
		{
			object v;
			return values.TryGetValue(Key(row, column), out v) ? v : null;
		}
	}
}
