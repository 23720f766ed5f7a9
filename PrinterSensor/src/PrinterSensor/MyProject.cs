using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using Microsoft.VisualBasic.MyServices.Internal;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace PrinterSensor
{
    [StandardModule]
    [HideModuleName]
    [GeneratedCode("MyTemplate", "11.0.0.0")]
    internal sealed class MyProject
    {
        private static readonly InstanceHolder<ComputerComponent> computerHolder = new InstanceHolder<ComputerComponent>();
        private static readonly InstanceHolder<MyApplication> applicationHolder = new InstanceHolder<MyApplication>();
        private static readonly InstanceHolder<Microsoft.VisualBasic.ApplicationServices.User> userHolder = new InstanceHolder<Microsoft.VisualBasic.ApplicationServices.User>();
        private static readonly InstanceHolder<WebServiceGroup> webServicesHolder = new InstanceHolder<WebServiceGroup>();
        
        /// <summary>
        /// Provides access to the components of the computer.
        /// </summary>
        [HelpKeyword("My.Computer")]
        internal static ComputerComponent Computer
        {
            [DebuggerHidden]
            get
            {
                return computerHolder.GetInstance();
            }
        }
        
        /// <summary>
        /// Provides access to functionality that is related to the running application.
        /// </summary>
        [HelpKeyword("My.Application")]
        internal static MyApplication Application
        {
            [DebuggerHidden]
            get
            {
                return applicationHolder.GetInstance();
            }
        }
        
        /// <summary>
        /// Provides information about the user running the application.
        /// </summary>
        [HelpKeyword("My.User")]
        internal static Microsoft.VisualBasic.ApplicationServices.User User
        {
            [DebuggerHidden]
            get
            {
                return userHolder.GetInstance();
            }
        }
        
        [HelpKeyword("My.WebServices")]
        internal static WebServiceGroup WebServices
        {
            [DebuggerHidden]
            get
            {
                return webServicesHolder.GetInstance();
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [ComVisible(false)]
        internal sealed class InstanceHolder<T>
            where T : new()
        {
            private readonly ContextValue<T> contextValue;

            [DebuggerHidden]
            [EditorBrowsable(EditorBrowsableState.Never)]
            public InstanceHolder()
            {
                contextValue = new ContextValue<T>();
            }

            [DebuggerHidden]
            internal T GetInstance()
            {
                T instance = contextValue.Value;
                if (instance == null)
                {
                    instance = Activator.CreateInstance<T>();
                    contextValue.Value = instance;
                }
                return instance;
            }
        }

        /// <summary>
        /// My.WebServices is used to provide a managed wrapper for discovered web services.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [MyGroupCollection("System.Web.Services.Protocols.SoapHttpClientProtocol", "Create__Instance__", "Dispose__Instance__", "")]
        internal sealed class WebServiceGroup
        {
            [DebuggerHidden]
            [EditorBrowsable(EditorBrowsableState.Never)]
            public WebServiceGroup()
            {

            }

            /// <summary>
            /// Determines whether the specified Object is equal to the current Object.
            /// </summary>
            [EditorBrowsable(EditorBrowsableState.Never)]
            [DebuggerHidden]
            public override bool Equals(object o) =>
                base.Equals(RuntimeHelpers.GetObjectValue(o));

            /// <summary>
            /// Serves as a hash function for a particular type, suitable for use in hashing
            /// algorithms and data structures such as a hash table.
            /// </summary>
            [EditorBrowsable(EditorBrowsableState.Never)]
            [DebuggerHidden]
            public override int GetHashCode() =>
                base.GetHashCode();

            /// <summary>
            /// Gets the Type of the current instance.
            /// </summary>
            [EditorBrowsable(EditorBrowsableState.Never)]
            [DebuggerHidden]
            internal Type GetWrappedType() =>
                typeof(WebServiceGroup);

            /// <summary>
            /// Returns a string that represents the current object.
            /// </summary>
            [EditorBrowsable(EditorBrowsableState.Never)]
            [DebuggerHidden]
            public override string ToString() =>
                base.ToString();

            [DebuggerHidden]
            private static T Create__Instance__<T>(T instance)
            where T : new() => instance is null ? new T() : instance;

            [DebuggerHidden]
            private void Dispose__Instance__<T>(ref T instance) =>
                instance = default;
        }
    }
}
