// Stand-in for DevExpress.Data.Filtering (DevExpress.Data v22.2): criteria operator objects and their criteria-language text.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace DevExpress.Data.Filtering {
    public enum BinaryOperatorType { Equal, NotEqual, Greater, Less, LessOrEqual, GreaterOrEqual }
    public enum GroupOperatorType { And, Or }

    // A criteria is evaluated against a row object (its properties by name).
    public abstract class CriteriaOperator {
        public static string ToString(CriteriaOperator criteria) => criteria?.ToString();
        public string LegacyToString() => ToString();
        internal abstract object Evaluate(object row);
        internal bool Fit(object row) => Evaluate(row) is bool fit && fit;
    }

    public class OperandProperty : CriteriaOperator {
        public OperandProperty(string propertyName) { PropertyName = propertyName; }
        public string PropertyName { get; set; }
        public override string ToString() => "[" + PropertyName + "]";
        internal override object Evaluate(object row) => row?.GetType().GetProperty(PropertyName)?.GetValue(row);
    }

    public class OperandValue : CriteriaOperator {
        public OperandValue(object value) { Value = value; }
        public object Value { get; set; }
        public override string ToString() =>
            Value == null ? "null" : Value is string text ? "'" + text.Replace("'", "''") + "'" : System.Convert.ToString(Value, System.Globalization.CultureInfo.InvariantCulture);
        internal override object Evaluate(object row) => Value;
    }

    public class BinaryOperator : CriteriaOperator {
        public BinaryOperator(string propertyName, object value, BinaryOperatorType type)
            : this(new OperandProperty(propertyName), new OperandValue(value), type) { }
        public BinaryOperator(CriteriaOperator left, CriteriaOperator right, BinaryOperatorType type) { LeftOperand = left; RightOperand = right; OperatorType = type; }
        public CriteriaOperator LeftOperand { get; set; }
        public CriteriaOperator RightOperand { get; set; }
        public BinaryOperatorType OperatorType { get; set; }

        static readonly string[] symbols = { "=", "<>", ">", "<", "<=", ">=" };
        public override string ToString() => LeftOperand + " " + symbols[(int)OperatorType] + " " + RightOperand;

        internal override object Evaluate(object row) {
            var left = LeftOperand?.Evaluate(row);
            var right = RightOperand?.Evaluate(row);
            if (left is System.Enum && right is string) left = left.ToString();
            else if (left != null && right is System.IConvertible && left.GetType() != right.GetType())
                try { right = System.Convert.ChangeType(right, left.GetType(), System.Globalization.CultureInfo.InvariantCulture); } catch (System.Exception) { }
            switch (OperatorType) {
                case BinaryOperatorType.Equal: return Equals(left, right);
                case BinaryOperatorType.NotEqual: return !Equals(left, right);
            }
            if (left == null || right == null) return false;
            var comparison = Comparer.Default.Compare(left, right);
            switch (OperatorType) {
                case BinaryOperatorType.Greater: return comparison > 0;
                case BinaryOperatorType.Less: return comparison < 0;
                case BinaryOperatorType.LessOrEqual: return comparison <= 0;
                default: return comparison >= 0;
            }
        }
    }

    public class CriteriaOperatorCollection : List<CriteriaOperator> { }

    public class GroupOperator : CriteriaOperator {
        public GroupOperator(GroupOperatorType type, params CriteriaOperator[] operands) {
            OperatorType = type;
            Operands.AddRange(operands);
        }
        public GroupOperator(params CriteriaOperator[] operands) : this(GroupOperatorType.And, operands) { }
        public GroupOperatorType OperatorType { get; set; }
        public CriteriaOperatorCollection Operands { get; } = new CriteriaOperatorCollection();
        public override string ToString() =>
            Operands.Count == 1 ? Operands[0].ToString() : "(" + string.Join(" " + OperatorType + " ", Operands.Select(o => o?.ToString())) + ")";

        internal override object Evaluate(object row) =>
            OperatorType == GroupOperatorType.And ? Operands.All(o => o == null || o.Fit(row)) : Operands.Count == 0 || Operands.Any(o => o != null && o.Fit(row));
    }
}

namespace DevExpress.Data.Filtering.Helpers {
    public enum ClauseType {
        Equals, DoesNotEqual, Greater, GreaterOrEqual, Less, LessOrEqual, Between, NotBetween, Contains, DoesNotContain,
        BeginsWith, EndsWith, Like, NotLike, IsNull, IsNotNull, AnyOf, NoneOf, IsNullOrEmpty, IsNotNullOrEmpty,
    }
}
