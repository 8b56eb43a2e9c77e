using System.Collections.ObjectModel;
using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.Reflection
{
   /// <summary>
   /// This class enables you to specify the graphic element category, icon resp as well as the graphic feature groups.
   /// </summary>
   public sealed class GraphicElementAttribute : PlugInAttribute
   {
      /// <summary>
      /// Stays null unless a constructor with feature groups is used, so FeatureGroups can return
      /// null.
      /// </summary>
      private Collection<FeatureGroup> featureGroups;

      /// <summary>
      /// Registers the annotated type as a plug-in of type GraphicElement under the given key.
      /// </summary>
      public GraphicElementAttribute(string key)
         : base(typeof(GraphicElement), key)
      {
      }

      public GraphicElementAttribute(string key, string category) : this(key)
      {
         Category = category;
      }

      public GraphicElementAttribute(string key, string category, string iconSource) : this(key)
      {
         Category = category;
         IconSource = iconSource;
      }

      public GraphicElementAttribute(string key, string category, string iconSource, FeatureGroup group1) : this(key)
      {
         Category = category;
         IconSource = iconSource;
         this.featureGroups = new Collection<FeatureGroup>();
         this.featureGroups.Add(group1);
      }

      public GraphicElementAttribute(string key, string category, string iconSource, FeatureGroup group1, FeatureGroup group2) : this(key)
      {
         Category = category;
         IconSource = iconSource;
         this.featureGroups = new Collection<FeatureGroup>();
         this.featureGroups.Add(group1);
         this.featureGroups.Add(group2);
      }

      /// <summary>
      /// Only this overload sets IsCustom; all others leave it false.
      /// </summary>
      public GraphicElementAttribute(string key, string category, string iconSource, bool isCustom, FeatureGroup group1, FeatureGroup group2) : this(key)
      {
         Category = category;
         IconSource = iconSource;
         IsCustom = isCustom;
         this.featureGroups = new Collection<FeatureGroup>();
         this.featureGroups.Add(group1);
         this.featureGroups.Add(group2);
      }

      public GraphicElementAttribute(string key, string category, string iconSource, FeatureGroup group1, FeatureGroup group2, FeatureGroup group3) : this(key)
      {
         Category = category;
         IconSource = iconSource;
         this.featureGroups = new Collection<FeatureGroup>();
         this.featureGroups.Add(group1);
         this.featureGroups.Add(group2);
         this.featureGroups.Add(group3);
      }

      /// <summary>
      /// Internal parameterless form with an empty key, for creation inside the assembly.
      /// </summary>
      internal GraphicElementAttribute() : this(string.Empty)
      {
      }

      /// <summary>
      /// Gets the name of the graphic feature icon to use.
      /// </summary>
      /// <value>The name of the icon.</value>
      public string IconSource { get; private set; }

      /// <summary>
      /// Gets a collection of <see cref="FeatureGroup"/>s the feature supports.
      /// </summary>
      /// <value>Collection of <see cref="FeatureGroup"/>s</value>
      /// <seealso cref="FeatureGroup"/>
      public Collection<FeatureGroup> FeatureGroups
      {
         get
         {
            // The collection itself is handed out, so callers can add or remove groups after
            // construction.
            return featureGroups;
         }
      }

      /// <summary>
      /// Gets the category the graphic feature belongs to.
      /// </summary>
      /// <value>Category.</value>
      public string Category { get; private set; }

      public bool IsCustom { get; private set; }
   }
}
