/*
 * Pairs a bool, int, double or string value with a null flag that lives in the abstract base and
 * cannot change after construction. Each subclass's one-argument constructor marks the value as
 * not null. The two-argument form lets the caller set the flag. Value stays settable, but setting
 * it never clears IsNull. The private parameterless constructors stop outside code from creating
 * an instance without a value.
 */
namespace Telrino.Data
{
    public abstract class NullableValue
    {
        private bool _isNull;

        protected NullableValue()
        {
            _isNull = false;
        }

        /// <summary>
        /// A wrapper built with isNull true still carries its value, so NullableInt(5, true)
        /// reports IsNull true and Value 5.
        /// </summary>
        protected NullableValue(bool isNull)
        {
            _isNull = isNull;
        }

        public bool IsNull
        {
            get { return _isNull; }
        }
    }

    public class NullableBoolean : NullableValue
    {
        private bool _b;

        private NullableBoolean()
        {
        }

        public NullableBoolean(bool b)
        {
            _b = b;
        }

        public NullableBoolean(bool b, bool isNull) : base(isNull)
        {
            _b = b;
        }

        public bool Value
        {
            get { return _b; }
            set { _b = value; }
        }
    }

    public class NullableInt : NullableValue
    {
        private int _i;

        private NullableInt()
        {
        }

        public NullableInt(int i)
        {
            _i = i;
        }

        public NullableInt(int i, bool isNull) : base(isNull)
        {
            _i = i;
        }

        public int Value
        {
            get { return _i; }
            set { _i = value; }
        }
    }

    public class NullableDouble : NullableValue
    {
        private double _d;

        private NullableDouble()
        {
        }

        public NullableDouble(double d)
        {
            _d = d;
        }

        public NullableDouble(double d, bool isNull) : base(isNull)
        {
            _d = d;
        }

        public double Value
        {
            get { return _d; }
            set { _d = value; }
        }
    }

    public class NullableString : NullableValue
    {
        private string _s;

        private NullableString()
        {
        }

        public NullableString(string s)
        {
            _s = s;
        }

        public NullableString(string s, bool isNull) : base(isNull)
        {
            _s = s;
        }

        public string Value
        {
            get { return _s; }
            set { _s = value; }
        }
    }
}
