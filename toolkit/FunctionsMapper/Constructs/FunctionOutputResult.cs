/*
 * Holds what was produced for one output cell: its row and column, the function text, the model
 * row it came from, the back-test columns that mapped, the scale and the value. A result counts as
 * mapped only when its function is non-empty. The parameterless constructor therefore leaves it
 * unmapped until OutputFunction is set.
 */
using System.Collections.Generic;

namespace FunctionsMapper.Constructs {
    /// <summary>
    /// The function (or value) made for one cell of a custom worksheet, from the model row it was mapped to.
    /// </summary>
    public class FunctionOutputResult {
        public FunctionOutputResult() { }

        public FunctionOutputResult(int outputRow, int outputColumn, string outputFunction, string mappedRowName, List<int> successfullyMappedBacktestColumns, decimal scale, object value) {
            OutputRow = outputRow;
            OutputColumn = outputColumn;
            OutputFunction = outputFunction;
            MappedRowName = mappedRowName;
            SuccessfullyMappedBacktestColumns = successfullyMappedBacktestColumns;
            Scale = scale;
            Value = value;
        }

        public int OutputRow { get; set; }
        public int OutputColumn { get; set; }
        public string OutputFunction { get; set; }
        public string MappedRowName { get; set; }
        public List<int> SuccessfullyMappedBacktestColumns { get; set; }
        public decimal Scale { get; set; }
        public object Value { get; set; }
        public bool MappedSuccessfully => !string.IsNullOrEmpty(OutputFunction);
    }
}
