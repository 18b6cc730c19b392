using System;
using System.Collections.Generic;

namespace VALMETRA.Measurement
{
    /// <summary>
    /// Holds one context data value with nested values under it.
    /// </summary>
    class VALMETRA_ContextData
    {
        String _value;
        IDictionary<String, Object> _subValues;

        /// <summary>
        /// Main value for the context data variable
        /// </summary>
        public String Value
        {
            get { return _value; }
            set { _value = value;}
        }

        /// <summary>
        /// Additional context data values belonging to the main value
        /// </summary>
        public IDictionary<String, Object> SubValues
        {
            get { return _subValues; }
            set { _subValues = value; }
        }

        /// <summary>
        /// Base constructor
        /// </summary>
        public VALMETRA_ContextData()
        {
            _value = String.Empty;
            // Starts with an empty value and dictionary, never null, so callers can add sub-values
            // at once.
            _subValues = new Dictionary<String, Object>();
        }
    }
}
