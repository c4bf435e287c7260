// Stand-in for DevExpress.Data.Filtering (DevExpress.Data v22.2): criteria operator objects and their criteria-language text.
using System.Collections.Generic;
using System.Linq;

namespace DevExpress.Data.Filtering {
    public enum BinaryOperatorType { Equal, NotEqual, Greater, Less, LessOrEqual, GreaterOrEqual }
    public enum GroupOperatorType { And, Or }

    public abstract class CriteriaOperator {
        public static string ToString(CriteriaOperator criteria) => criteria?.ToString();
    }

    public class OperandProperty : CriteriaOperator {
        public OperandProperty(string propertyName) { PropertyName = propertyName; }
        public string PropertyName { get; set; }
        public override string ToString() => "[" + PropertyName + "]";
    }

    public class OperandValue : CriteriaOperator {
        public OperandValue(object value) { Value = value; }
        public object Value { get; set; }
        public override string ToString() =>
            Value == null ? "null" : Value is string text ? "'" + text.Replace("'", "''") + "'" : System.Convert.ToString(Value, System.Globalization.CultureInfo.InvariantCulture);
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
    }
}

namespace DevExpress.Data.Filtering.Helpers {
    public enum ClauseType {
        Equals, DoesNotEqual, Greater, GreaterOrEqual, Less, LessOrEqual, Between, NotBetween, Contains, DoesNotContain,
        BeginsWith, EndsWith, Like, NotLike, IsNull, IsNotNull, AnyOf, NoneOf, IsNullOrEmpty, IsNotNullOrEmpty,
    }
}
