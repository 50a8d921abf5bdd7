/*
 * Turns OSC argument values into nullable doubles, keeping the same length and order. int, long
 * (an int read back from saved JSON), double and float become their double value, and bool,
 * string or any other value, null included, becomes null. For example, [1, 2.5f, "x", true]
 * gives [1.0, 2.5, null, null].
 */
using CyviTra;


namespace App.Model
{
    public static class OscValueConverter
    {
        /// <summary>
        /// vals must not be null, because the foreach would throw.
        /// </summary>
        public static List<double?> ToNullableDoubles(List<object> vals)
        {
            List<double?> ret = new List<double?>();
            foreach (object val in vals)
            {
                double? converted;
                if (val is int i)
                {
                    converted = new double?((double)i);
                }
                else if (val is long l)
                {
                    converted = new double?((double)l);
                }
                else if (val is double d)
                {
                    converted = new double?(d);
                }
                else if (val is float f)
                {
                    converted = new double?((double)f);
                }
                else
                {
                    if (!(val is bool))
                    {
                        if (!(val is string))
                        {
                            converted = null;
                        }
                        else
                        {
                            converted = null;
                        }
                    }
                    else
                    {
                        converted = null;
                    }
                }
                ret.Add(converted);
            }
            return ret;
        }
    }
}
