// Stands in for Aspose.Cells.Validation and ValidationCollection: the data validations of a ClosedXML worksheet.
namespace Aspose.Cells
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using ClosedXML.Excel;

    public class Validation
    {
        private readonly Worksheet sheet;

        internal Validation(Worksheet sheet, IXLDataValidation validation)
        {
            this.sheet = sheet;
            X = validation;
        }

        internal IXLDataValidation X { get; }

        public ValidationType Type
        {
            get => (ValidationType)(int)X.AllowedValues;
            set => X.AllowedValues = (XLAllowedValues)(int)value;
        }

        public string Formula1
        {
            get => string.IsNullOrEmpty(X.MinValue) ? null : X.MinValue;
            set => X.MinValue = value ?? string.Empty;
        }

        public string Formula2
        {
            get => string.IsNullOrEmpty(X.MaxValue) ? null : X.MaxValue;
            set => X.MaxValue = value ?? string.Empty;
        }

        public List<CellArea> Areas => X.Ranges.Select(r => CellArea.From(r.RangeAddress)).ToList();

        public void AddArea(CellArea area)
        {
            X.AddRange(area.On(sheet.X));
        }

        public void RemoveArea(CellArea area)
        {
            foreach (var range in X.Ranges.Where(r => r.RangeAddress.ToString() == area.On(sheet.X).RangeAddress.ToString()).ToList())
            {
                X.RemoveRange(range);
            }
        }
    }

    public class ValidationCollection : IEnumerable<Validation>
    {
        private readonly Worksheet sheet;

        internal ValidationCollection(Worksheet sheet)
        {
            this.sheet = sheet;
        }

        private List<Validation> All => sheet.X.DataValidations.Select(v => new Validation(sheet, v)).ToList();

        public int Count => All.Count;

        public Validation this[int index] => All[index];

        public int Add(CellArea area)
        {
            var validation = area.On(sheet.X).CreateDataValidation();
            return All.FindIndex(v => v.X == validation);
        }

        public IEnumerator<Validation> GetEnumerator() => All.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Numbered as ClosedXML's XLAllowedValues.</summary>
    public enum ValidationType
    {
        AnyValue = 0,
        WholeNumber = 1,
        Decimal = 2,
        Date = 3,
        Time = 4,
        TextLength = 5,
        List = 6,
        Custom = 7,
    }
}
