#pragma warning disable 1591

namespace calnera.scripting.ipc.codegenerator {
    using System.Collections.Generic;
    using System.Linq;
    using System;
    using System.Globalization;
    using System.Reflection;
    using calnera.scripting.ipc.start.callvision4d.fromreflection;
    using calnera.scripting.ipc.start.callvision4d;
    using TeltaTec.Scripting;
    using System.CodeDom.Compiler;
    using System.Text.RegularExpressions;
    using Microsoft.Extensions.Logging;
    
    /// <summary>
    /// Class to produce the template output
    /// </summary>
    
    #line 1 "PythonModuleTemplate.tt"
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.TextTemplating", "17.0.0.0")]
    public class PythonModuleTemplate : PythonModuleTemplateBase {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(PythonModuleTemplate));

        #line hidden
        #region Fields
        private readonly IEnumerable<PythonTypeInfo> PythonTypes;
        public readonly IReadOnlyDictionary<Type, PythonNonScriptingTypeMapping> KnownNonscriptingTypeMappings;
        public readonly IReadOnlyDictionary<Type, PythonTypeName> KnownScriptingTypeMappings;
        private readonly IReadOnlyDictionary<Type, IReadOnlyList<PythonTypeName>> abstractTypeImplementations;
        public readonly IWrapperTypeManager WrapperInfo;
        public readonly IEnumerable<PythonPureModuleInfo> ModuleInfos;
        public readonly ScriptingDocAttribute ModuleDoc;
        #endregion

        /// <summary>
        /// Create the template output
        /// </summary>
        public virtual string TransformText() {
            
            #line 10 "PythonModuleTemplate.tt"
            this.Write("import warnings\r\nfrom calnera.private import *\r\nfrom typing import List, Union\r\n\r\n");
            
            #line 17 "PythonModuleTemplate.tt"
 foreach (string imp in GetAdditionalImportsForComplexTypeHints()) 
{ 
            
            #line default
            #line hidden
            this.Write("import ");
            
            #line 18 "PythonModuleTemplate.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(imp));
            
            #line default
            #line hidden
            this.Write("\r\n");
            
            #line 19 "PythonModuleTemplate.tt"
}
            
            #line default
            #line hidden
            this.Write("\r\n");
            
            #line 21 "PythonModuleTemplate.tt"
 if (ModuleDoc != null) 
{
            
            #line default
            #line hidden
            this.Write("\"\"\"");
            
            #line 22 "PythonModuleTemplate.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(ModuleDoc.Documentation));
            
            #line default
            #line hidden
            this.Write("\"\"\"\r\n");
            
            #line 23 "PythonModuleTemplate.tt"
}
            
            #line default
            #line hidden
            this.Write("\r\n\r\n");
            
            #line 27 "PythonModuleTemplate.tt"
 foreach (PythonPureModuleInfo modInfos in ModuleInfos) { 
            
            #line default
            #line hidden
            
            #line 28 "PythonModuleTemplate.tt"
 foreach (var kv in modInfos.ModuleFunctions) { var methodInfo = kv.Value;

		if (this.IsHidden(methodInfo))
			continue;
		string customCodeDeclaration;
		string customCodeImpl;
		if (this.GetCustomCode(methodInfo, "", out customCodeDeclaration, "    ", out customCodeImpl)) {
	
            
            #line default
            #line hidden
            
            #line 34 "PythonModuleTemplate.tt"
this.Write(this.ToStringHelper.ToStringWithCulture(customCodeDeclaration));

            
            #line default
            #line hidden
            this.Write("\r\n");
            
            #line 35 "PythonModuleTemplate.tt"
    string customDocString;
	if (GetDocString( methodInfo, "    ", out customDocString)) {
	
            
            #line default
            #line hidden
            this.Write("    \"\"\"\r\n    ");
            
            #line 37 "PythonModuleTemplate.tt"
this.Write(this.ToStringHelper.ToStringWithCulture(customDocString));

            
            #line default
            #line hidden
            this.Write("\r\n    \"\"\"\r\n");
            
            #line 38 "PythonModuleTemplate.tt"
 }
	
            
            #line default
            #line hidden
            
            #line 39 "PythonModuleTemplate.tt"
this.Write(this.ToStringHelper.ToStringWithCulture(customCodeImpl));

            
            #line default
            #line hidden
            this.Write("\r\n\r\n");
            
            #line 40 "PythonModuleTemplate.tt"
 continue; }

		string parameterAddSignatureString;
		string parameterSendAsArrayContent;
		string checkForThisReturnType;
		string returnTypeHint;
		string appendCallParameter;
		GetParameterInfos(modInfos.NetType, methodInfo, out parameterAddSignatureString, out parameterSendAsArrayContent, out checkForThisReturnType, out returnTypeHint, out appendCallParameter, prependAddSignatureString: "");

		
            
            #line default
            #line hidden
            this.Write("def ");
            
            #line 45 "PythonModuleTemplate.tt"
this.Write(this.ToStringHelper.ToStringWithCulture(kv.Key));

            
            #line default
            #line hidden
            this.Write("(");
            
            #line 45 "PythonModuleTemplate.tt"
this.Write(this.ToStringHelper.ToStringWithCulture(parameterAddSignatureString));

            
            #line default
            #line hidden
            this.Write(")");
            
            #line 45 "PythonModuleTemplate.tt"
this.Write(this.ToStringHelper.ToStringWithCulture(returnTypeHint));

            
            #line default
            #line hidden
            this.Write(":\r\n");
            
            #line 46 "PythonModuleTemplate.tt"
    
		string returnResultSnippet;
		string returnStatementSnippet;
		GetReturnValueSnippets(methodInfo, "    ", out returnResultSnippet, out returnStatementSnippet);
		
		string docString;
		
            
            #line default
            #line hidden
            
            #line 51 "PythonModuleTemplate.tt"
 if (GetDocString(methodInfo, "    ", out docString)) { 
            
            #line default
            #line hidden
            this.Write("    \"\"\"\r\n    ");
            
            #line 52 "PythonModuleTemplate.tt"
this.Write(this.ToStringHelper.ToStringWithCulture(docString));

            
            #line default
            #line hidden
            this.Write("\r\n    \"\"\"\r\n");
            
            #line 53 "PythonModuleTemplate.tt"
 } 
            
            #line default
            #line hidden
            
            #line 54 "PythonModuleTemplate.tt"
    string deprecationSnippet;
	if (GetDeprecationCodeSnippet(methodInfo, "    ", out deprecationSnippet)) {
	
            
            #line default
            #line hidden
            
            #line 56 "PythonModuleTemplate.tt"
this.Write(this.ToStringHelper.ToStringWithCulture(deprecationSnippet));

            
            #line default
            #line hidden
            this.Write("\r\n");
            
            #line 57 "PythonModuleTemplate.tt"
 }
	
            
            #line default
            #line hidden
            this.Write("    ");
            
            #line 58 "PythonModuleTemplate.tt"
this.Write(this.ToStringHelper.ToStringWithCulture(returnResultSnippet));

            
            #line default
            #line hidden
            this.Write("CallRemote.call_static(\"");
            
            #line 58 "PythonModuleTemplate.tt"
this.Write(this.ToStringHelper.ToStringWithCulture(modInfos.ModuleName));

            
            #line default
            #line hidden
            this.Write("\", \"");
            
            #line 58 "PythonModuleTemplate.tt"
this.Write(this.ToStringHelper.ToStringWithCulture(kv.Key));

            
            #line default
            #line hidden
            this.Write("\", [");
            
            #line 58 "PythonModuleTemplate.tt"
this.Write(this.ToStringHelper.ToStringWithCulture(parameterSendAsArrayContent));

            
            #line default
            #line hidden
            this.Write("], check_return_type=");
            
            #line 58 "PythonModuleTemplate.tt"
this.Write(this.ToStringHelper.ToStringWithCulture(checkForThisReturnType));

            
            #line default
            #line hidden
            this.Write(this.ToStringHelper.ToStringWithCulture(appendCallParameter));

            
            #line default
            #line hidden
            this.Write(")\r\n");
            
            #line 59 "PythonModuleTemplate.tt"
this.Write(this.ToStringHelper.ToStringWithCulture(returnStatementSnippet));

            
            #line default
            #line hidden
            this.Write("\r\n");
            
            #line 60 "PythonModuleTemplate.tt"
 } //for(methodInfo)
} // for(PythonPureModuleInfo) 
            
            #line default
            #line hidden
            
            #line 62 "PythonModuleTemplate.tt"
 foreach (var typeInfoAndBaseType in PythonTypesResolved()) {
	PythonTypeInfo typeInfo = typeInfoAndBaseType.Type;
	
            
            #line default
            #line hidden
            this.Write("class ");
            
            #line 64 "PythonModuleTemplate.tt"
this.Write(this.ToStringHelper.ToStringWithCulture(typeInfo.PythonType.TypeName));

            
            #line default
            #line hidden
            this.Write("(");
            
            #line 64 "PythonModuleTemplate.tt"
this.Write(this.ToStringHelper.ToStringWithCulture(typeInfoAndBaseType.ResolvedBaseType));

            
            #line default
            #line hidden
            this.Write("):\r\n");
            
            #line 65 "PythonModuleTemplate.tt"
    
		string classDocString;
		if (GetDocString(typeInfo.NetType, "    ", out classDocString)) { 
            
            #line default
            #line hidden
            this.Write("    \"\"\"\r\n    ");
            
            #line 67 "PythonModuleTemplate.tt"
this.Write(this.ToStringHelper.ToStringWithCulture(classDocString));

            
            #line default
            #line hidden
            this.Write("\r\n    \"\"\"\r\n\r\n");
            
            #line 68 "PythonModuleTemplate.tt"
 } 
            
            #line default
            #line hidden
            this.Write("    TYPENAME = \"");
            
            #line 69 "PythonModuleTemplate.tt"
this.Write(this.ToStringHelper.ToStringWithCulture(typeInfo.PythonType.FullName));

            
            #line default
            #line hidden
            this.Write("\"\r\n\r\n");
            
            #line 70 "PythonModuleTemplate.tt"
 foreach (var constant in typeInfo.Consts) { 
            
            #line default
            #line hidden
            this.Write("    ");
            
            #line 71 "PythonModuleTemplate.tt"
this.Write(this.ToStringHelper.ToStringWithCulture(constant.Name));

            
            #line default
            #line hidden
            this.Write(" = ");
            
            #line 71 "PythonModuleTemplate.tt"
this.Write(this.ToStringHelper.ToStringWithCulture(ConstValueAsCode(constant.Value)));

            
            #line default
            #line hidden
            this.Write("\r\n");
            
            #line 72 "PythonModuleTemplate.tt"
		
		string constDocString;
		if (FromDocAttribute(constant.Doc, "    ", out constDocString)) { 
            
            #line default
            #line hidden
            this.Write("    \"\"\"\r\n    ");
            
            #line 74 "PythonModuleTemplate.tt"
this.Write(this.ToStringHelper.ToStringWithCulture(constDocString));

            
            #line default
            #line hidden
            this.Write("\r\n    \"\"\"\r\n\r\n");
            
            #line 75 "PythonModuleTemplate.tt"
 } else { 
            
            #line default
            #line hidden
            this.Write("\r\n");
            
            #line 76 "PythonModuleTemplate.tt"
 } 
            
            #line default
            #line hidden
            
            #line 77 "PythonModuleTemplate.tt"
} 
            
            #line default
            #line hidden
            
            #line 78 "PythonModuleTemplate.tt"
if (string.IsNullOrEmpty(typeInfo.ConstructorFunctionName)) { 
            
            #line default
            #line hidden
            this.Write("    def __init__(self, instance_id: int) -> None:\r\n");
            
            #line 79 "PythonModuleTemplate.tt"
	string deprecationSnippet;
	if (GetDeprecationCodeSnippet(typeInfo.NetType, "        ", out deprecationSnippet)) { 
            
            #line default
            #line hidden
            
            #line 80 "PythonModuleTemplate.tt"
this.Write(this.ToStringHelper.ToStringWithCulture(deprecationSnippet));

            
            #line default
            #line hidden
            this.Write("\r\n");
            
            #line 81 "PythonModuleTemplate.tt"
 } 
            
            #line default
            #line hidden
            this.Write("        if not isinstance(instance_id, int):\r\n            raise RuntimeError(\"parameter instance_id must be an int\")\r\n        self.instance_id = instance_id\r\n");
            
            #line 84 "PythonModuleTemplate.tt"
}
else { 
            
            #line default
            #line hidden
            this.Write("    def __init__(self, instance_id: int = None) -> None:\r\n");
            
            #line 85 "PythonModuleTemplate.tt"
	string deprecationSnippet;
	if (GetDeprecationCodeSnippet(typeInfo.NetType, "        ", out deprecationSnippet)) { 
            
            #line default
            #line hidden
            
            #line 86 "PythonModuleTemplate.tt"
this.Write(this.ToStringHelper.ToStringWithCulture(deprecationSnippet));

            
            #line default
            #line hidden
            this.Write("\r\n");
            
            #line 87 "PythonModuleTemplate.tt"
 } 
            
            #line default
            #line hidden
            this.Write("        if instance_id is None:\r\n            self.instance_id = CallRemote.call_static(self.TYPENAME, \"");
            
            #line 89 "PythonModuleTemplate.tt"
this.Write(this.ToStringHelper.ToStringWithCulture(typeInfo.ConstructorFunctionName));

            
            #line default
            #line hidden
            this.Write("\", [], check_return_type=int)\r\n            report_instance_created(self.instance_id)\r\n " +
                    "       elif not isinstance(instance_id, int):\r\n            raise RuntimeError(" +
                    "\"parameter instance_id must be an int\")\r\n        else:\r\n            self.insta" +
                    "nce_id = instance_id\r\n");
            
            #line 97 "PythonModuleTemplate.tt"
}
            
            #line default
            #line hidden
            this.Write("\r\n    def __del__(self):\r\n        report_instance_gone(self.instance_id)\r\n");
            
            #line 101 "PythonModuleTemplate.tt"
 if (string.IsNullOrEmpty(typeInfo.CustomEqualsFunction)) { 
            
            #line default
            #line hidden
            this.Write("\r\n    def __eq__(self, obj):\r\n        # Our equality only depends on our instance id." +
                    " We\'re not holding actual data but are only a thin wrapper for the correspondin" +
                    "g server object.\r\n        return isinstance(obj, ");
            
            #line 104 "PythonModuleTemplate.tt"
this.Write(this.ToStringHelper.ToStringWithCulture(typeInfo.PythonType.TypeName));

            
            #line default
            #line hidden
            this.Write(") and obj.instance_id == self.instance_id\r\n\r\n");
            
            #line 105 "PythonModuleTemplate.tt"
 } else { 
            
            #line default
            #line hidden
            this.Write("\r\n    def __eq__(self, obj):\r\n        # a custom equals is available for the type\r\n  " +
                    "      if obj is None:\r\n            return False\r\n        if isinstance(obj, ");
            
            #line 108 "PythonModuleTemplate.tt"
this.Write(this.ToStringHelper.ToStringWithCulture(typeInfo.PythonType.TypeName));

            
            #line default
            #line hidden
            this.Write(") and obj.instance_id == self.instance_id:\r\n            # same type and id so sam" +
                    "e identify. it\'s basically me!\r\n            return True\r\n        if not hasattr" +
                    "(obj, \'instance_id\'):\r\n            # is not an object that we constructed\r\n     " +
                    "       return False\r\n        return CallRemote.call_on_object(self.instance_id, s" +
                    "elf.TYPENAME, \"");
            
            #line 115 "PythonModuleTemplate.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(typeInfo.CustomEqualsFunction));

            
            #line default
            #line hidden
            this.Write("\", [obj.instance_id], check_return_type=bool)\r\n\r\n");
            
            #line 116 "PythonModuleTemplate.tt"
 } 
            
            #line default
            #line hidden
            
            #line 117 "PythonModuleTemplate.tt"
			 foreach (var kv in typeInfo.StaticMember) { var methodInfo = kv.Value;
			if (this.IsHidden(methodInfo))
				continue;
			
            
            #line default
            #line hidden
            
            #line 120 "PythonModuleTemplate.tt"
string customCodeDeclaration;
			string customCodeImpl;
			if (this.GetCustomCode(methodInfo, "    ", out customCodeDeclaration, "    ", out customCodeImpl)) {
	
            
            #line default
            #line hidden
            this.Write("    @classmethod\r\n");
            
            #line 122 "PythonModuleTemplate.tt"
this.Write(this.ToStringHelper.ToStringWithCulture(customCodeDeclaration));

            
            #line default
            #line hidden
            this.Write("\r\n");
            
            #line 123 "PythonModuleTemplate.tt"
    string customDocString;
	if (GetDocString( methodInfo, "        ", out customDocString)) {
	
            
            #line default
            #line hidden
            this.Write("        \"\"\"\r\n        ");
            
            #line 125 "PythonModuleTemplate.tt"
this.Write(this.ToStringHelper.ToStringWithCulture(customDocString));

            
            #line default
            #line hidden
            this.Write("\r\n        \"\"\"\r\n");
            
            #line 126 "PythonModuleTemplate.tt"
 }
	
            
            #line default
            #line hidden
            
            #line 127 "PythonModuleTemplate.tt"
this.Write(this.ToStringHelper.ToStringWithCulture(customCodeImpl));

            
            #line default
            #line hidden
            this.Write("\r\n\r\n");
            
            #line 128 "PythonModuleTemplate.tt"
 continue; }

			string parameterAddSignatureString;
			string parameterSendAsArrayContent;
			string checkForThisReturnType;
			string returnTypeHint;
			string appendCallParameter;
			GetParameterInfos(typeInfo.NetType, methodInfo, out parameterAddSignatureString, out parameterSendAsArrayContent, out checkForThisReturnType, out returnTypeHint, out appendCallParameter);

			
            
            #line default
            #line hidden
            this.Write("    @classmethod\r\n    def ");
            
            #line 133 "PythonModuleTemplate.tt"
this.Write(this.ToStringHelper.ToStringWithCulture(kv.Key));

            
            #line default
            #line hidden
            this.Write("(cls");
            
            #line 133 "PythonModuleTemplate.tt"
this.Write(this.ToStringHelper.ToStringWithCulture(parameterAddSignatureString));

            
            #line default
            #line hidden
            this.Write(")");
            
            #line 133 "PythonModuleTemplate.tt"
this.Write(this.ToStringHelper.ToStringWithCulture(returnTypeHint));

            
            #line default
            #line hidden
            this.Write(":\r\n");
            
            #line 134 "PythonModuleTemplate.tt"
    
			string returnResultSnippet;
			string returnStatementSnippet;
			GetReturnValueSnippets(methodInfo, "        ", out returnResultSnippet, out returnStatementSnippet);
		
			string docString;
			
            
            #line default
            #line hidden
            
            #line 139 "PythonModuleTemplate.tt"
 if (GetDocString(methodInfo, "        ", out docString)) { 
            
            #line default
            #line hidden
            this.Write("        \"\"\"\r\n        ");
            
            #line 140 "PythonModuleTemplate.tt"
this.Write(this.ToStringHelper.ToStringWithCulture(docString));

            
            #line default
            #line hidden
            this.Write("\r\n        \"\"\"\r\n");
            
            #line 141 "PythonModuleTemplate.tt"
 } 
            
            #line default
            #line hidden
            
            #line 142 "PythonModuleTemplate.tt"
	string deprecationSnippet;
	if (GetDeprecationCodeSnippet(methodInfo, "        ", out deprecationSnippet)) {
	
            
            #line default
            #line hidden
            
            #line 144 "PythonModuleTemplate.tt"
this.Write(this.ToStringHelper.ToStringWithCulture(deprecationSnippet));

            
            #line default
            #line hidden
            this.Write("\r\n");
            
            #line 145 "PythonModuleTemplate.tt"
 }
	
            
            #line default
            #line hidden
            this.Write("        ");
            
            #line 146 "PythonModuleTemplate.tt"
this.Write(this.ToStringHelper.ToStringWithCulture(returnResultSnippet));

            
            #line default
            #line hidden
            this.Write("CallRemote.call_static(cls.TYPENAME, \"");
            
            #line 146 "PythonModuleTemplate.tt"
this.Write(this.ToStringHelper.ToStringWithCulture(kv.Key));

            
            #line default
            #line hidden
            this.Write("\", [");
            
            #line 146 "PythonModuleTemplate.tt"
this.Write(this.ToStringHelper.ToStringWithCulture(parameterSendAsArrayContent));

            
            #line default
            #line hidden
            this.Write("], check_return_type=");
            
            #line 146 "PythonModuleTemplate.tt"
this.Write(this.ToStringHelper.ToStringWithCulture(checkForThisReturnType));

            
            #line default
            #line hidden
            this.Write(this.ToStringHelper.ToStringWithCulture(appendCallParameter));

            
            #line default
            #line hidden
            this.Write(")\r\n");
            
            #line 147 "PythonModuleTemplate.tt"
this.Write(this.ToStringHelper.ToStringWithCulture(returnStatementSnippet));

            
            #line default
            #line hidden
            this.Write("\r\n");
            
            #line 148 "PythonModuleTemplate.tt"
 } 
            
            #line default
            #line hidden
            
            #line 149 "PythonModuleTemplate.tt"
			 foreach (var kv in typeInfo.InstanceMember) { var methodInfo = kv.Value;
			if (kv.Key == typeInfo.CustomEqualsFunction)
				continue;

			if (this.IsHidden(methodInfo))
				continue;

			if (this.IsAlreadyDefinedInBaseClass(methodInfo)) {
				continue;
			}

			string customCodeDeclaration;
			string customCodeImpl;
			if (this.GetCustomCode(methodInfo, "    ", out customCodeDeclaration, "    ", out customCodeImpl)) {
	
            
            #line default
            #line hidden
            
            #line 163 "PythonModuleTemplate.tt"
this.Write(this.ToStringHelper.ToStringWithCulture(customCodeDeclaration));

            
            #line default
            #line hidden
            this.Write("\r\n");
            
            #line 164 "PythonModuleTemplate.tt"
    string customDocString;
	if (GetDocString( methodInfo, "        ", out customDocString)) {
	
            
            #line default
            #line hidden
            this.Write("        \"\"\"\r\n        ");
            
            #line 166 "PythonModuleTemplate.tt"
this.Write(this.ToStringHelper.ToStringWithCulture(customDocString));

            
            #line default
            #line hidden
            this.Write("\r\n        \"\"\"\r\n");
            
            #line 167 "PythonModuleTemplate.tt"
 }
	
            
            #line default
            #line hidden
            
            #line 168 "PythonModuleTemplate.tt"
this.Write(this.ToStringHelper.ToStringWithCulture(customCodeImpl));

            
            #line default
            #line hidden
            this.Write("\r\n\r\n");
            
            #line 169 "PythonModuleTemplate.tt"
 continue; }

			string parameterAddSignatureString;
			string parameterSendAsArrayContent;
			string checkForThisReturnType;
			string returnTypeHint;
			string appendCallParameter;
			GetParameterInfos(typeInfo.NetType, methodInfo, out parameterAddSignatureString, out parameterSendAsArrayContent, out checkForThisReturnType, out returnTypeHint, out appendCallParameter);

			
            
            #line default
            #line hidden
            this.Write("    def ");
            
            #line 174 "PythonModuleTemplate.tt"
this.Write(this.ToStringHelper.ToStringWithCulture(kv.Key));

            
            #line default
            #line hidden
            this.Write("(self");
            
            #line 174 "PythonModuleTemplate.tt"
this.Write(this.ToStringHelper.ToStringWithCulture(parameterAddSignatureString));

            
            #line default
            #line hidden
            this.Write(")");
            
            #line 174 "PythonModuleTemplate.tt"
this.Write(this.ToStringHelper.ToStringWithCulture(returnTypeHint));

            
            #line default
            #line hidden
            this.Write(":\r\n");
            
            #line 175 "PythonModuleTemplate.tt"
    
			string returnResultSnippet;
			string returnStatementSnippet;
			GetReturnValueSnippets(methodInfo, "        ", out returnResultSnippet, out returnStatementSnippet);
		
			string docString;
			
            
            #line default
            #line hidden
            
            #line 180 "PythonModuleTemplate.tt"
 if (GetDocString(methodInfo, "        ", out docString)) { 
            
            #line default
            #line hidden
            this.Write("        \"\"\"\r\n        ");
            
            #line 181 "PythonModuleTemplate.tt"
this.Write(this.ToStringHelper.ToStringWithCulture(docString));

            
            #line default
            #line hidden
            this.Write("\r\n        \"\"\"\r\n");
            
            #line 182 "PythonModuleTemplate.tt"
 } 
            
            #line default
            #line hidden
            
            #line 183 "PythonModuleTemplate.tt"
	string deprecationSnippet;
	if (GetDeprecationCodeSnippet(methodInfo, "        ", out deprecationSnippet)) {
	
            
            #line default
            #line hidden
            
            #line 185 "PythonModuleTemplate.tt"
this.Write(this.ToStringHelper.ToStringWithCulture(deprecationSnippet));

            
            #line default
            #line hidden
            this.Write("\r\n");
            
            #line 186 "PythonModuleTemplate.tt"
 }
	
            
            #line default
            #line hidden
            this.Write("        ");
            
            #line 187 "PythonModuleTemplate.tt"
this.Write(this.ToStringHelper.ToStringWithCulture(returnResultSnippet));

            
            #line default
            #line hidden
            this.Write("CallRemote.call_on_object(self.instance_id, self.TYPENAME, \"");
            
            #line 187 "PythonModuleTemplate.tt"
this.Write(this.ToStringHelper.ToStringWithCulture(kv.Key));

            
            #line default
            #line hidden
            this.Write("\", [");
            
            #line 187 "PythonModuleTemplate.tt"
this.Write(this.ToStringHelper.ToStringWithCulture(parameterSendAsArrayContent));

            
            #line default
            #line hidden
            this.Write("], check_return_type=");
            
            #line 187 "PythonModuleTemplate.tt"
this.Write(this.ToStringHelper.ToStringWithCulture(checkForThisReturnType));

            
            #line default
            #line hidden
            this.Write(this.ToStringHelper.ToStringWithCulture(appendCallParameter));

            
            #line default
            #line hidden
            this.Write(")\r\n");
            
            #line 188 "PythonModuleTemplate.tt"
this.Write(this.ToStringHelper.ToStringWithCulture(returnStatementSnippet));

            
            #line default
            #line hidden
            this.Write("\r\n");
            
            #line 189 "PythonModuleTemplate.tt"
 } 
            
            #line default
            #line hidden
            this.Write("\r\n");
            
            #line 190 "PythonModuleTemplate.tt"
 } 
            
            #line default
            #line hidden
            this.Write("\r\n\r\n");
            return this.GenerationEnvironment.ToString();
        }
        #region Constructor
        public PythonModuleTemplate(
            IEnumerable<PythonTypeInfo> pythonTypes,
            IEnumerable<PythonPureModuleInfo> moduleFunctions,
            IReadOnlyDictionary<Type, PythonNonScriptingTypeMapping> knownNonscriptingTypeMappings,
            IReadOnlyDictionary<Type, PythonTypeName> knownScriptingTypeMappings,
            IReadOnlyDictionary<Type, IReadOnlyList<PythonTypeName>> abstractTypeImplementations,
            ScriptingDocAttribute moduleDoc,
            IWrapperTypeManager wrapperInfo) {
            this.PythonTypes = pythonTypes;
            this.KnownNonscriptingTypeMappings = knownNonscriptingTypeMappings;
            this.KnownScriptingTypeMappings = knownScriptingTypeMappings;
            this.abstractTypeImplementations = abstractTypeImplementations;
            this.WrapperInfo = wrapperInfo;
            this.ModuleInfos = moduleFunctions;
            this.ModuleDoc = moduleDoc;
        }
        #endregion
        public struct PythonTypeWithResolvedBaseType
        {
            public PythonTypeWithResolvedBaseType(PythonTypeInfo type, string resolvedBaseType) {
                Type = type;
                ResolvedBaseType = resolvedBaseType;
            }

            public PythonTypeInfo Type { get; }
            public string ResolvedBaseType { get; }
        }

        /// <summary>
        /// Try topological sort of derived types: base types must be defined before derived types.
        /// However, when cyclic types appear, they can't know about each other. In that case just abort and use object
        /// as base type on in CS-defined base type for them.
        /// </summary>
        public IEnumerable<PythonTypeWithResolvedBaseType> PythonTypesResolved() {
            var derivesFromAndNeedsToBeResolved = new Dictionary<PythonTypeInfo, PythonTypeInfo>();
            var derivesFrom = new Dictionary<PythonTypeInfo, string>();

            foreach (var t in PythonTypes) {
                PythonTypeInfo resolvedBaseType = null;
                string fullQualifiedNameOfResolvedBaseType = "object";
                // base type may actually be defined in a different assembly and not in this list or no base class at all (-> object)
                if (t.PythonBaseType.HasValue) {
                    if (t.PythonBaseType.Value.ModuleName != t.PythonType.ModuleName) {
                        Log.WarnFormat("Code generation only coveres derived types for the same module (see {0} -> {1})", t.PythonType.FullName,
                            t.PythonBaseType.Value.FullName);
                    } else {
                        // find base type, so we can make the python derived class from the right class...
                        var baseType = PythonTypes.FirstOrDefault(p => p.PythonType.FullName == t.PythonBaseType.Value.FullName);
                        if (baseType == null) {
                            Log.WarnFormat("Code generation could not resolve base type {0}", t.PythonBaseType.Value.FullName);
                        }
                        // found base type. it either defined a base type itself (other than 'object') or not
                        resolvedBaseType = baseType;
                        fullQualifiedNameOfResolvedBaseType = t.PythonBaseType.Value.TypeName;
                    }
                }
                derivesFromAndNeedsToBeResolved[t] = resolvedBaseType;
                derivesFrom[t] = fullQualifiedNameOfResolvedBaseType;
            }

            while (derivesFromAndNeedsToBeResolved.Count > 0) {
                var candidates = derivesFromAndNeedsToBeResolved.Where(kv => kv.Value == null).Select(kv => kv.Key).OrderBy(name => name.PythonType.TypeName).ToList();
                if (candidates.Count == 0) {
                    // cycle detected... pick one with *any* undefined base type!
                    var anyTypeWithUnresolvedBaseType = derivesFromAndNeedsToBeResolved.First().Key;
                    Log.WarnFormat("Found cycle in module-local dependencies {0}, breaking it at {1}", string.Join("->", derivesFromAndNeedsToBeResolved.Select(t => t.Key.PythonType.FullName)),
                        anyTypeWithUnresolvedBaseType.PythonType.FullName);
                    derivesFromAndNeedsToBeResolved[anyTypeWithUnresolvedBaseType] = null;
                } else {
                    foreach (var t in candidates) {
                        yield return new PythonTypeWithResolvedBaseType(t, derivesFrom[t]);
                        derivesFromAndNeedsToBeResolved.Remove(t);
                        // mark what derived to this class as resolved as well
                        foreach (var fromClassReferencing in derivesFromAndNeedsToBeResolved.Where(kv => kv.Value == t).Select(kv => kv.Key).ToList()) {
                            derivesFromAndNeedsToBeResolved[fromClassReferencing] = null;
                        }
                    }
                }
            }
        }

        public bool IsAlreadyDefinedInBaseClass(MethodInfo methodInfo) {
            if (methodInfo.DeclaringType == methodInfo.ReflectedType)
                return false;

            var superClass = methodInfo.DeclaringType.GetCustomAttribute<ScriptingTypeAttribute>();
            if (superClass == null)
                return false;

            var ourClass = methodInfo.ReflectedType.GetCustomAttribute<ScriptingTypeAttribute>();
            if (ourClass == null)
                return false;

            if (ourClass.BaseType == superClass.QualifiedName)
                return true;

            return false;
        }

        public bool IsHidden(MethodInfo methodInfo) {
            return methodInfo.GetCustomAttribute<ScriptingHiddenAPIAttribute>() != null;
        }

        public bool GetCustomCode(MethodInfo methodInfo, string baseIndendation, out string customDeclaration, string additionalIndentationForImpl, out string customImplementation) {
            var customCode = methodInfo.GetCustomAttribute<ScriptingCustomCodeAttribute>();
            if (customCode == null) {
                customDeclaration = "";
                customImplementation = "";
                return false;
            } else {
                customDeclaration = PythonCodeHelper.NormalizeIndentation(baseIndendation, customCode.CustomDeclaration);
                customImplementation = PythonCodeHelper.NormalizeIndentation(baseIndendation + additionalIndentationForImpl, customCode.CustomImplementation);

                // inject lines before code in case there are any snippets involved...
                customImplementation = PythonSnippets.ApplySnippets(customImplementation, methodInfo.GetCustomAttribute<ScriptingDeprecatedAttribute>());

                return true;
            }
        }

        public bool GetDeprecationCodeSnippet(Type typeOfClass, string newIndentation, out string codeSnippetToInject) {
            var deprecated = typeOfClass.GetCustomAttribute<ScriptingDeprecatedAttribute>();
            return GetDeprecationCodeSnippetHelper(deprecated, newIndentation, out codeSnippetToInject);
        }
        public bool GetDeprecationCodeSnippet(MethodInfo methodInfo, string newIndentation, out string codeSnippetToInject) {
            var deprecated = methodInfo.GetCustomAttribute<ScriptingDeprecatedAttribute>();
            return GetDeprecationCodeSnippetHelper(deprecated, newIndentation, out codeSnippetToInject);
        }

        private static bool GetDeprecationCodeSnippetHelper(ScriptingDeprecatedAttribute deprecated, string newIndentation, out string codeSnippetToInject) {
            if (deprecated == null) {
                codeSnippetToInject = string.Empty;
                return false;
            }

            codeSnippetToInject = PythonCodeHelper.NormalizeIndentation(newIndentation, PythonSnippets.ForDeprecation(deprecated.DeprecatedMessage));

            return true;
        }

        public bool GetDocString(Type classType, string newlineIdentation, out string docString) {
            var doc = classType.GetCustomAttribute<ScriptingDocAttribute>();
            return FromDocAttribute(doc, newlineIdentation, out docString);
        }

        public bool GetDocString(MethodInfo methodInfo, string newlineIdentation, out string docString) {
            var doc = methodInfo.GetCustomAttribute<ScriptingDocAttribute>();
            return FromDocAttribute(doc, newlineIdentation, out docString);
        }

        private static bool FromDocAttribute(ScriptingDocAttribute doc, string newlineIdentation, out string docString) {
            if (doc == null) {
                docString = string.Empty;
                return false;
            }

            string result = doc.Documentation;
            result = PreprocessDocString(result);

            result = PythonCodeHelper.NormalizeIndentation(newlineIdentation, result);
            // strip any newlines from the beginning of the documentation - restructured text doesn't like them.
            // still we need the indentation before the documentation when we include it in our template source, too...
            result = result.TrimStart();
            docString = result;
            return true;
        }

        internal static string PreprocessDocString(string str) {
            // calnera documentation markup supports custom tags in a '@@tag' format for sphinx processing.
            // convert them to something meaningful.

            // @@param and @@return custom tags can appear directly after the '///' line in the C# code.
            // we need to inject a newline in front of $@param or @@return since the python docstring input will
            // have lost some newlines... for regex simplicity always inject a newline (avoiding two following newlines).
            var firstCustomTagIdx = str.IndexOf("@@");
            if (-1 != firstCustomTagIdx // found @@
                && str.IndexOf(Environment.NewLine + "@@") != firstCustomTagIdx - Environment.NewLine.Length // and if it's not preceed by newline already...
                ) {
                str = str.Insert(firstCustomTagIdx, Environment.NewLine);
            }

            str = str.Replace("@@return", Environment.NewLine + ":returns:");
            str = Regex.Replace(str, @"@@param\s+(\w*)\s+", Environment.NewLine + ":param $1: ");

            return str;
        }

        public static string ConstValueAsCode(object value) {
            if (value == null) {
                return "None";
            }
            var strValue = value as string;
            if (strValue != null) {
                return "\"" + strValue + "\"";
            }
            var boolValue = value as bool?;
            if (boolValue == true) return "True";
            if (boolValue == false) return "False";
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// For complex types like tuples we need to have imports, too  - otherwise type hints won't be evaluated at runtime
        /// </summary>
        /// <returns>array of module names to import</returns>
        public string[] GetAdditionalImportsForComplexTypeHints() {
            var referencedModulesFromParametersAndReturnValues = new SortedSet<string>();

            foreach (var typeInfo in PythonTypes) {
                var methodInfos = typeInfo.InstanceMember.Values.Concat(typeInfo.StaticMember.Values);
                foreach (var methodInfo in methodInfos) {
                    TryRegisterUsedModuleName(referencedModulesFromParametersAndReturnValues, methodInfo.ReturnType);
                    IEnumerable<ParameterInfo> parameterInfos = methodInfo.GetParameters();
                    if (PythonTypeInfo.IsExtensionCall(typeInfo.NetType, methodInfo)) {
                        // skip first parameter in case of extension methods
                        parameterInfos = parameterInfos.Skip(1);
                    }
                    foreach (var parameterInfo in parameterInfos) {
                        TryRegisterUsedModuleName(referencedModulesFromParametersAndReturnValues, parameterInfo.ParameterType);
                    }
                }
                foreach (var @import in typeInfo.NetType.GetCustomAttributes<ScriptingImportAttribute>()) {
                    referencedModulesFromParametersAndReturnValues.Add(@import.CustomImport);
                }
            }

            return referencedModulesFromParametersAndReturnValues.ToArray();
        }

        private void TryRegisterUsedModuleName(ISet<string> referencedModulesFromParametersAndReturnValues, Type t) {
            while (t.IsArray) t = t.GetElementType();

            if (t.GetCustomAttribute<ScriptingTypeAttribute>() is var directAttribute && directAttribute != null) {
                referencedModulesFromParametersAndReturnValues.Add(directAttribute.ModuleName);
            } else if (KnownNonscriptingTypeMappings.TryGetValue(t, out var typeMapping) && typeMapping.MapType == PythonNonScriptingTypeMapping.Map.ManualCode) {
                referencedModulesFromParametersAndReturnValues.Add(typeMapping.PythonType.ModuleName);
            }
        }

        public void GetParameterInfos(Type netType, MethodInfo methodInfo, out string parameterAddSignatureString,
            out string parameterSendAsArrayContent, out string checkForThisReturnType, out string returnTypeHint, out string appendCallParameter,
            string prependAddSignatureString = ", ") {
            var parametersAll = methodInfo.GetParameters();
            // skip first parameter in case of extension methods
            if (PythonTypeInfo.IsExtensionCall(netType, methodInfo) && PythonTypeInfo.IsInstanceExtensionCall(netType, methodInfo, WrapperInfo))
                parametersAll = parametersAll.Skip(1).ToArray();
            var parameters = parametersAll;
            appendCallParameter = string.Empty;
            if (parametersAll.Any(p => p.ParameterType == typeof(ScriptingRawInputData))) {
                parameters = parametersAll.Where(p => p.ParameterType != typeof(ScriptingRawInputData)).ToArray();
                // change the 'raw_data=<varname>' parameter for CallRemote.call
                appendCallParameter += ", raw_data=" + parametersAll.First(p => p.ParameterType == typeof(ScriptingRawInputData)).Name;
            }
            if (parametersAll.Any(p => p.ParameterType == typeof(ScriptingRawOutputData))) {
                parameters = parameters.Where(p => p.ParameterType != typeof(ScriptingRawOutputData)).ToArray();
                // change the 'raw_data=<varname>' parameter for CallRemote.call
                appendCallParameter += ", raw_output_data_destination=" + parametersAll.First(p => p.ParameterType == typeof(ScriptingRawOutputData)).Name;
            }

            if (parametersAll.Length > 0) {
                parameterAddSignatureString = prependAddSignatureString + string.Join(", ", parametersAll.Select(ParameterNameWithOptionalTypeHintAndDefaultValue));
                parameterSendAsArrayContent = string.Join(", ", parameters.Select(WrapParameterValue));
            } else {
                parameterAddSignatureString = string.Empty;
                parameterSendAsArrayContent = string.Empty;
            }

            if (abstractTypeImplementations.TryGetValue(methodInfo.ReturnType, out var returnTypeImplementations)) {
                returnTypeHint = " -> Union[" + string.Join(", ", returnTypeImplementations.Select(t => "'" + t.FullName + "'")) + "]";
            } else {
                returnTypeHint = GetMappedPythonType(methodInfo.ReturnType, TypeHintContext.TypeHintForParameterOrReturnValue) is string mappedType ? " -> " + mappedType
                     : methodInfo.ReturnType == typeof(void) ? " -> None"
                     : string.Empty;
            }

            checkForThisReturnType = GetMappedPythonType(methodInfo.ReturnType, TypeHintContext.IsInstanceCheck) is string knownType
                ? knownType
                : (WrapperInfo.IsTypeDirectlySupported(methodInfo.ReturnType, out var _) || WrapperInfo.NeedsAWrapper(methodInfo.ReturnType)) ? "list"
                : "None";
        }

        private string WrapParameterValue(ParameterInfo p) {
            var t = p.ParameterType;

            if (t.IsArray) {
                // arrays of internal types
                var elementType = t.GetElementType();
                var isArrayOfArray = false;
                if (elementType.IsArray) {
                    isArrayOfArray = true;
                    // but strings only.
                    elementType = elementType.GetElementType();
                    if (elementType.IsArray) {
                        // do not unwrap further.
                        return p.Name;
                    }
                }
                if (elementType == typeof(object)) {
                    return p.Name;
                }
                if (KnownNonscriptingTypeMappings.TryGetValue(elementType, out var elementTypeMapping)) {
                    if (elementTypeMapping.MapType == PythonNonScriptingTypeMapping.Map.BuiltIn) {
                        return p.Name;
                    }
                    if (elementTypeMapping.PropertyMapFromDotNetToPython == null)
                        throw new ArgumentException($"type {t} needs property mapping");
                    string mapCode = "{" + string.Join(",", elementTypeMapping.PropertyMapFromDotNetToPython.Select(pair =>
                      "\"" + pair.Item1 + "\": lambda_param." + pair.Item2
                    )) + "}";
                    if (isArrayOfArray) {
                        return $"list(map(lambda lambda_paramlist: list(map(lambda lambda_param: {mapCode}, lambda_paramlist)), {p.Name}))";
                    } else {
                        return $"list(map(lambda lambda_param: {mapCode}, {p.Name}))";
                    }
                } else {
                    if (KnownScriptingTypeMappings.ContainsKey(elementType)) {
                        // scraped type
                        if (isArrayOfArray) {
                            return $"list(map(lambda lambda_paramlist: list(map(lambda lambda_param: {ExtractInstanceIdFromVariable("lambda_param")}, lambda_paramlist)), {p.Name}))";
                        } else {
                            return $"list(map(lambda instance: {ExtractInstanceIdFromVariable("instance")}, {p.Name}))";
                        }
                    }
                    throw new ArgumentException($"Parameter type {t} has no known represenation in Python");
                }
            } else if (KnownNonscriptingTypeMappings.TryGetValue(t, out var typeMapping)) {
                // .. elementary types only for now
                if (typeMapping.MapType == PythonNonScriptingTypeMapping.Map.BuiltIn)
                    return p.Name;
                if (typeMapping.PropertyMapFromDotNetToPython == null)
                    throw new ArgumentException($"type {t} needs property mapping");
                return "{" + string.Join(",", typeMapping.PropertyMapFromDotNetToPython.Select(pair =>
                  "\"" + pair.Item1 + "\":" + p.Name + "." + pair.Item2
                )) + "}";
            } else if (t == typeof(object)) {
                return p.Name;
            } else if (KnownScriptingTypeMappings.TryGetValue(t, out var scriptingTypeRef)) {
                // scraped type
                return ExtractInstanceIdFromVariable(p.Name);
            } else {
                throw new ArgumentException($"Parameter type {t} has no known represenation in Python");
            }
        }

        private static string ExtractInstanceIdFromVariable(string varName) => $"0 if {varName} is None else {varName}.instance_id";

        private string ParameterNameWithOptionalTypeHintAndDefaultValue(ParameterInfo p) {
            string parameterSignature = p.Name;
            var typeMappedToPythonOrNone = GetMappedPythonType(p.ParameterType, TypeHintContext.TypeHintForParameterOrReturnValue);
            if (typeMappedToPythonOrNone != null) {
                // add type hint
                parameterSignature += ": " + typeMappedToPythonOrNone;
            }
            if (p.IsOptional) {
                // add default value
                string pythonDefaultExpression;
                if (KnownNonscriptingTypeMappings.TryGetValue(p.ParameterType, out var typeMappings) && typeMappings.MapType == PythonNonScriptingTypeMapping.Map.ManualCode
                    && p.ParameterType.IsValueType && p.DefaultValue == null) {
                    // esp. enums need to use their type as default value *if* a value is needed (e.g. value type) and null was provided as
                    // intended default (and not implying the struct constructor)
                    pythonDefaultExpression = typeMappings.PythonType.TypeName + "()";
                } else {
                    pythonDefaultExpression = ConstValueAsCode(p.DefaultValue);
                }
                parameterSignature += " = " + pythonDefaultExpression;
            }

            return parameterSignature;
        }
        private enum TypeHintContext { TypeHintForParameterOrReturnValue, IsInstanceCheck }
        // returns null if unknown
        private string GetMappedPythonType(Type type, TypeHintContext context) {
            if (type.IsArray) {
                if (context == TypeHintContext.IsInstanceCheck || type.GetArrayRank() > 1) {
                    return "list";
                } else {
                    var mappedElementType = GetMappedPythonType(type.GetElementType(), context);
                    if (mappedElementType == null) return null;
                    return $"List[{mappedElementType}]";
                }
            }

            if (KnownNonscriptingTypeMappings != null && KnownNonscriptingTypeMappings.TryGetValue(type, out var typeMapping)) {
                if (typeMapping.MapType == PythonNonScriptingTypeMapping.Map.BuiltIn) {
                    return typeMapping.PythonType.FullName;
                }
                if (context != TypeHintContext.IsInstanceCheck) {
                    return $"'{typeMapping.PythonType.FullName}'";
                }
            }

            if (KnownScriptingTypeMappings != null && context != TypeHintContext.IsInstanceCheck && KnownScriptingTypeMappings.TryGetValue(type, out var scriptingMapping)) {
                return $"'{scriptingMapping.FullName}'";
            }

            return null;
        }

        public void GetReturnValueSnippets(MethodInfo methodInfo, string newlineIdentation, out string captureResult, out string returnLine) {
            var netType = methodInfo.ReturnType;
            if (netType == typeof(void)) {
                captureResult = string.Empty;
                returnLine = string.Empty;
                return;
            }

            if (netType.IsArray) {
                // arrays of internal types
                var elementType = netType.GetElementType();
                var isArrayOfArray = false;
                if (elementType.IsArray) {
                    // but strings only.
                    elementType = elementType.GetElementType();
                    if (elementType.IsArray) {
                        // do not unwrap further.
                        captureResult = "return ";
                        returnLine = string.Empty;
                        return;
                    }
                    isArrayOfArray = true;
                }
                if (elementType == typeof(object)) {
                    captureResult = "return ";
                    returnLine = string.Empty;
                    return;
                }
                if (KnownNonscriptingTypeMappings.TryGetValue(elementType, out var elementTypeMapping)) {
                    if (elementTypeMapping.MapType == PythonNonScriptingTypeMapping.Map.BuiltIn) {
                        captureResult = "return ";
                        returnLine = string.Empty;
                        return;
                    } else {
                        captureResult = "data = ";
                        if (elementTypeMapping.PropertyMapFromDotNetToPython == null)
                            throw new ArgumentException($"type {netType} needs property mapping");
                        string mapOp;
                        if (isArrayOfArray) {
                            mapOp = "list(map(lambda lambda_param: list(map(applyMap, lambda_param)), data))";
                        } else {
                            mapOp = "list(map(applyMap, data))";
                        }
                        returnLine = newlineIdentation + "from " + elementTypeMapping.PythonType.ModuleName + " import " + elementTypeMapping.PythonType.TypeName + Environment.NewLine +
                            newlineIdentation + "def applyMap(input):" + Environment.NewLine +
                            newlineIdentation + "    result = " + elementTypeMapping.PythonType.TypeName + "()" + Environment.NewLine +
                            string.Join("", elementTypeMapping.PropertyMapFromDotNetToPython.Select(pair =>
                              newlineIdentation + "    result." + pair.Item2 + " = input[\"" + pair.Item1 + "\"]" + Environment.NewLine
                            )) + newlineIdentation + "    return result" + Environment.NewLine +
                            newlineIdentation + "return " + mapOp + Environment.NewLine;
                        return;
                    }
                } else {
                    // extract variable
                    if (KnownScriptingTypeMappings.TryGetValue(elementType, out var scriptingTypeReference)) {
                        string mapOp; // map(1.., map(2..,data))
                        if (isArrayOfArray) {
                            mapOp = "list(map(lambda lambda_param: list(map(create_instance_for, lambda_param)), results))";
                        } else {
                            mapOp = "list(map(create_instance_for, results))";
                        }
                        // case for scripting mapped types
                        captureResult = "results = ";
                        returnLine = newlineIdentation + "return " + mapOp + Environment.NewLine;
                        return;
                    } else {
                        throw new ArgumentException($"Array return type {elementType} has no known represenation in Python for {methodInfo}");
                    }
                }
            }
            // internal (non-scripting) types
            if (KnownNonscriptingTypeMappings.TryGetValue(netType, out var typeMapping)) {
                if (typeMapping.MapType == PythonNonScriptingTypeMapping.Map.BuiltIn) {
                    captureResult = "return ";
                    returnLine = string.Empty;
                    return;
                } else {
                    captureResult = "data = ";
                    if (typeMapping.PropertyMapFromDotNetToPython == null)
                        throw new ArgumentException($"type {netType} needs property mapping");
                    returnLine = newlineIdentation + "from " + typeMapping.PythonType.ModuleName + " import " + typeMapping.PythonType.TypeName + Environment.NewLine +
                        newlineIdentation + "result = " + typeMapping.PythonType.TypeName + "()" + Environment.NewLine +
                        string.Join("", typeMapping.PropertyMapFromDotNetToPython.Select(pair =>
                          newlineIdentation + "result." + pair.Item2 + " = data[\"" + pair.Item1 + "\"]" + Environment.NewLine
                        )) + newlineIdentation + "return result" + Environment.NewLine;
                    return;
                }
            } else if (netType == typeof(object)) {
                captureResult = "return ";
                returnLine = string.Empty;
                return;
            } else {
                if (KnownScriptingTypeMappings.TryGetValue(netType, out var scriptingTypeReference)) {
                    // case for scripting mapped types
                    captureResult = "result = ";
                    returnLine = newlineIdentation + "return create_instance_for(result)" + Environment.NewLine;
                    return;
                } else {
                    throw new ArgumentException($"Return type {netType} has no known represenation in Python");
                }
            }
        }
    }

    #line default
    #line hidden
}
#pragma warning restore 1591
