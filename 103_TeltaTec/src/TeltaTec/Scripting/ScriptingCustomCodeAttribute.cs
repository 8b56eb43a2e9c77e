using System;

namespace TeltaTec.Scripting
{
    /// <summary>
    /// For methods this attributes overrides the default translation for the method declaration and implementation.
    /// 
    /// In the declaration the placeholder {0} can be used for the name of the wrapped method. This allows to specify an explicit cast in the method's
    /// prologue/epilogoue. For properties it may be used like this:
    /// 
    /// <code>
    ///  [ScriptingCustomCode("{0}.ProhibitInvalidate = value", @"ProhibitInvalidate = value
    ///  ImageAbstraction.ScriptObjectStore.Instance.RegisterObject(ProhibitInvalidate)"]
    /// </code>.
    /// 
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ScriptingCustomCodeAttribute : Attribute
    {
        /// <summary>
        /// The declaration string is stored untouched. Only the implementation string has its line
        /// endings adjusted.
        /// </summary>
        public ScriptingCustomCodeAttribute(string customDeclaration, string customImplementation)
        {        
            // The next block is a workaround because SharpDevelop does not seem to convert correct the \n to the platforms
            // newline character sequence.
            if(customImplementation.Contains("\n") && !customImplementation.Contains(Environment.NewLine))
            {
                customImplementation = customImplementation.Replace("\n", Environment.NewLine);
            }

            this.CustomDeclaration = customDeclaration;
            this.CustomImplementation = customImplementation;
        }

        public string CustomDeclaration { get; }
        public string CustomImplementation { get; }
    }
}
