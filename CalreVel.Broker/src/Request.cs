using System;
using System.Collections.Generic;

namespace CalreVel.Broker
{
    /// <summary>
    /// Defines a request that can be sent across the CalreVel broker's underlying connection.
    /// </summary>
    public class Request
    {
        /// <summary>
        /// Insertion order becomes the argument position when the request is executed.
        /// </summary>
        List<Parameter> ParameterList = new List<Parameter>();

        /// <summary>
        /// Remote procedure name. For example, "XWB DIRECT RPC".
        /// </summary>
        public string MethodName { get; set; }

        /// <summary>
        /// List of remote procedure arguments.
        /// </summary>
        public IEnumerable<Parameter> Parameters
        {
            get
            {
                return this.ParameterList;
            }
        }

        /// <summary>
        /// Adds a remote procedural call's argument.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public Request AddParameter(string value)
        {
            this.ParameterList.Add(new Parameter() { Type = ParameterType.Literal, Value=value});
            return this;
        }

        /// <summary>
        /// Adds a remote procedural call's argument, of type List
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public Request AddParameter(List<string> value)
        {
            // The caller's list is stored, not copied, so items added to it before execution are
            // sent too.
            this.ParameterList.Add(new Parameter() { Type = ParameterType.List, Value = value });
            return this;
        }

        /// <summary>
        /// Adds a remote procedural call's argument, where the Parameter class is supplied.
        /// Useful for adding list parameters using the AddListItem shorthand that returns the Parameter
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public Request AddParameter(Parameter param)
        {
            // The new Parameter shares Value with param, so list items added later through
            // param.AddListItem are still sent. If param.Value was null, AddListItem creates a
            // separate list, and those items are not sent.
            this.ParameterList.Add(new Parameter() { Type = param.Type, Value = param.Value });
            return this;
        }

        /// <summary>
        /// Clears all the parameters.
        /// </summary>
        public void ClearParameters()
        {
            // Lets one request be reused for another call with new arguments.
            this.ParameterList.Clear();
        }

        /// <summary>
        /// Returns the default string representation.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // This gives only the type's full name, not the method or its arguments.
            return base.ToString();
        }
    }
}
