using System.Diagnostics.CodeAnalysis;

namespace Zenlelio.Micro.Metadata;

/// <summary>
/// Provides metadata information for stack translations.
/// </summary>
public class StackTranslationMetadata : MetadataStore
{
   /// <summary>
   /// NaN means no Z translation; HasTranslateZMicron also rejects infinities, so only finite
   /// values are saved.
   /// </summary>
   private double translateZMicron = double.NaN;

   #region Constructors

   /// <summary>
   /// Initializes a new instance of the <see cref="StackTranslationMetadata"/> class.
   /// </summary>
   public StackTranslationMetadata()
   {
   }


   /// <summary>
   /// Initializes a new instance of the <see cref="StackTranslationMetadata"/> class, cloning the given instance.
   /// </summary>
   protected StackTranslationMetadata([DisallowNull] StackTranslationMetadata other)
   {
      if (other == null)
      {
         throw new ArgumentNullException(nameof(other));
      }
      translateZMicron = other.translateZMicron;
   }

   #endregion

   #region Public properties

   /// <summary>
   /// Gets a value indicating whether the data about the Z translation is available.
   /// </summary>
   /// <value><c>true</c> if the Z translation is available; otherwise, <c>false</c>.</value>
   public bool HasTranslateZMicron => !double.IsNaN(translateZMicron) && !double.IsInfinity(translateZMicron);


   /// <summary>
   /// Gets or sets the Z translation.
   /// </summary>
   /// <value>The Z translation.</value>
   public double TranslateZMicron
   {
      get => translateZMicron;
      set => translateZMicron = value;
   }

   #endregion

   #region Public methods

   #region Cloning

   /// <summary>
   /// Creates a new <see cref="StackTranslationMetadata"/> that is a copy of the current instance.
   /// </summary>
   /// <returns></returns>
   public StackTranslationMetadata Clone()
   {
      return new StackTranslationMetadata(this);
   }


   /// <summary>
   /// Creates a new <see cref="MetadataStore"/> that is a copy of the current instance.
   /// </summary>
   /// <returns></returns>
   public override MetadataStore CloneCore()
   {
      return Clone();
   }

   #endregion

   #endregion

   #region Protected methods

   /// <summary>
   /// Loads this instance from the specified <see cref="IXStorage"/>.
   /// </summary>
   /// <param name="st1">The <see cref="IXStorage"/></param>
   /// <returns></returns>
   protected override bool LoadSingleElement(IXStorage st1)
   {
      // Base elements are handled first; only unrecognised names reach this switch.
      if (base.LoadSingleElement(st1))
      {
         return true;
      }
      var succeeded = true;
      switch (st1.Name)
      {
         case "TranslateZMicron":
         {
            // A missing or unparsable value becomes NaN, so the translation reads as absent
            // afterwards.
            translateZMicron = st1.GetValue(double.NaN);
            break;
         }
         default:
         {
            // False reports that this element was not consumed here.
            succeeded = false;
            break;
         }
      }
      return succeeded;
   }


   /// <summary>
   /// Core method of saving this object to the specified xml storage object.
   /// </summary>
   /// <param name="st">The <see cref="IXStorage"/>.</param>
   protected override void SaveToXmlCore(IXStorage st)
   {
      base.SaveToXmlCore(st);
      // A non-finite value removes the element instead of writing NaN or infinity into the XML.
      if (HasTranslateZMicron)
      {
         st.SetElementValue("TranslateZMicron", translateZMicron);
      }
      else
      {
         st.RemoveElement("TranslateZMicron");
      }
   }


   /// <summary>
   /// Clears all items.
   /// </summary>
   protected override void ClearCore()
   {
      base.ClearCore();
      // NaN returns the instance to the same empty state as a new one.
      translateZMicron = double.NaN;
   }

   #endregion
}
