namespace Zenlelio.Micro.Native.Interfaces
{
  using System;

  /// <summary>Record type 2 information.</summary>
  public class OpenGpsRecordType2Info
  {
    /// <summary>Types of measuring devices.</summary>
    public enum Iso5436_2_ProbingSystemType
    {
      Contacting,
      NonContacting,
      Software,
      /// <summary>
      /// Invalid is the last member; a default-constructed value is Contacting (0), not Invalid.
      /// </summary>
      Invalid
    }

    /// <summary>Gets or sets the file creation date (YMD format).</summary>
    /// <value>The date of the creation.</value>
    public DateTime? DateTimeCreation { get; set; }

    /// <summary>Gets or sets the creator.</summary>
    /// <value>The creator.</value>
    public string Creator { get; set; }

    /// <summary>Gets or sets the date of the calibration (YMD format).</summary>
    /// <value>The calibration date.</value>
    public DateTime? CalibrationDate { get; set;   }

    /// <summary>Gets or sets the comment.</summary>
    /// <value>The comment.</value>
    public string Comment { get; set;  }

    /// <summary>Gets or sets the Type of the probing system.</summary>
    /// <value>The type of the probing system.</value>
    public Iso5436_2_ProbingSystemType ProbingSystemType { get; set; }

    /// <summary>Gets or sets the identification probing system type.</summary>
    /// <value>The identification probing system type.</value>
    public string ProbingSystemTypeIdentification { get; set; }

    /// <summary>Gets or sets the instrument manufacturer.</summary>
    /// <value>The instrument manufacturer.</value>
    public string InstrumentManufacturer { get; set; }

    /// <summary>Gets or sets the Model of the instrument.</summary>
    /// <value>The instrument model.</value>
    public string InstrumentModel { get; set;  }

    /// <summary>Gets or sets the Serial number of the instrument.</summary>
    /// <value>The instrument serial number.</value>
    public string InstrumentSerial { get; set;  }

    /// <summary>Gets or sets the Version of the instrument.</summary>
    /// <value>The instrument version.</value>
    public string InstrumentVersion { get; set;    }
  }
}
