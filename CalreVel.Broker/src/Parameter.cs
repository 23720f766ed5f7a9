/*
 * Holds one broker argument, made of a type and an untyped value. For List type, the value is a
 * List<string> built up item by item.
 */
using System;
using System.Collections.Generic;

namespace CalreVel.Broker
{
    public class Parameter
    {
        public Parameter()
        {
        }

        public Parameter(ParameterType type)
        {
            this.Type = type;
            // Only the List type gets a ready list here. Other types leave Value null until it is
            // set.
            if (this.Type == ParameterType.List)
                this.Value = new System.Collections.Generic.List<string>();
        }

        public Object Value { get; set; } 
        public ParameterType Type { get; set; }

        /// <summary>
        /// Allows list parameters to be shorthand chained and works with literals. Okay to ignore
        /// </summary>
        /// <param name="value"></param>
        /// <returns>The Parameter, for chaining</returns>
        public Parameter AddListItem(string value)
        {
            // On non-List types the call does nothing and still returns the parameter. A null
            // Value gets a fresh list, and a Value whose exact type is not List<string> throws.
            if (this.Type == ParameterType.List)
            {
                if (this.Value == null)
                    this.Value = new System.Collections.Generic.List<string>();
                else if (this.Value.GetType() != typeof(List<String>))
                {
                    throw new InvalidOperationException();
                }

                ((List<string>)this.Value).Add(value);
            }
            return this;
        }
    }
}
