/*
 * Base class for the translators. Subclasses supply string Read and Write plus capability flags,
 * and this class adds UTF-8 byte wrappers and invariant-culture double conversion.
 */
using System.Globalization;
using System.Text;

namespace X2Sdk.Translators
{
    public abstract class XmlTranslator<T>
    {
        private readonly Encoding utf8 = Encoding.UTF8;

        public abstract bool CanRead { get; }

        public abstract bool CanWrite { get; }

        public abstract T Read(string xml);

        public T ReadBytes(byte[] xml)
        {
            // The bytes are decoded as UTF-8 before Read, and WriteBytes encodes the result of
            // Write the same way.
            return Read(this.utf8.GetString(xml));
        }

        public abstract string Write(T obj);

        public byte[] WriteBytes(T obj)
        {
            return this.utf8.GetBytes(Write(obj));
        }

        protected string DoubleToString(double value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        protected double StringToDouble(string value)
        {
            return double.Parse(value, CultureInfo.InvariantCulture);
        }
    }
}
