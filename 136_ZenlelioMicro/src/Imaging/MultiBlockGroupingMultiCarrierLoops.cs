using System.Linq;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Imaging;

/// <summary>
/// Implement information about all loops within an acquisition using a general approach supporting multiple carriers.
/// </summary>
public class MultiBlockGroupingMultiCarrierLoops : MultiBlockGrouping, IMultiBlockGroupingMultiCarrierLoops
{
    private static readonly ILogger Log = new Logger(typeof(MultiBlockGroupingMultiCarrierLoops));

    private readonly List<IMultiBlockGroupingCarrier> carriers;

    private bool useDuringAcquisition;
    private IMultiCarrierInfoForClient? multiCarrierInfoProviderClient;
    private IMultiCarrierInfoForService? multiCarrierInfoProviderService;

    public MultiBlockGroupingMultiCarrierLoops(bool useForAcquisition = false)
        : this([], useForAcquisition)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="MultiBlockGroupingMultiCarrierLoops"/> class by copying from existing instance.
    /// </summary>
    /// <param name="other">An instance of the <see cref="MultiBlockGroupingMultiCarrierLoops"/> class to copy.</param>
    public MultiBlockGroupingMultiCarrierLoops(MultiBlockGroupingMultiCarrierLoops other, bool useForAcquisition = false)
        : this([], useForAcquisition)
    {
        // Each carrier is copied with its own size list, so AddSizeT on one instance leaves the
        // other unchanged.
        foreach (IMultiBlockGroupingCarrier c in other.carriers)
        {
            carriers.Add(new MultiBlockGroupingCarrier(c.PositionName, new List<int>(c.SizeT)));
        }
    }

    public MultiBlockGroupingMultiCarrierLoops(List<IMultiBlockGroupingCarrier> carriers, bool useForAcquisition)
    {
        // A list passed in is kept by reference rather than copied, so the caller's later edits to
        // it show up in Carriers.
        this.carriers = carriers ?? [];
        useDuringAcquisition = useForAcquisition;

        InitializeMultiCarrierLoopPlugin();
    }

    // True, if any carrier for multi-block acquisition exists that has more than one entry for repetition (size T)
    public bool HasMultipleLoops => Carriers.Any(c => c.SizeT.Count > 1);

    // True, if all carriers having the same name are providing only a single repetition in T
    public bool HasOneToOneRelations => Carriers.GroupBy(c => c.PositionName).Count() == Carriers.Count;

    public IReadOnlyList<IMultiBlockGroupingCarrier> Carriers => carriers;

    /// <summary>
    /// Creates an instance from an XML document (compare also MultiCarrierLoops.dtd).
    /// </summary>
    /// <param name="st">
    /// The storage holding the carrier elements.
    /// </param>
    /// <returns>
    /// A new instance of the MultiCarrierLoops class.
    /// </returns>
    public static MultiBlockGroupingMultiCarrierLoops LoadFromXml(IXStorage st)
    {
        const string CarrierElementName = "Carrier";
        MultiBlockGroupingMultiCarrierLoops result = new(false);
        var storages = st.GetElements(CarrierElementName);
        foreach (var storage in storages)
        {
            List<int> sizeTData = [];
            string positionName = storage.GetAttributeValue("CarrierName", string.Empty);
            string sizeTValuesString = storage.GetAttributeValue("SizeT", string.Empty);
            // A carrier without a name or without SizeT values is skipped silently instead of
            // being stored empty.
            if (!string.IsNullOrEmpty(positionName) && !string.IsNullOrEmpty(sizeTValuesString))
            {
                // Values are separated by single spaces. A non-numeric token makes Convert.ToInt32
                // throw and aborts the whole load.
                string[] numbersString = sizeTValuesString.Split([' ']);
                foreach (var number in numbersString)
                {
                    int sizeT = System.Convert.ToInt32(number);
                    sizeTData.Add(sizeT);
                }
                result.AddCarrierData(new MultiBlockGroupingCarrier(positionName, sizeTData));
            }
        }
        return result;
    }

    /// <summary>
    /// The result is the 0-based T index of the plane within the given loop of this carrier,
    /// clamped to 0 when the subtraction goes negative. Out-of-range carrier indices also yield 0;
    /// an out-of-range loopIndex throws from ElementAt.
    /// </summary>
    public int GetLoopT(int carrierIndex, int currentTotalT, int loopIndex)
    {
        /// Example: Adjust loop indices from T47 to T1 by subtracting all planes that are not part
        /// of the loops in the specific block 
        var result = 0;

        if (Carriers.Count > 0 && (carrierIndex >= 0 && carrierIndex < Carriers.Count))
        {
            int sumPreviousLoopSizeTs = 0;
            // Walks the carriers loop by loop in acquisition order and returns how far the running
            // total of sizes overshoots currentTotalT.
            int tSoFarForAcquiredMultiBlocksExceptThisBlock = CalculateTIndexOffsetInBlock(currentTotalT);
            for (int i = 0; i <= loopIndex; ++i)
            {
                sumPreviousLoopSizeTs += Carriers.ElementAt(carrierIndex).SizeT.ElementAt(i);
            }

            // Example: carrier sizes [3, 4], loopIndex 1 gives a sum of 7; with an offset of 2 the
            // result is 7 - 2 - 1 = 4.
            result = sumPreviousLoopSizeTs - tSoFarForAcquiredMultiBlocksExceptThisBlock - 1;
        }

        return result >= 0 ? result : 0;
    }

    /// <summary>
    /// Never returns 0, so callers can use the result directly as a loop count; unknown or empty
    /// carriers count as a single loop.
    /// </summary>
    public int GetLoopCountT(int carrierIndex)
    {
        int result = 0;

        if (Carriers.Count > 0 && (carrierIndex >= 0 && carrierIndex < Carriers.Count))
        {
            result = Carriers.ElementAt(carrierIndex).SizeT.Count;
        }

        return result != 0 ? result : 1;
    }

    /// <summary>
    /// Add a carrier including repetition length (size t) to the MultiBlockGrouping data set.
    /// </summary>
    /// <param name="blockIndex">The index of the block to which the data is added.</param>
    /// <param name="sizeT">The size of T. For use during data acquisition, the provided value is either the size T of a carrier,
    /// or the accumulated value of all blocks of a carrier, if isAccumulated is set to true.</param>
    /// <param name="isAccumulated">True, if sizeT accumulates all repetitions of a carrier up to the current block, and is unequal to
    /// the sizeT within the carrier. Default is false.</param>
    public void Add(int blockIndex, int sizeT, bool isAccumulated = false)
    {
        Log.InfoFormat("MultiBlockGroupingMultiCarrierLoops:Add block: {0}, sizeT: {1}", blockIndex, sizeT);

        // Only one of the two providers is created in the constructor, depending on the flag, so
        // this call throws a NullReferenceException when no matching plug-in was found.
        string carrierName = useDuringAcquisition ? multiCarrierInfoProviderService!.ProvideCurrentCarrierPositionName()
                                                    : multiCarrierInfoProviderClient!.ProvideCurrentCarrierPositionName(blockIndex);

        // Carriers are matched by position name, so a carrier that is revisited gets another loop
        // entry appended instead of a new carrier.
        MultiBlockGroupingCarrier? carrierData = carriers.Find(c => c.PositionName == carrierName) as MultiBlockGroupingCarrier;

        if (carrierData == null)
        {
            carriers.Add(new MultiBlockGroupingCarrier(carrierName, [sizeT]));
        }
        else
        {
            int sizeTForThis = sizeT;
            // Turns a running total into this block's share. Example: existing sizes [3, 4] and an
            // accumulated 10 store 3.
            if (isAccumulated)
            {
                foreach (var size in carrierData.SizeT)
                {
                    sizeTForThis -= size;
                }
            }
            carrierData.AddSizeT(sizeTForThis);
        }
    }

    /// <summary>
    /// Writes all MultiBlockGrouping information for acquired images into a XML document.
    /// </summary>
    /// <param name="xmlWriter">
    /// XML Writer object.
    /// </param>
    public void WriteToXml(System.Xml.XmlWriter xmlWriter)
    {
        xmlWriter.WriteStartElement("MultiCarrierLoops");

        foreach (IMultiBlockGroupingCarrier c in Carriers)
        {
            xmlWriter.WriteStartElement("Carrier");
            xmlWriter.WriteAttributeString("CarrierName", c.PositionName);

            System.Text.StringBuilder sb = new();
            MultiBlockmageDocumentMetadataXmlPersistence.ListOfIntsToXmlArray(c.SizeT, sb);
            xmlWriter.WriteAttributeString("SizeT", sb.ToString());

            xmlWriter.WriteEndElement();
        }
        xmlWriter.WriteEndElement();
    }

    /// <summary>
    /// Create a subset of the metadata including specified mbi indices.
    /// </summary>
    /// <param name="blockIndices">List of indices of mbis to select from existing metadata.</param>
    /// <returns>A subset of metadata.</returns>
    public MultiBlockGroupingMultiCarrierLoops CreateSubset(IList<int> blockIndices)
    {
        MultiBlockGroupingMultiCarrierLoops result = new(false);

        // The indices select carriers, not image blocks. Out-of-range indices are skipped, and a
        // repeated index copies that carrier twice.
        foreach (int index in blockIndices)
        {
            if (index >= 0 && index < carriers.Count)
            {
                IMultiBlockGroupingCarrier c = carriers[index];

                // The sizes are copied so that a later AddSizeT on the subset leaves this instance
                // unchanged.
                List<int> sizeTData = [];
                sizeTData.AddRange(c.SizeT);
                result.AddCarrierData(new MultiBlockGroupingCarrier(c.PositionName, sizeTData));
            }
        }

        return result;
    }
    private int CalculateTIndexOffsetInBlock(int currentTotalT)
    {
        int offset = 0;
        int sumSizeT = 0;
        // Assumes at least one carrier and that every carrier has at least as many loops as the
        // first; otherwise ElementAt throws.
        for (int loopT = 0; loopT < Carriers.ElementAt(0).SizeT.Count; ++loopT)
        {
            for (int carrier = 0; carrier < Carriers.Count; ++carrier)
            {
                sumSizeT += Carriers.ElementAt(carrier).SizeT.ElementAt(loopT);
                // The first carrier whose cumulative end plane reaches currentTotalT is the one
                // that contains it, and the offset is the number of planes after it up to that
                // carrier's end.
                if ((sumSizeT - 1) >= currentTotalT)
                {
                    offset = (sumSizeT - 1) - currentTotalT;
                    return offset;
                }
            }
        }
        return offset;
    }

    private void AddCarrierData(IMultiBlockGroupingCarrier data)
    {
        if (data != null)
        {
            carriers.Add(data);
        }
    }

    private void InitializeMultiCarrierLoopPlugin()
    {
        IPlugInProvider? plugInProvider = ApplicationServiceProvider.Instance.GetService<IPlugInProvider>();

        if (useDuringAcquisition)
        {
            IEnumerable<TypeInformation> servicesInfoList = plugInProvider.GetPlugInTypes(typeof(IMultiCarrierInfoForService));

            TypeInformation? serviceInfo = servicesInfoList.FirstOrDefault();
            if (serviceInfo != null)
            {
                multiCarrierInfoProviderService = plugInProvider.CreatePlugInInstance<IMultiCarrierInfoForService>(serviceInfo, null);
            }
        }
        else
        {
            IEnumerable<TypeInformation> servicesInfoList = plugInProvider.GetPlugInTypes(typeof(IMultiCarrierInfoForClient));

            TypeInformation? serviceInfo = servicesInfoList.FirstOrDefault();
            if (serviceInfo != null)
            {
                multiCarrierInfoProviderClient = plugInProvider.CreatePlugInInstance<IMultiCarrierInfoForClient>(serviceInfo, null);
            }
        }
    }
}

public class MultiBlockGroupingCarrier : IMultiBlockGroupingCarrier
{
    private readonly List<int> sizeT;
    private string positionName;

    public MultiBlockGroupingCarrier()
        : this(string.Empty)
    {
    }

    public MultiBlockGroupingCarrier(string positionName)
        : this(positionName, [])
    {
    }

    public MultiBlockGroupingCarrier(string positionName, List<int> sizeT)
    {
        // As with the carrier list, the given size list is kept by reference and AddSizeT mutates
        // the caller's list.
        this.sizeT = sizeT ?? [];
        this.positionName = positionName ?? string.Empty;
    }

    public string PositionName { get => positionName; set => positionName = value; }

    public IReadOnlyList<int> SizeT => sizeT;

    public void AddSizeT(int sizeT) => this.sizeT.Add(sizeT);
}
