// Stand-in for the OWIN abstraction assembly "Owin" (IAppBuilder), which is not served here.
// Middleware is a Func<AppFunc, AppFunc>; an AppFunc takes the OWIN environment dictionary.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Owin
{
    public interface IAppBuilder
    {
        IDictionary<string, object> Properties { get; }

        /// <summary>Adds a middleware: a Func&lt;Func&lt;IDictionary&lt;string, object&gt;, Task&gt;, Func&lt;IDictionary&lt;string, object&gt;, Task&gt;&gt;.</summary>
        IAppBuilder Use(object middleware, params object[] args);

        object Build(Type returnType);

        IAppBuilder New();
    }
}
