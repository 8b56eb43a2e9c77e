namespace Zenlelio.PA.App.UI.ViewModels.Properties
{
	using System;

	[global::System.AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
	public sealed class AspChildControlTypeAttribute : Attribute
	{
		public AspChildControlTypeAttribute([NotNull] string tagName, [NotNull] Type controlType)
		{
			TagName = tagName;
			ControlType = controlType;
		}

		[NotNull]
		public string TagName { get; }

		[NotNull]
		public Type ControlType { get; }
	}

	[global::System.AttributeUsage(AttributeTargets.Property | AttributeTargets.Method)]
	[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
	public sealed class AspDataFieldAttribute : Attribute
	{
	}

	[global::System.AttributeUsage(AttributeTargets.Property | AttributeTargets.Method)]
	[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
	public sealed class AspDataFieldsAttribute : Attribute
	{
	}

	[global::System.AttributeUsage(AttributeTargets.Property)]
	[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
	public sealed class AspMethodPropertyAttribute : Attribute
	{
	}

	[global::System.AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
	public sealed class AspRequiredAttributeAttribute : Attribute
	{
		public AspRequiredAttributeAttribute([NotNull] string attribute)
		{
			Attribute = attribute;
		}

		[NotNull]
		public string Attribute { get; }
	}

	[global::System.AttributeUsage(AttributeTargets.Property)]
	[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
	public sealed class AspTypePropertyAttribute : Attribute
	{
		public bool CreateConstructorReferences { get; }

		public AspTypePropertyAttribute(bool createConstructorReferences)
		{
			CreateConstructorReferences = createConstructorReferences;
		}
	}

	[global::System.AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
	public sealed class RazorImportNamespaceAttribute : Attribute
	{
		public RazorImportNamespaceAttribute([NotNull] string name)
		{
			Name = name;
		}

		[NotNull]
		public string Name { get; }
	}

	[global::System.AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
	public sealed class RazorInjectionAttribute : Attribute
	{
		public RazorInjectionAttribute([NotNull] string type, [NotNull] string fieldName)
		{
			Type = type;
			FieldName = fieldName;
		}

		[NotNull]
		public string Type { get; }

		[NotNull]
		public string FieldName { get; }
	}

	[global::System.AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
	public sealed class RazorDirectiveAttribute : Attribute
	{
		public RazorDirectiveAttribute([NotNull] string directive)
		{
			Directive = directive;
		}

		[NotNull]
		public string Directive { get; }
	}

	[global::System.AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
	public sealed class RazorPageBaseTypeAttribute : Attribute
	{
		public RazorPageBaseTypeAttribute([NotNull] string baseType)
		{
			BaseType = baseType;
		}

		public RazorPageBaseTypeAttribute([NotNull] string baseType, string pageName)
		{
			BaseType = baseType;
			PageName = pageName;
		}

		[NotNull]
		public string BaseType { get; }

		[CanBeNull]
		public string PageName { get; }
	}

	[global::System.AttributeUsage(AttributeTargets.Method)]
	[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
	public sealed class RazorHelperCommonAttribute : Attribute
	{
	}

	[global::System.AttributeUsage(AttributeTargets.Property)]
	[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
	public sealed class RazorLayoutAttribute : Attribute
	{
	}

	[global::System.AttributeUsage(AttributeTargets.Method)]
	[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
	public sealed class RazorWriteLiteralMethodAttribute : Attribute
	{
	}

	[global::System.AttributeUsage(AttributeTargets.Method)]
	[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
	public sealed class RazorWriteMethodAttribute : Attribute
	{
	}

	[global::System.AttributeUsage(AttributeTargets.Parameter)]
	[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
	public sealed class RazorWriteMethodParameterAttribute : Attribute
	{
	}

	[global::System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
	[global::System.Diagnostics.DebuggerNonUserCode]
	internal class Resources
	{
		private static global::System.Resources.ResourceManager resourceMan;

		private static global::System.Globalization.CultureInfo resourceCulture;

		internal Resources()
		{
		}

		[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Resources.ResourceManager ResourceManager
		{
			get
			{
				if (resourceMan == null)
				{
					resourceMan = new global::System.Resources.ResourceManager("Zenlelio.PA.App.UI.ViewModels.Properties.Resources", typeof(Resources).Assembly);
				}
				return resourceMan;
			}
		}

		[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Globalization.CultureInfo Culture
		{
			get => resourceCulture;
			set => resourceCulture = value;
		}
	}
}
