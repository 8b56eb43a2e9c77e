/*
 * Stores three nullable light field processing values for one channel in the base metadata store,
 * each under its property name.
 */
namespace Zenlelio.Micro.Imaging.Metadata;

public class Lightfield4dChannelMetadata : Zenlelio.Micro.Metadata.MetadataStore
{
    /// <summary>
    /// Passes null to all three setters rather than leaving the values untouched.
    /// </summary>
    public Lightfield4dChannelMetadata()
    {
        TotalVariationDenoising = default(double?);
        Iterations = default(int?);
        BackgroundCorrection = default(int?);
   }

    /// <summary>
    /// Fills all three values, so a channel built here is complete.
    /// </summary>
    public Lightfield4dChannelMetadata(double totalVariationDenoising, int iterations, int backgroundCorrection)
    {
        TotalVariationDenoising = totalVariationDenoising;
        Iterations = iterations;
        BackgroundCorrection = backgroundCorrection;
    }

    public int? Iterations
    {
        get
        {
            return this.GetNullableIntValue("Iterations");
        }
        set
        {
            this.SetValue("Iterations", value);
        }
    }

    public int? BackgroundCorrection
    {
        get
        {
            return this.GetNullableIntValue("BackgroundCorrection");
        }
        set
        {
            this.SetValue("BackgroundCorrection", value);
        }
    }

    public double? TotalVariationDenoising
    {
        get
        {
            return this.GetNullableDoubleValue("TotalVariationDenoising");
        }
        set
        {
            this.SetValue("TotalVariationDenoising", value);
        }
    }

    public bool HasLightfield4dChannelMetadata()
    {
        // Complete only when all three values are present; unlike the deconvolution channel, there
        // is no Id check.
        return TotalVariationDenoising != null && Iterations != null && BackgroundCorrection != null;
    }

    private int? GetNullableIntValue(string name)
    {
        // Null means the store has no entry under that name; 0 is only the fallback passed to the
        // typed read.
        return HasValue(name) ? GetValue(name, 0) : default(int?);
    }

    private double? GetNullableDoubleValue(string name)
    {
        return HasValue(name) ? GetValue(name, double.NaN) : default(double?);
    }
}
