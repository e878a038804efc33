/*
 * Function delegates over a variable number of double arguments, plus a read-only double value
 * contract.
 */
namespace B83.ExpressionParser
{
    public delegate double ExpressionDelegate(params double[] aParams);

    public delegate double[] MultiResultDelegate(params double[] aParams);

    public interface IValue
    {
        double Value { get; }
    }
}
